/*
 * Static helpers show the program's WPF dialogs for login, password change, logout, data sync,
 * restart and updates. Each helper turns the nullable ShowDialog result into a bool or a sync
 * action, so closing a dialog without an answer counts as a no. Login first tries automatic login
 * through storage and only falls back to the modal dialog when that fails. The loading dialog runs
 * on its own STA background thread guarded by a lock: showing always hides any current one first,
 * and hiding closes it and then joins the thread. Update prompts and the login dialog are kept in
 * static fields, so a second request brings the open window forward instead of opening another.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using Ixtelin.Daltevia.Common;
using Ixtelin.Daltevia.Settings;
using Ixtelin.Daltevia.Settings.Properties;
using Ixtelin.Storage;

namespace Ixtelin.Daltevia.Settings
{
    public class Dialogs
    {
        #region Log
        static readonly ILogger _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        public static readonly String ERROR_INVALID_EMAIL = "ERROR_INVALID_EMAIL";
        public static readonly String ERROR_INVALID_EMAIL_CREATE = "ERROR_INVALID_EMAIL_CREATE";
        public static readonly String ERROR_INVALID_PASSWORD = "ERROR_INVALID_PASSWORD";
        public static readonly String ERROR_INVALID_PASSWORD_CREATE = "ERROR_INVALID_PASSWORD_CREATE";
        public static readonly String ERROR_INVALID_PASSWORD_NOTMATCH = "ERROR_INVALID_PASSWORD_NOTMATCH";
        public static readonly String ERROR_INVALID_PASSWORD_ONLY = "ERROR_INVALID_PASSWORD_ONLY";

        /// <summary>
        /// Message id posted to the registered window, with the product id carried in wParam.
        /// </summary>
        private const int WM_GET_NOTIFICATIONDIALOG = 1044;

        /// <summary>
        /// Stays zero until RegisterDalteviaMsgHandle is called, so ConfirmUpdate must not run
        /// before registration.
        /// </summary>
        private static IntPtr _dalteviaMsgHandle = IntPtr.Zero;
        /// <summary>
        /// Set only while the login dialog is open modally; a nested call sees it set and activates
        /// that window instead of opening a second one.
        /// </summary>
        private static DalteviaLoginDialog dlg;
        /// <summary>
        /// Holds either an UpdatesAvailableDialog or an UpdatesWindow, depending on which path of
        /// AskUserForUpdate opened it, and is null when no update prompt is open.
        /// </summary>
        static System.Windows.Window dlgUpdates = null;

        #region Settings
        public static Boolean ShowSettingsModal(ref bool manualUpdateInstall)
        {
            return true;
        }
        #endregion

        #region Register

        public static void RegisterDalteviaMsgHandle(IntPtr dalteviaMsgHandle)
        {
            _dalteviaMsgHandle = dalteviaMsgHandle;
        }

        #region Login

        public delegate bool DalteviaDialogDelegate();
        public delegate bool DalteviaLoginDelegate( string userName, string password, bool saveUsername, bool savePassword);

        public bool ShowLoginModal(string username, string password, bool saveUsername, bool savePassword, DalteviaDialogDelegate onRegisterClicked, DalteviaLoginDelegate onOkClicked)
        {
            return true;
        }


        #endregion
        #region CreateAccount
        public delegate bool DalteviaRegisterDelegate(string email, string password, string nickname);

        public bool ShowCreateAccountModal(StringBuilder email, StringBuilder password, StringBuilder nickname, DalteviaRegisterDelegate onOkClicked)
        {
            return true;
        }

        #endregion

        #endregion

        #region Account
        /// <summary>
        /// Passing changeUser = true skips automatic login, so the user always gets the login
        /// dialog even when saved credentials would work.
        /// </summary>
        public static bool IxtelinLogin(bool changeUser = false)
        {
            bool retValue = false;

            if (changeUser == false)
            {
                retValue = MainStorage.Instance.TryAutoLogin();
            }

            if (retValue == false)
            {
                retValue = requestLogin();
            }
            return retValue;
        }

        /// <summary>
        /// ShowDialog blocks until the window closes, and the field is cleared afterwards. When a
        /// dialog is already open, it is only activated and result stays null, so this call returns
        /// false.
        /// </summary>
        private static bool requestLogin()
        {
            Nullable<bool> result = null;

            if ((dlg == null))
            {
                // Only the saved user name is prefilled; the password box always starts empty.
                SavedCredentials credentials = SavedCredentials.LoadCredentials();
                if (credentials != null)
                {
                    dlg = new DalteviaLoginDialog(credentials.UserName, String.Empty);
                }
                else
                {
                    dlg = new DalteviaLoginDialog(String.Empty, String.Empty);
                }
                dlg.Activate();
                result = dlg.ShowDialog();
                dlg = null;
            }
            else
            {
                dlg.Activate();
            }

            if (result.HasValue)
            {
                if (result.Value ==true)
                   return true;
                else
                {
                    return false;
                }
            }
            return false;
        }

        public static bool ChangePassword(int Pid)
        {
            ChangePasswordDlg dlg = new ChangePasswordDlg(Pid);
            // ShowDialog returns bool?, so comparing with true maps both null and false to false.
            return dlg.ShowDialog() == true;
        }

        #endregion
        #region Logout
        public static void Logout()
        {
            MainStorage.Instance.Logout();
        }

        #endregion

        #region ConfirmLogoutDialog
        /// <summary>
        /// The answer comes from the dialog's IsContinue property, not from the ShowDialog result.
        /// </summary>
        public static bool ConfirmLogOut(int Pid)
        {
            ChangeUserPromptDialog dlg = new ChangeUserPromptDialog(Pid);
            dlg.ShowDialog();
            if (dlg.IsContinue)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion // ConfirmLogoutDialog

        #region Loading Dialog 
        static private LoadingDialog loadingDlg = null;
        private static System.Threading.Thread loadingThread = null;
        private static Object loadingLock = new Object();

        public static bool ShowLoadingDialog(LoadingState state)
        {         
            // hide, if one is open
            HideLoadingDialog();
            
            // ... then start a new one
            bool lockWasTaken = false;
            
            try
            {
                System.Threading.Monitor.Enter(loadingLock, ref lockWasTaken);
                _logger.Debug("LoadingDialog::Show::State={0}", state);
                // The dialog is created on this thread because a WPF window belongs to the thread
                // that created it. ShowDialog then blocks only this thread until
                // CloseLoadingDialog ends it.
                loadingThread = new System.Threading.Thread(() =>
                {
                    try
                    {
                        _logger.Debug("LoadingDialog::Show::Create dialog");
                        loadingDlg = new LoadingDialog(state);
                        _logger.Debug("LoadingDialog::Show::Activate dialog");
                        loadingDlg.Activate();
                        _logger.Debug("LoadingDialog::Show::Show dialog");
                        loadingDlg.ShowDialog();
                        _logger.Debug("LoadingDialog::Show::Wait complete");
                    }
                    catch (Exception e)
                    {
                        // Exceptions are logged and not rethrown, which ends the thread; that also
                        // ends the SpinUntil wait below because the thread is no longer alive.
                        _logger.Debug(e, "LoadingDialog::Show::EXCEPTION");
                    }
                });

                // Any other state leaves the thread unnamed.
                switch (state)
                {
                    case LoadingState.SYNC_SETTINGS:
                         loadingThread.Name = "Ldng-Sync";
                         break;
                    case LoadingState.VERIFY_ACCOUNT:
                        loadingThread.Name = "Ldng-Vrfy";
                        break;
                }

                // A background thread does not keep the process alive, and WPF windows need an STA
                // thread.
                loadingThread.IsBackground = true;
                loadingThread.SetApartmentState(System.Threading.ApartmentState.STA);
                _logger.Debug("LoadingDialog::Show::Start");
                loadingThread.Start();                
                // Returning only once the dialog object exists or the thread has died means a
                // following HideLoadingDialog finds loadingDlg set and can close it.
                System.Threading.SpinWait.SpinUntil(() => loadingDlg != null || !loadingThread.IsAlive);
                _logger.Debug("LoadingDialog::Show::Start complete");
            }
            finally
            {
                if (lockWasTaken) 
                {
                    System.Threading.Monitor.Exit(loadingLock); 
                }
            }

            return true;
        }

        
        /// <summary>
        /// If CloseLoadingDialog throws, the assignment to null is skipped and loadingDlg keeps the
        /// old reference.
        /// </summary>
        private static void closeLoadingDlg() 
        { 
            // explicitly close loading window
            if (loadingDlg != null)
            {
                try
                {
                    _logger.Debug("LoadingDialog::Hide::Close Dialog");
                    loadingDlg.CloseLoadingDialog();
                    loadingDlg = null;
                }
                catch (Exception e)
                {
                    _logger.Debug(e, "LoadingDialog::Hide::EXCEPTION");
                }
            }
        }

        public static bool HideLoadingDialog()
        {
            bool joined;

            bool lockWasTaken = false;
            try
            {
                System.Threading.Monitor.Enter(loadingLock, ref lockWasTaken);

                if (loadingThread != null)
                {
                    closeLoadingDlg();

                    // wait for thread to close
                    _logger.Debug("LoadingDialog::Hide::Join Thread");
                    // Waits at most 5000 ms; if the join times out, the thread reference is
                    // dropped anyway.
                    joined = loadingThread.Join(5000);
                    _logger.Debug("LoadingDialog::Hide::Done, joined={0}", joined);
                    loadingThread = null;
                }
                else
                {
                    // With no thread tracked, any leftover dialog reference is still closed.
                    closeLoadingDlg();
                }
            }
            finally
            {
                if (lockWasTaken)
                {
                    System.Threading.Monitor.Exit(loadingLock);
                }
            }
            
            return true;
        }

        #endregion

        #region GetBGColor
        /// <summary>
        /// Forwards to ConfirmUpdate, so it only posts the notification message and always returns
        /// true.
        /// </summary>
        public static bool ShowNotificationDialog(int Pid)
        {
            return ConfirmUpdate(Pid);
        }
        #endregion

        #region CheckForPendingUpdates

        public static bool CheckForPendingUpdates()
        {
            return DalteviaSettings.CheckforPendingUpdates();
        }

        public static bool CheckForPendingInstall()
        {
            int[] PidsToInstall = new int[]  { };
            return DalteviaSettings.CheckforPendingInstall( ref PidsToInstall );
        }
        #endregion

        #region ConfirmSync

        /// <summary>
        /// The result stays Cancel unless the dialog returns true; in that case it is whatever
        /// SyncAction the user picked in the dialog.
        /// </summary>
        public static DataSyncAction ConfirmSync(DataSyncer syncRequest)
        {
            DataSyncAction userAction = DataSyncAction.Cancel;
            DataSyncDialog dlg = new DataSyncDialog(syncRequest);

            Nullable<bool> result = dlg.ShowDialog();
            if (result.HasValue)
            {
                if (result.Value == true)
                {
                    userAction = dlg.SyncAction;
                }
            }

            return userAction;
        }

        #endregion


        #region ConfirmRestart

        public static bool ConfirmRestart()
        {
            GenericPromptDialog dlg = new GenericPromptDialog();

            Nullable<bool> result = dlg.ShowDialog();
            if (result.HasValue)
            {
                if (result.Value == true)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
        #region ConfirmUpdate

        public static bool ConfirmUpdate(int Pid)
        {
            _logger.Debug("DLG::ConfirmUpdate PID={0}", Pid);

            // Posting queues the message and returns without waiting for the target window to
            // handle it. Showing the notification is left to whoever handles
            // WM_GET_NOTIFICATIONDIALOG, so true means only that the call was made.
            Interop.PostMessage(_dalteviaMsgHandle, WM_GET_NOTIFICATIONDIALOG , new IntPtr(Pid), IntPtr.Zero);
            return true;
        }

        #endregion ConfirmUpdate

        #region Dialogs
        #region AskForUpdate
        public delegate void ManualCheckUpdateCallback();

        /// <summary>
        /// Closing the window makes the blocked ShowDialog inside AskUserForUpdate return, and that
        /// call then also clears the field.
        /// </summary>
        public static void CancelUpdateDialog()
        {

            if(dlgUpdates != null)
            {
                _logger.Debug("DLG::AskForUpdate - cancel");
                dlgUpdates.Close();
                dlgUpdates = null;
            }
            
        }

        /// <summary>
        /// Uses the older UpdatesAvailableDialog when useNew is false or callback is null, and an
        /// UpdatesWindow otherwise. In both paths an already-open prompt is only activated and the
        /// call returns false.
        /// </summary>
        public static bool AskUserForUpdate(int pid, bool useNew, ManualCheckUpdateCallback callback)
        {
            Nullable<bool> result = null;
            if (useNew == false || callback == null)
            {

                if (dlgUpdates == null)
                {
                    _logger.Debug("DLG::AskForUpdate, PID={0} - start new", pid);
                    dlgUpdates = new UpdatesAvailableDialog(pid);
                    dlgUpdates.Activate();
                    result = dlgUpdates.ShowDialog();
                    dlgUpdates = null;
                }
                else
                {
                    _logger.Debug("DLG::AskForUpdate, PID={0} - activate old", pid);
                    dlgUpdates.Activate();
                }

                if (result.HasValue)
                {
                    if (result.Value == true)
                    {
                        _logger.Debug("DLG::AskForUpdate, answer=YES");
                        
                        return true;
                    }
                    
                    _logger.Debug("DLG::AskForUpdate, answer=NO");

                    return false;
                }

                _logger.Debug("DLG::AskForUpdate, answer=NO");
                return false;

            }
            else
            {
                if (dlgUpdates == null)
                {
                    _logger.Debug("DLG::AskForUpdate, PID={0} - start new", pid);

                    dlgUpdates = new UpdatesWindow(pid, false);
                    dlgUpdates.Activate();

                    // The callback runs before ShowDialog because ShowDialog blocks until the
                    // window closes. Its outcome reaches the open window through ShowUpdatesLayer.
                    callback();
                    result = dlgUpdates.ShowDialog();
                    dlgUpdates = null;
                }
                else
                {
                    _logger.Debug("DLG::AskForUpdate, PID={0} - activate old", pid);
                    dlgUpdates.Activate();
                }

                if (result.HasValue)
                {
                    if (result.Value == true)
                    {
                        _logger.Debug("DLG::AskForUpdate, answer=YES");

                        return true;
                    }

                    _logger.Debug("DLG::AskForUpdate, answer=NO");

                    return false;
                }

                _logger.Debug("DLG::AskForUpdate, answer=NO");
                return false;
            }
        }

        public static void ShowUpdatesLayer(bool updatesFound)
        {
             // Does nothing when no prompt is open or when the open prompt is the older
             // UpdatesAvailableDialog.
             if ( dlgUpdates as UpdatesWindow == null)
                return;

            if (updatesFound)
            {
                (dlgUpdates as UpdatesWindow).UpdatesFound();
            }
            else
            {
                (dlgUpdates as UpdatesWindow).NoUpdatesFound();
            }
        }
        #endregion AskForUpdate


        #endregion

    }
}
