//-----------------------------------------------------------------------------
//
// Daltevia Settings, Account and Updates Wrapper
//
//-----------------------------------------------------------------------------
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Ixtelin.Daltevia.Common;
using Ixtelin.Storage;

namespace Ixtelin.Daltevia.Settings
{
	/// <summary>
	/// Root Daltevia UI launcher
	/// </summary>
	public class Dialogs
	{
		#region Description...
		//-------------------------------------------------------------------------
		/// <summary>
		/// Class providing entry points to all Daltevia Settings UI dialogs
		/// </summary>
		//-------------------------------------------------------------------------
		#endregion...
		#region Logger...
		private static readonly ILogger _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);
		#endregion...

		#region Delegates...

		/// <summary>
		/// Dialog callback
		/// </summary>
		public delegate bool DalteviaDialogDelegate();
		/// <summary>
		/// Login callback
		/// </summary>
		public delegate bool DalteviaLoginDelegate(string userName, string password, bool saveUsername, bool savePassword);
		/// <summary>
		/// Register callback
		/// </summary>
		public delegate bool DalteviaRegisterDelegate(string email, string password, string nickname);
		/// <summary>
		/// Manual check for updates callback
		/// </summary>
		public delegate void ManualCheckUpdateCallback();

		#endregion...

		#region Constants...

		/// <summary>
		/// Invalid Email error
		/// </summary>
		public const string ERROR_INVALID_EMAIL = "ERROR_INVALID_EMAIL";
		/// <summary>
		/// Invalid Email error
		/// </summary>
		public const string ERROR_INVALID_EMAIL_CREATE = "ERROR_INVALID_EMAIL_CREATE";
		/// <summary>
		/// Invalid Password error
		/// </summary>
		public const string ERROR_INVALID_PASSWORD = "ERROR_INVALID_PASSWORD";
		/// <summary>
		/// Invalid Password error
		/// </summary>
		public const string ERROR_INVALID_PASSWORD_CREATE = "ERROR_INVALID_PASSWORD_CREATE";
		/// <summary>
		/// Invalid Passwords Not Match error
		/// </summary>
		public const string ERROR_INVALID_PASSWORD_NOTMATCH = "ERROR_INVALID_PASSWORD_NOTMATCH";
		/// <summary>
		/// Invalid Password Only error
		/// </summary>
		public const string ERROR_INVALID_PASSWORD_ONLY = "ERROR_INVALID_PASSWORD_ONLY";

		#endregion...

		#region Data Members...

		private static LoadingDialog	loadingDlg;
		private static Thread			loadingThread = null;
		private static object			loadingLock	= new object();

		private static DataSyncDialog	dataSyncDlg;
		private static DataSyncAction?	dataSyncAction = null;
		private static int				dlgSeqNmbr	= -1;

		#endregion...

		#region Cached dialogs...

		private static IntPtr _dalteviaMsgHandle;
		private static DalteviaLoginDialog dalteviaLoginDlg;
		private static Window dlgUpdates;
	
		#endregion...

		#region Primary Screen Entry Points...

		//---------------------------------------------------------------------
		//
		// ShowSettingsModal Description ...
		//
		//---------------------------------------------------------------------
		/// <summary>
		/// Settings modal entry point; always succeeds.
		/// </summary>
		//---------------------------------------------------------------------
		public static bool ShowSettingsModal(ref bool manualUpdateInstall)
		{
			return true;
		}

		/// <summary>
		/// Register Emilys in memory message interop
		/// </summary>
		/// <param name="dalteviaMsgHandle"></param>
		public static void RegisterDalteviaMsgHandle(IntPtr dalteviaMsgHandle)
		{			
			// InstallSurround and ConfirmUpdate post to this handle. It stays IntPtr.Zero until
			// this method is called.
			_dalteviaMsgHandle = dalteviaMsgHandle;
		}

		/// <summary>
		/// Show Login Modal Dialogs that supports Login/PasswordReset/Register/ToSAgreement windows 
		/// c++ can reuse only this one simple function to cover all login-register-resetpwd procedures
		/// </summary>
		/// <param name="onRegisterClicked">Callback</param>
		/// <param name="onOkClicked">Callback</param>
		/// <returns>user can login or not</returns>
		public bool ShowLoginModal(string username, string password, bool saveUsername, bool savePassword, DalteviaDialogDelegate onRegisterClicked, DalteviaLoginDelegate onOkClicked)
		{
			return true;
		}

	
		/// <summary>
		/// Show Create Account Modal Dialogs
		/// </summary>
		/// <param name="email">an email address OutOnly</param>
		/// <param name="password">a password OutOnly</param>
		/// <param name="nickname">a nickname  OutOnly</param>
		/// <param name="onOkClicked">Callback</param>
		/// <returns></returns>
		public bool ShowCreateAccountModal(StringBuilder email, StringBuilder password, StringBuilder nickname, DalteviaRegisterDelegate onOkClicked)
		{
			return true;
		}

		//---------------------------------------------------------------------
		//
		// IxtelinLogin Description ...
		//
		//---------------------------------------------------------------------
		/// <summary>
		/// IxtelinLogin; Attempt to Login as RZRID
		/// </summary>
		/// <param name="changeUser">switch login to another user</param>
		/// <returns>
		/// 	<c>true</c> if [is login] [the specified change user]; otherwise, <c>false</c>.
		/// </returns>
		//---------------------------------------------------------------------
		public static bool IxtelinLogin(bool changeUser = false)
		{
			bool isLoggedIn = false;

			if (!changeUser)
			{
				// Try auto login
				LoginStatus result = Singleton<MainStorage>.Instance.TryAutoLogin();
				isLoggedIn = result.Equals(LoginStatus.Success);
				// Consent is checked only for Active accounts. A successful auto login with any
				// other status is returned as logged in without the ToS prompt.
				if (isLoggedIn && Singleton<MainStorage>.Instance.CurrentUser.Status.Equals(AccountStatus.Active))
				{
					// Has user already given Consent for TOS?
					var tosConsent = Singleton<MainStorage>.Instance.GetTOSConsent();
					_logger.Debug("IxtelinLogin::TryAutoLogin() Process - Has TOS Consent = {0}", tosConsent.HasConsent);
					if (!tosConsent.HasConsent)
					{
						_logger.Debug("IxtelinLogin::TryAutoLogin() Process - Show TOS Confirmation Dialog");
						// ShowToSDialog returns true when the user must be logged out (declined,
						// backed out or error), so the result is negated. A declined consent
						// logs the user out and falls through to the login window below.
						isLoggedIn = !ShowToSDialog(tosConsent.Scope);
						if (!isLoggedIn)
							Logout();
					}
				}
			}
			// Reached when switching user, when auto login fails, or when ToS consent was refused.
			if (!isLoggedIn)
			{
				_logger.Debug("IxtelinLogin - Show Login Dialog");
				isLoggedIn = requestLogin();
			}

			return isLoggedIn;
		}


        /// <summary>
		/// request user Login if auto login failed ( go directly to GUI login window)
		/// </summary>
		/// <returns></returns>
		private static bool requestLogin()
		{
			bool? result = null;
			// A non-null dialog means a login window is already showing. The window is only
			// brought forward, result stays null, and this call returns false.
			if (dalteviaLoginDlg == null)
			{
				SavedCredentials credentials = SavedCredentials.LoadCredentials();
				if (credentials != null)
				{
					// Only the saved user name is prefilled. The password field always starts
					// empty.
					dalteviaLoginDlg = new DalteviaLoginDialog(credentials.UserName, string.Empty);
				}
				else
				{
					dalteviaLoginDlg = new DalteviaLoginDialog(string.Empty, string.Empty);
				}
                dalteviaLoginDlg.Activate();
				result = dalteviaLoginDlg.ShowDialog();
				// Cleared after the window closes so the next call creates a new login window.
				dalteviaLoginDlg = null;
			}
			else
			{
				dalteviaLoginDlg.Activate();
			}
			if (result.HasValue)
			{
				if (result.Value)
				{
					return true;
				}
				return false;
			}

			return false;
		}


		//---------------------------------------------------------------------
		//
		// ChangePassword Description ...
		//
		//---------------------------------------------------------------------
		/// <summary>
		/// ChangePassword; opens the password page in the browser
		/// </summary>
		/// <param name="Pid">Parent window</param>
		/// <returns></returns>
		//---------------------------------------------------------------------
		public static bool ChangePassword(int Pid)
		{
			// Returns true whenever Process.Start does not throw. A launch failure propagates to
			// the caller as an exception.
			Process.Start("https://id.vendor.example/account/password");
			return true;
		}

		//---------------------------------------------------------------------
		//
		// Logout Description ...
		//
		//---------------------------------------------------------------------
		/// <summary>
		/// Logout
		/// </summary>
		//---------------------------------------------------------------------
		public static void Logout()
		{
			Singleton<MainStorage>.Instance.Logout();
		}

 		//---------------------------------------------------------------------
		//
		// ConfirmLogOut ...
		//
		//---------------------------------------------------------------------
		/// <summary>
		/// Confirm logout with dialog
		/// </summary>
		//---------------------------------------------------------------------
		public static bool ConfirmLogOut(int Pid)
		{
			ChangeUserPromptDialog dlg = new ChangeUserPromptDialog(Pid);

			// The dialog result itself is ignored. The answer is read from IsContinue after the
			// window closes.
			dlg.ShowDialog();
			if (dlg.IsContinue)
			{
				return true;
			}
			return false;
		}

		#endregion...

		#region Loading Dialog...

		//---------------------------------------------------------------------
		//
		// ShowLoadingDialog ...
		//
		//---------------------------------------------------------------------
		/// <summary>
		/// Show a loading dialog on its own thread.
		/// </summary>
		/// <param name="state"></param>
		/// <returns></returns>
		//---------------------------------------------------------------------
		public static bool ShowLoadingDialog(LoadingState state, uint pid = 0U)
		{
			// Closes and joins any earlier loading dialog before a new one is started, so
			// loadingThread and loadingDlg only ever refer to one dialog. It runs outside this
			// method's lock because HideLoadingDialog takes and releases the lock itself.
			HideLoadingDialog();

			bool lockWasTaken = false;
			try
			{
				// create a new dialog for this thread
				Monitor.Enter(loadingLock, ref lockWasTaken);
				_logger.Debug("LoadingDialog::Show::State={0}", state);

				ThreadStart dialogProc = delegate
				{
					try
					{
						_logger.Debug("LoadingDialog::Show::Create dialog");
						// loadingDlg is written on the dialog thread. ShowLoadingDialog waits,
						// under its lock, until it is set or the thread has ended.
						loadingDlg = new LoadingDialog(state, pid);

						_logger.Debug("LoadingDialog::Show::Activate dialog");
						loadingDlg.Activate();

						_logger.Debug("LoadingDialog::Show::Show dialog");
						loadingDlg.ShowDialog();
						
						_logger.Debug("LoadingDialog::Show::Wait complete");
					}
					catch (Exception ex)
					{
						_logger.Debug(ex, "LoadingDialog::Show::EXCEPTION");
					}
				};
				loadingThread = new Thread(dialogProc);
				// Only these three states name the thread. Any other state leaves the name unset.
				switch (state)
				{
					case LoadingState.SYNC_SETTINGS: loadingThread.Name = "Ldng-Sync"; break;
					case LoadingState.VERIFY_ACCOUNT: loadingThread.Name = "Ldng-Vrfy"; break;
					case LoadingState.CHECKING_FOR_UPDATES: loadingThread.Name = "Ldng-Updt"; break;
				}
				loadingThread.IsBackground = true;
				// WPF windows need an STA thread. IsBackground keeps a dialog that is still open
				// from holding the process alive at exit.
				loadingThread.SetApartmentState(ApartmentState.STA);
				_logger.Debug("LoadingDialog::Show::Start");
				loadingThread.Start();
				SpinWait.SpinUntil(() => loadingDlg != null || !loadingThread.IsAlive);
				_logger.Debug("LoadingDialog::Show::Start complete");
			}
			finally
			{
				if (lockWasTaken)
				{
					Monitor.Exit(loadingLock);
				}
			}

			return true;
		}

		//---------------------------------------------------------------------
		//
		// closeLoadingDlg ...
		//
		//---------------------------------------------------------------------
		/// <summary>
		/// Close and dispose loading dialog
		/// </summary>
		//---------------------------------------------------------------------
		private static void closeLoadingDlg()
		{
			if (loadingDlg != null)
			{
				try
				{
					_logger.Debug("LoadingDialog::Hide::Close Dialog");
					loadingDlg.CloseLoadingDialog();
					// Cleared only when the close did not throw. After a failure the old dialog
					// stays referenced and is closed again on the next hide.
					loadingDlg = null;
				}
				catch (Exception ex)
				{
					_logger.Debug(ex, "LoadingDialog::Hide::EXCEPTION");
				}
			}
		}
		//
		//---------------------------------------------------------------------
		//
		// HideLoadingDialog  ...
		//
		//---------------------------------------------------------------------
		/// <summary>
		/// Hide and dispose the dialog
		/// </summary>
		/// <returns></returns>
		//---------------------------------------------------------------------
		public static bool HideLoadingDialog()
		{
			bool lockWasTaken = false;
			try
			{
				Monitor.Enter(loadingLock, ref lockWasTaken);
				if (loadingThread != null)
				{
					closeLoadingDlg();
					// join the loading thread
					_logger.Debug("LoadingDialog::Hide::Join Thread");
					// Waits at most 5000 ms for the dialog thread to end. The thread reference is
					// dropped whether or not the join succeeded.
					bool joined = loadingThread.Join(5000);
					_logger.Debug("LoadingDialog::Hide::Done, joined={0}", joined);
					loadingThread = null;
				}
				else
				{
					closeLoadingDlg();
				}
			}
			finally
			{
				if (lockWasTaken)
				{
					Monitor.Exit(loadingLock);
				}
			}
			return true;
		}

		#endregion...

		#region Updates Dialogs...
		//---------------------------------------------------------------------
		//
		// ShowNotificationDialog  ...
		//
		//---------------------------------------------------------------------
		/// <summary>
		/// Show Updates Notification dlg; called from MemoryMessage in Ixtelin.synapse3.dll
		/// </summary>
		/// <param name="Pid">Conmmon parent window</param>
		/// <returns></returns>
		//---------------------------------------------------------------------
		public static bool ShowNotificationDialog(int Pid)
		{
			return ConfirmUpdate(Pid);
		}

		//---------------------------------------------------------------------
		//
		// CheckForPendingUpdates  ...
		//
		//---------------------------------------------------------------------
		/// <summary>
		/// Check for updates is available ( Daltevia automatic)
		/// </summary>
		/// <returns></returns>
		//---------------------------------------------------------------------
		public static bool CheckForPendingUpdates()
		{
			return DalteviaSettings.CheckforPendingUpdates();
		}

		//---------------------------------------------------------------------
		//
		// InstallSurround  ...
		//
		//---------------------------------------------------------------------
		/// <summary>
		/// Active Surround module for manual installation
		/// </summary>
		/// <returns></returns>
		//---------------------------------------------------------------------
		public static bool InstallSurround()
		{                     
            if (Singleton<MainStorage>.Instance.CurrentUser == null)
                return false;

            if (Singleton<MainStorage>.Instance.CurrentUser.Status == AccountStatus.Unregistered ||
                Singleton<MainStorage>.Instance.CurrentUser.Status == AccountStatus.Unverified)
                return false;
            
            if (Singleton<MainStorage>.Instance.CurrentUser.Status == AccountStatus.Deactivated)
                return false;

            // Posted, not sent, so true means the message was queued, not that the install ran.
            // The return value of PostMessage is ignored. Users with no account, or with an
            // Unregistered, Unverified or Deactivated account, get false and nothing is posted.
            Interop.PostMessage(_dalteviaMsgHandle, 1047, (IntPtr)1537, IntPtr.Zero);
			return true;
		}

		//---------------------------------------------------------------------
		//
		// CheckForPendingInstall  ...
		//
		//---------------------------------------------------------------------
		/// <summary>
		/// Check if manual install is pending
		/// </summary>
		/// <returns></returns>
		//---------------------------------------------------------------------
		public static bool CheckForPendingInstall()
		{
			// The array is passed by ref and may be replaced. Its contents are discarded, and only
			// the bool result is used.
			int[] devices = { };
			return DalteviaSettings.CheckforPendingInstall(ref devices);
		}

		#endregion...

		#region Synchronization Support ...

		//---------------------------------------------------------------------
		//
		// ConfirmSync ...
		//
		//---------------------------------------------------------------------
		/// <summary>
		/// Show data synchorinzation dialog
		/// </summary>
		/// <param name="syncRequest">TRUE to pass selection; FASLE to purge cloud</param>
		/// <returns>true if confirmed to sync</returns>
		//---------------------------------------------------------------------
		public static DataSyncAction ConfirmSync(DataSyncer syncRequest)
		{
			// Used only to match log lines from nested calls. It starts at -1, so the first call
			// logs 0.
			int seqNmbr = ++dlgSeqNmbr;
			// A non-null dialog means an earlier ConfirmSync is still inside ShowDialog. That
			// dialog is hidden and shown again from this nested call, and the earlier
			// dataSyncAction is kept.
			if (dataSyncDlg == null)
			{
				_logger.Debug("DataSync::Dlg-01::{0,6}", seqNmbr);
				dataSyncDlg = new DataSyncDialog(syncRequest);
				// The action is reset only when a fresh dialog is created. A value set during a
				// nested call is then returned by both calls.
				dataSyncAction = null;
			}
			else
			{
				_logger.Debug("DataSync::Dlg-02::{0,6}", seqNmbr);
				dataSyncDlg.Hide();
			}
			_logger.Debug("DataSync::Dlg-03::{0,6}", seqNmbr);
			var result = dataSyncDlg.ShowDialog();
			_logger.Debug("DataSync::Dlg-04::{0,6}", seqNmbr);
			// Last date sync returns false, but SyncAction already set so bypass result
			if (!dataSyncAction.HasValue)
			{
				_logger.Debug("DataSync::Dlg-06::{0,6}", seqNmbr);
				if (result.HasValue && result.Value)
				{
					_logger.Debug("DataSync::Dlg-07::{0,6}", seqNmbr);
					dataSyncAction = dataSyncDlg.SyncAction;
				}
				else
				{
					_logger.Debug("DataSync::Dlg-08::{0,6}", seqNmbr);
					dataSyncAction = DataSyncAction.Dismissed;
				}
			}
			// Cleared once any call returns, so the next ConfirmSync builds a new dialog.
			dataSyncDlg = null;
			_logger.Debug("DataSync::Dlg-09::{0,6}, result={1} ", seqNmbr, dataSyncAction.Value);
			// Always has a value at this point, because either branch above or an earlier nested
			// call has set it.
			return dataSyncAction.Value;
		}

		//---------------------------------------------------------------------
		//
		// ConfirmRestart ...
		//
		//---------------------------------------------------------------------
		/// <summary>
		/// Show restart prompt dialog
		/// </summary>
		/// <returns>true if confirmed to restart</returns>
		//---------------------------------------------------------------------
		public static bool ConfirmRestart()
		{
			GenericPromptDialog genericPromptDlg = new GenericPromptDialog();
			var result = genericPromptDlg.ShowDialog();
			// A null result, where the window closed without a choice, counts as no.
			if (result.HasValue && result.Value) return true;
			return false;
		}

		//---------------------------------------------------------------------
		//
		// ConfirmUpdate  ...
		//
		//---------------------------------------------------------------------
		/// <summary>
		/// Show Updates Available Dialog ; CAN BE CALLED FROM MULTIPLE SOURCES
		/// </summary>
		/// <param name="Pid">Parent window</param>
		/// <returns></returns>
		//---------------------------------------------------------------------
		public static bool ConfirmUpdate(int Pid)
		{
			_logger.Debug("DLG::ConfirmUpdate PID={0}", Pid);
			// Returns true before the host window has handled the message, whatever the user later
			// answers.
			Interop.PostMessage(_dalteviaMsgHandle, 1044, (IntPtr)Pid, IntPtr.Zero);
			// the other threads can continue
			return true;
		}

		#endregion...

		#region Manual Check For Updates...

		//---------------------------------------------------------------------
		//
		// CancelUpdateDialog ...
		//
		//---------------------------------------------------------------------
		/// <summary>
		/// Close the open updates dialog, if any
		/// </summary>
		//---------------------------------------------------------------------
		public static void CancelUpdateDialog()
		{
			if (dlgUpdates != null)
			{
				_logger.Debug("DLG::AskForUpdate - cancel");
				// Closing ends the ShowDialog pending in AskUserForUpdate, which then returns
				// false because the dialog result is not true.
				dlgUpdates.Close();
				dlgUpdates = null;
			}
		}

		//---------------------------------------------------------------------
		//
		// AskUserForUpdate ...
		//
		//---------------------------------------------------------------------
		/// <summary>
		/// Show Updates Available Dialog ; CAN BE CALLED FROM MULTIPLE SOURCES
		/// </summary>
		/// <param name="pid"></param>
		/// <returns></returns>
		//---------------------------------------------------------------------
		public static bool AskUserForUpdate(int pid, bool useNew, ManualCheckUpdateCallback callback)
		{
			// The older UpdatesAvailableDialog is used unless useNew is set and a callback is
			// supplied.
			if (!useNew || callback == null)
			{
				bool? result = null;
				// Same single-instance rule as requestLogin. A second call while the dialog is
				// open only activates it and answers false.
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
				if (result.HasValue && result.Value)
				{
					_logger.Debug("DLG::AskForUpdate, answer=YES");
					return true;
				}
				_logger.Debug("DLG::AskForUpdate, answer=NO");
				return false;
			}
			else
			{
				bool? result = null;
				if (dlgUpdates == null)
				{
					_logger.Debug("DLG::AskForUpdate, PID={0} - start new", pid);
					dlgUpdates = new UpdatesWindow(pid, false);					
                    dlgUpdates.Activate();
					// The callback runs after dlgUpdates is set to the UpdatesWindow but before
					// ShowDialog starts its modal loop. This lets ShowUpdatesLayer find the window
					// while the check is in progress.
					callback();
					result = dlgUpdates.ShowDialog();
					dlgUpdates = null;
				}
				else
				{
					_logger.Debug("DLG::AskForUpdate, PID={0} - activate old", pid);
					dlgUpdates.Activate();
				}
				if (result.HasValue && result.Value)
				{
					_logger.Debug("DLG::AskForUpdate, answer=YES");
					return true;
				}
				_logger.Debug("DLG::AskForUpdate, answer=NO");
				return false;
			}
		}

		//---------------------------------------------------------------------
		//
		// ShowUpdatesLayer ...
		//
		//---------------------------------------------------------------------
		/// <summary>
		/// Show updates / no-updates layer
		/// </summary>
		//---------------------------------------------------------------------
		public static void ShowUpdatesLayer(bool updatesFound)
		{
			// Only UpdatesWindow has the found/not-found layers. With no dialog, or with the older
			// dialog, this does nothing.
			UpdatesWindow dlg = dlgUpdates as UpdatesWindow;
			if (dlg == null) return;
			if (updatesFound) dlg.UpdatesFound();
			else dlg.NoUpdatesFound();
		}

		#endregion...

        #region Terms Of Service...

		//---------------------------------------------------------------------
		//
		// ShowToSDialog Description ...
		//
		//---------------------------------------------------------------------
		/// <summary>
		/// Dialog for Terms Of Service.
		/// </summary>
		//---------------------------------------------------------------------
		public static bool ShowToSDialog(string scope)
		{
			// true means the caller must log the user out. false is returned only on ACCEPT.
			bool status = false;

			ToSDialog tosDlg = new ToSDialog(scope);
			tosDlg.ShowDialog();

			switch (tosDlg.Status)
			{
				case ToSStatus.ACCEPT:
					_logger.Debug("DLG::ShowToSDialog - User ACCEPTED...");
					// Consent is stored only when accepted. Every other status leaves it
					// unrecorded, so the prompt appears again at the next auto login.
					Singleton<MainStorage>.Instance.PutTOSConsent(tosDlg.ConsentToken, tosDlg.ReadTokens);
					break;
				case ToSStatus.ERROR:
					_logger.Debug("DLG::ShowToSDialog - Error: {0} - Logout user.", tosDlg.Message);
					status = true;
					break;
				case ToSStatus.DECLINE:
				case ToSStatus.BACK:
				// Any status not listed is treated as a decline.
				default:
					_logger.Debug("DLG::ShowToSDialog - User DECLINED... Logout user.");
					status = true;
					break;
			}
			return status;
		}

		#endregion...
	}
}
