// Stand-in for the vendor's sign-in and update service client (Ixtelin.Storage). The service
// cannot be reached here, so accounts, consents and tokens are kept in memory.
using System;
using System.Collections.Generic;

namespace Ixtelin.Storage
{
    public class MainStorage
    {
        internal const string ERROR_CREDENTIALS = "4004";
        internal const string ERROR_REGISTERED = "4110";
        internal const string ERROR_PASSWORDS_DIFFER = "4111";
        internal const string ERROR_TOKEN = "4003";
        internal const string ERROR_LOCKED = "4124";
        private const int LOCK_AFTER_ATTEMPTS = 5;
        private const int LOCK_MINUTES = 15;
        private const string TOS_SCOPE = "tos";

        private readonly Dictionary<string, IxtelinUser> accounts = new Dictionary<string, IxtelinUser>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> consentTokens = new HashSet<string>();

        public IxtelinUser CurrentUser { get; private set; }

        public RegisterUserResponse RegisterUser(RegisterUserRequest request)
        {
            RegisterUserResponse response = new RegisterUserResponse { Status = RegisterUserStatus.Failed, ResponseCode = 400, ResponseMessage = "Registration failed" };
            if (accounts.ContainsKey(request.ID))
                response.ErrorCodes.Add(ERROR_REGISTERED);
            else if (request.Password1 != request.Password2)
                response.ErrorCodes.Add(ERROR_PASSWORDS_DIFFER);
            else
            {
                accounts.Add(request.ID, new IxtelinUser(request.ID, request.Password1));
                response.Status = RegisterUserStatus.Success;
                response.ResponseCode = 200;
                response.ResponseMessage = "Success";
            }
            return response;
        }

        public LoginResponse Authenticate(LoginRequest request)
        {
            IxtelinUser user;
            if (request.Username == null || !accounts.TryGetValue(request.Username, out user))
                return Failure(ERROR_CREDENTIALS);
            DateTime now = DateTime.UtcNow;
            bool wrongPassword = user.Password != request.Password;
            if (user.LockedUntil <= now)
                user.FailedAttempts = wrongPassword ? user.FailedAttempts + 1 : 0;
            if (user.FailedAttempts == LOCK_AFTER_ATTEMPTS)
            {
                user.FailedAttempts = 0;
                user.LockedUntil = now.AddMinutes(LOCK_MINUTES);
            }
            if (user.LockedUntil > now)
                return wrongPassword ? Failure(ERROR_CREDENTIALS, ERROR_LOCKED) : Failure(ERROR_LOCKED);
            if (wrongPassword)
                return Failure(ERROR_CREDENTIALS);
            if (!user.HasTOSConsent)
                return new LoginResponse { Status = LoginStatus.TOSConsentRequired, ResponseCode = 403, ResponseMessage = "User Consent required", TosScope = TOS_SCOPE };
            CurrentUser = user;
            return new LoginResponse { Status = LoginStatus.Success, ResponseCode = 200, ResponseMessage = "Success" };
        }

        public LoginResponse AuthenticateWithTOS(LoginRequestWithTOS request)
        {
            if (!consentTokens.Contains(request.ConsentToken))
                return Failure(ERROR_TOKEN);
            IxtelinUser user = FindAccount(request.Username, request.Password);
            if (user != null)
                user.HasTOSConsent = true;
            return Authenticate(request);
        }

        /// <summary>
        /// Signs in with the remembered login, whether or not its account has consented yet.
        /// </summary>
        public LoginStatus TryAutoLogin()
        {
            if (!IxtelinLogins.AutoLoginEnabled)
                return LoginStatus.Failed;
            IxtelinUser user = FindAccount(IxtelinLogins.LastUser, IxtelinLogins.LastPassword);
            if (user == null)
                return LoginStatus.Failed;
            CurrentUser = user;
            return LoginStatus.Success;
        }

        public GetTosResponse GetIxtelinTOS(string scope, TosFormat format)
        {
            GetTosResponse response = new GetTosResponse();
            if (string.IsNullOrEmpty(scope))
            {
                response.ErrorMessage = "No consent scope given.";
                return response;
            }
            response.ConsentToken = Guid.NewGuid().ToString("N");
            response.ReadTokens.Add(scope + ":" + Guid.NewGuid().ToString("N"));
            consentTokens.Add(response.ConsentToken);
            return response;
        }

        public TosConsentResponse GetTOSConsent()
        {
            return new TosConsentResponse { HasConsent = CurrentUser != null && CurrentUser.HasTOSConsent, Scope = TOS_SCOPE };
        }

        public bool PutTOSConsent(string consentToken, List<string> readTokens)
        {
            if (CurrentUser == null || !consentTokens.Contains(consentToken))
                return false;
            CurrentUser.HasTOSConsent = true;
            return true;
        }

        public NewsletterConsentResponse GetNewsLetterConsent()
        {
            if (CurrentUser == null)
                return new NewsletterConsentResponse { Error = "Not signed in" };
            return new NewsletterConsentResponse { HasConsent = false, ConsentUrl = "https://id.vendor.example/account/newsletter" };
        }

        public void Logout()
        {
            CurrentUser = null;
        }

        /// <summary>
        /// There is no update server here, so UpdaterWorkList.Current stays as it is.
        /// </summary>
        public void CheckForUpdates(string product)
        {
        }

        private IxtelinUser FindAccount(string id, string password)
        {
            IxtelinUser user;
            if (id == null || !accounts.TryGetValue(id, out user) || user.Password != password)
                return null;
            return user;
        }

        private static LoginResponse Failure(params string[] errorCodes)
        {
            LoginResponse response = new LoginResponse { Status = LoginStatus.Failed, ResponseCode = 401, ResponseMessage = "Sign-in failed" };
            response.ErrorCodes.AddRange(errorCodes);
            return response;
        }
    }
}
