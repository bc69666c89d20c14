// Stand-in for the vendor's sign-in service client (Ixtelin.Storage): an account kept in memory.
using System;
using System.Collections.Generic;

namespace Ixtelin.Storage
{
    public enum ChangePasswordStatus { NonError, Error }

    public class ChangePasswordResponse
    {
        public ChangePasswordStatus Status { get; set; }
        public List<string> ErrorCodes { get; set; } = new List<string>();
    }

    public class IxtelinUser
    {
        internal IxtelinUser(string id, string password)
        {
            LoggedInAs = id;
            EMailAddress = id;
            Password = password;
            Status = AccountStatus.Active;
        }

        public string LoggedInAs { get; private set; }
        public string EMailAddress { get; private set; }
        public AccountStatus Status { get; private set; }

        internal string Password { get; private set; }
        internal bool HasTOSConsent { get; set; }
        internal int FailedAttempts { get; set; }
        internal DateTime LockedUntil { get; set; }

        public ChangePasswordResponse ChangePassword(string oldPassword, string newPassword, string confirmPassword)
        {
            ChangePasswordResponse response = new ChangePasswordResponse { Status = ChangePasswordStatus.Error };
            if (oldPassword != Password)
                response.ErrorCodes.Add(MainStorage.ERROR_CREDENTIALS);
            else if (newPassword != confirmPassword)
                response.ErrorCodes.Add(MainStorage.ERROR_PASSWORDS_DIFFER);
            else
            {
                Password = newPassword;
                response.Status = ChangePasswordStatus.NonError;
            }
            return response;
        }
    }
}
