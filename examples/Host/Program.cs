using System;
using Ixtelin.Daltevia.Settings;

namespace Host
{
    /// <summary>
    /// The host's part: sign in, offer updates, confirm log-out. WPF windows run on Windows only.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // The sign-in stand-in starts empty, so register the account to sign in with.
            int status = 0;
            string message = string.Empty;
            DalteviaSettings.RegisterUser("user@example.com", "password1", ref status, ref message);

            if (Dialogs.IxtelinLogin())
            {
                Dialogs.AskUserForUpdate(0, true, () => Dialogs.ShowUpdatesLayer(Dialogs.CheckForPendingUpdates()));

                if (Dialogs.ConfirmLogOut(0))
                    Dialogs.Logout();
            }
        }
    }
}
