/*
 * Runs the change-password dialog. When OK is clicked it checks the old, new and confirm password
 * boxes locally, sends them to the current storage user, and shows any server error codes next to
 * the fields. Local checks and server errors share one message field: each check sets it just
 * before calling SetError, and ClearError empties it. Two style fields hold the normal and error
 * look of a password box, and ChangeTheme can replace both so that highlighting keeps a themed
 * look.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Threading;
using System.Globalization;
using Ixtelin.Daltevia.Settings.Resources.Cultures;
using Ixtelin.Daltevia.Common;
using Ixtelin.Storage;


namespace Ixtelin.Daltevia.Settings
{
	/// <summary>
	/// Interaction logic for ChangePasswordDlg.xaml
	/// </summary>
	public partial class ChangePasswordDlg : Window
	{
		/// <summary>
		/// SetError and ClearError apply these styles to password boxes. The Pid constructor loads
		/// them, and ChangeTheme may replace them.
		/// </summary>
		private Style m_PBoxStyleNormal = null;
		private Style m_PBoxStyleError = null;

		
		/// <summary>
		/// SetError copies this text into an error label, so each check or server code writes it
		/// right before calling SetError.
		/// </summary>
		private string m_ErrorMessage = string.Empty;

		#region Constructor
		public ChangePasswordDlg()
		{
			// The UI culture is set before InitializeComponent so that localized resource strings
			// read afterwards use the culture chosen by CLocalization.
			Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
			this.InitializeComponent();
		}
		#endregion

		#region Constructor

		/// <summary>
		/// Loads the default normal and error password box styles, appends the localized caption to
		/// the XAML title, and applies ChangeTheme for a nonzero Pid.
		/// </summary>
		public ChangePasswordDlg(int Pid)
		{
			Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
			this.InitializeComponent();
			this.m_PBoxStyleNormal = (Style)this.FindResource(typeof(PasswordBox));
			this.m_PBoxStyleError = (Style)this.FindResource("RzPBoxError");

			//The main title
			this.Title = this.Title + Settings.Resources.Cultures.Resources.LABEL_CHANGE_PASSWORD;
			if (Pid != 0)
			{
				ChangeTheme(Pid);
			}
		}
		#endregion

		#region ChangeTheme
		/// <summary>
		/// Only the four listed product IDs change anything; any other value keeps the defaults.
		/// The themed password box styles also replace m_PBoxStyleNormal and m_PBoxStyleError, so
		/// later validation switches between themed styles.
		/// </summary>
		private void ChangeTheme(int Pid)
		{
			switch (Pid)
			{
				case Pids.PID_SWTOR_MOUSE:
				case Pids.PID_SWTOR_KB:
				case Pids.PID_SWTOR_HS:
				case Pids.PID_SWTOR_WMOUSE:
					this.Style = (Style)this.FindResource("SwtorWindow");
					this.lblHeader.Style = (Style)this.FindResource("SwtorHeader");

					Style stylegroupLabelSub = (Style)this.FindResource("SwtorSubHeader");
					this.lblOldPassword.Style = stylegroupLabelSub;
					this.lblNewPassword.Style = stylegroupLabelSub;
					this.lblConfirmPassword.Style = (Style)this.FindResource("SwtorTextBlock");

					Style errorLabelSub = (Style)this.FindResource("SwtorLabelError");
					this.lblError.Style = errorLabelSub;
					this.lblPasswordError.Style = errorLabelSub;

					Style styleActionButton = (Style)this.FindResource("SwtorButton");
					this.btnCancel.Style = styleActionButton;
					this.btnOk.Style = styleActionButton;
					this.btnClose.Style = (Style)this.FindResource("SwtorButtonClose");

                    Style styleSwtorPasswordBox = (Style)this.FindResource("SwtorPasswordBox");

                    this.txtOldPassword.Style = styleSwtorPasswordBox;
                    this.txtNewPassword.Style = styleSwtorPasswordBox;
                    this.txtConfirmPassword.Style = styleSwtorPasswordBox;

                    m_PBoxStyleNormal = styleSwtorPasswordBox;
                    m_PBoxStyleError = (Style)this.FindResource("SwtorPBoxError");

					break;
			}


		}
		#endregion ChangeTheme

		#region Button Events
		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			// Focus goes to the old password box first, and validation then moves it to the first
			// field that failed.
			this.txtOldPassword.Focus();
			bool checkPassword = ValidateAll();

			if (checkPassword == false)
				return;

			//Change password API
			IxtelinUser user = MainStorage.Instance.CurrentUser;

			// Reached only when all three fields pass the local checks. The returned response
			// carries a status and, on failure, a list of error codes.
			ChangePasswordResponse response= user.ChangePassword(this.txtOldPassword.Password, this.txtNewPassword.Password, this.txtConfirmPassword.Password);

			if (response.Status == ChangePasswordStatus.Ok)
			{
				//update login list
				IxtelinLogins.AddLogin(user.EMailAddress, txtNewPassword.Password, true);

				//Close form
				this.DialogResult = true;
				this.Close();
			}
			else
			{
				// The codes are joined with commas and split again, so each one is handled in
				// turn; for example, codes 4111 and 17 become "4111,17" and then "4111" and "17".
				string ErrorCodes = string.Join(",",response.ErrorCodes.ToArray());

				//Error message
				foreach (string code in ErrorCodes.Split(','))
				{
					//Get the error from Error_{#Number}
					string errorString = string.Format("COPError_{0}", code);
					
					// Each code is looked up as a resource named COPError_ plus the code. When
					// that resource is missing, COPErrorNotRecognized is used as a format string
					// with the code as its argument.
					string server_error = Settings.Resources.Cultures.Resources.ResourceManager.GetString(errorString);
					if (string.IsNullOrEmpty(server_error))
					{
						string error = Settings.Resources.Cultures.Resources.ResourceManager.GetString("COPErrorNotRecognized");
						server_error= string.Format(error, code);
					}
					// Each code's message overwrites the previous one before SetError runs, so
					// with several codes a label shows the last message aimed at it.
					server_error = server_error.ToUpper(CultureInfo.InvariantCulture);
					m_ErrorMessage = server_error;

					// Code 4111 marks the new and confirm boxes under the password label; any
					// other code marks the old password box under the general label.
					switch (code)
					{
						//error password doesn't match
						case "4111":
							this.SetError(new List<Control> { this.txtNewPassword, this.txtConfirmPassword }, this.lblPasswordError);
							this.txtNewPassword.Focus();
							break;

						//All other error set for Old Password
						default:
							this.SetError(new List<Control> { this.txtOldPassword }, this.lblError);
							this.txtOldPassword.Focus();
							break;

					}
				}
			}
		}
		#endregion


		#region ValidateAll
		/// <summary>
		/// Resets both labels, then runs all three checks even after one fails, so every invalid
		/// field is highlighted. Returns true only when all three pass. Each later Focus call is
		/// guarded by the earlier results, so focus lands on the first failing field in the order
		/// old, new, confirm.
		/// </summary>
		private bool ValidateAll()
		{
			bool oldValid = false;
			bool newValid = false;
			bool confirmValid = false;

			this.ClearError(new List<Control> { this.txtOldPassword }, this.lblError);
			this.ClearError(new List<Control> { this.txtNewPassword, this.txtConfirmPassword }, this.lblPasswordError);

			//Check valid for old Password
			oldValid = this.IsValidOldPassword();
			if (oldValid == false)
				this.txtOldPassword.Focus();

			//Check valid for New passwrd
			newValid = this.IsValidNewPassword(this.txtNewPassword, "NEW PASSWORD");
			if (oldValid == true && newValid == false)
				this.txtNewPassword.Focus();

			//Check confirm passwrd
			confirmValid = this.IsValidNewPassword(this.txtConfirmPassword, "CONFIRM PASSWORD", true);
			if (oldValid == true && newValid == true && confirmValid == false)
				this.txtConfirmPassword.Focus();


			if (oldValid == true)
			{
				if (newValid == true)
				{
					return confirmValid;
				}
			}
			return false;
		}
		#endregion

		#region SetError
		/// <summary>
		/// Shows the current message in the given label and gives each listed control the current
		/// error style.
		/// </summary>
		private bool SetError(List<Control> currentControl, Label labelError)
		{
			labelError.Content = m_ErrorMessage;
			labelError.Visibility = Visibility.Visible;

			foreach (Control controls in currentControl)
			{
				controls.Style = this.m_PBoxStyleError;
			}
			return true;

		}
		#endregion SetError

		#region ClearError
		/// <summary>
		/// Empties the shared message, hides the label, and restores the current normal style on
		/// each listed control.
		/// </summary>
		private bool ClearError(List<Control> currentControl, Label labelError)
		{
			m_ErrorMessage = "";

			labelError.Content = this.m_ErrorMessage;
			labelError.Visibility = Visibility.Hidden;

			//clear the error
			foreach (Control controls in currentControl)
			{
				controls.Style = this.m_PBoxStyleNormal;
			}

			return true;
		}
		#endregion ClearError

		#region Control LostFocus
		private void txtOldPassword_LostFocus(object sender, RoutedEventArgs e)
		{
		}

		private void txtNewPassword_LostFocus(object sender, RoutedEventArgs e)
		{
		}

		private void txtConfirmPassword_LostFocus(object sender, RoutedEventArgs e)
		{
		}
		#endregion

		#region Validate Old Password
		/// <summary>
		/// Both failing branches show the same message. An entry shorter than 8 characters fails:
		/// "abc1234" (7 characters) is rejected, while an 8-character entry passes and clears the
		/// error.
		/// </summary>
		private bool IsValidOldPassword()
		{
			bool isValid = false;
			this.m_ErrorMessage = Settings.Resources.Cultures.Resources.ResourceManager.GetString(Dialogs.ERROR_INVALID_PASSWORD_ONLY);
			
			if (this.txtOldPassword.Password.Length == 0)
			{
				this.SetError(new List<Control> { this.txtOldPassword }, this.lblError);
				return false;
			}
			if (this.txtOldPassword.Password.Length < 8)
			{
				this.SetError(new List<Control> { this.txtOldPassword }, this.lblError);
				return false;
			}

			this.ClearError(new List<Control> { this.txtOldPassword }, this.lblError);
			isValid = true;
			return isValid;
		}
		#endregion

		#region New & Confirm

		/// <summary>
		/// Requires a box that is non-empty and at least 8 characters long. Without checkMatch, a
		/// passing box clears the errors on both new-password boxes. With checkMatch, the confirm
		/// box must also equal the new password by ordinal comparison, so case matters.
		/// </summary>
		private bool IsValidNewPassword(PasswordBox currentPBox, string message, bool checkMatch = false)
		{
			bool isValid = false;
			

			//Check if password is empty
			if (currentPBox.Password.Length == 0)
			{
				this.m_ErrorMessage = Settings.Resources.Cultures.Resources.ResourceManager.GetString(Dialogs.ERROR_INVALID_PASSWORD_ONLY);
				this.SetError(new List<Control> { currentPBox }, this.lblPasswordError);
				return false;
			}

			//check if password length is < 8 chars
			if (currentPBox.Password.Length < 8)
			{
				this.m_ErrorMessage = Settings.Resources.Cultures.Resources.ResourceManager.GetString(Dialogs.ERROR_INVALID_PASSWORD_ONLY);
				this.SetError(new List<Control> { currentPBox }, this.lblPasswordError);
				return false;
			}


			//Check Confirm password match New password
			if (checkMatch)
			{
				// The boxes are compared only when both have at least 8 characters. If the new
				// password is shorter, this returns false without clearing, so the error already
				// set on the new box stays visible.
				if (this.txtNewPassword.Password.Length >= 8 && this.txtConfirmPassword.Password.Length >= 8)
				{
					if (string.CompareOrdinal(this.txtConfirmPassword.Password, this.txtNewPassword.Password) != 0)
					{
						this.m_ErrorMessage = Settings.Resources.Cultures.Resources.ResourceManager.GetString(Dialogs.ERROR_INVALID_PASSWORD_NOTMATCH);
						this.SetError(new List<Control> { this.txtConfirmPassword, this.txtNewPassword }, this.lblPasswordError);
						return false;
					}
					this.ClearError(new List<Control> { this.txtConfirmPassword, this.txtNewPassword }, this.lblPasswordError);
					isValid = true;

				}
			}
			else
			{
				this.ClearError(new List<Control> { this.txtConfirmPassword,this.txtNewPassword }, this.lblPasswordError);
				isValid = true;
			}
			return isValid;
		}
		#endregion

		#region Window Events
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			txtOldPassword.Focus();
		}

		/// <summary>
		/// Lets the user move the window by dragging it with the left button.
		/// </summary>
		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}
		#endregion
	}
}
