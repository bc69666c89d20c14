// Stand-in for the vendor's sign-in service client (Ixtelin.Storage): the remembered login, kept
// in memory for this process only.
namespace Ixtelin.Storage
{
    public static class IxtelinLogins
    {
        internal static string LastUser;
        internal static string LastPassword;

        public static bool AutoLoginEnabled { get; private set; }

        public static void AddLogin(string user, string password, bool remember)
        {
            LastUser = user;
            LastPassword = password;
            AutoLoginEnabled = remember;
        }

        public static void ResetLastLogin()
        {
            LastUser = null;
            LastPassword = null;
        }
    }

    public class SavedCredentials
    {
        public string UserName { get; private set; }

        public static SavedCredentials LoadCredentials()
        {
            return IxtelinLogins.LastUser == null ? null : new SavedCredentials { UserName = IxtelinLogins.LastUser };
        }
    }
}
