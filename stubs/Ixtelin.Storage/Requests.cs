// Stand-in for the vendor's sign-in service client (Ixtelin.Storage): the requests, answers and
// status values the dialogs use. No such service can be reached here.
using System.Collections.Generic;

namespace Ixtelin.Storage
{
    public enum LoginStatus { Success, TOSConsentRequired, Failed }

    public enum RegisterUserStatus { Success, Failed }

    public enum AccountStatus { Active, Unregistered, Unverified, Deactivated }

    public enum TosFormat { Plaintext }

    public class LoginRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class LoginRequestWithTOS : LoginRequest
    {
        public LoginRequestWithTOS(string username, string password, string consentToken, List<string> readTokens)
        {
            Username = username;
            Password = password;
            ConsentToken = consentToken;
            ReadTokens = readTokens;
        }

        public string ConsentToken { get; private set; }
        public List<string> ReadTokens { get; private set; }
    }

    public class LoginResponse
    {
        public LoginStatus Status { get; set; }
        public int ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
        public List<string> ErrorCodes { get; set; } = new List<string>();
        public string TosScope { get; set; }
    }

    public class RegisterUserRequest
    {
        public string ID { get; set; }
        public string Password1 { get; set; }
        public string Password2 { get; set; }
    }

    public class RegisterUserResponse
    {
        public RegisterUserStatus Status { get; set; }
        public int ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
        public List<string> ErrorCodes { get; set; } = new List<string>();
    }

    public class GetTosResponse
    {
        public bool HasException { get; set; }
        public string ErrorMessage { get; set; }
        public string ConsentToken { get; set; }
        public List<string> ReadTokens { get; set; } = new List<string>();
    }

    public class TosConsentResponse
    {
        public bool HasConsent { get; set; }
        public string Scope { get; set; }
    }

    public class NewsletterConsentResponse
    {
        public string Error { get; set; }
        public bool HasConsent { get; set; }
        public string ConsentUrl { get; set; }
    }
}
