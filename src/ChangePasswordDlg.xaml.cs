/*
 * Presents a change-password window that checks three password boxes locally and then asks the
 * current user from the shared MainStorage singleton to change the password. ValidateAll clears
 * both error areas and then checks the old, new and confirm boxes in that order. Each check writes
 * m_ErrorMessage before SetError copies it into a label and restyles the boxes. On success the new
 * password goes to IxtelinLogins.AddLogin and the window closes. On failure each returned code
 * becomes an upper-cased resource message, shown either against the new/confirm pair or against
 * the old-password box.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Ixtelin.Daltevia.Common;
using Ixtelin.Daltevia.Settings.Resources.Cultures;
using Ixtelin.Storage;
using System.Collections.Generic;
using System.Threading;

namespace Ixtelin.Daltevia.Settings
{
	/// <summary>
	/// Interaction logic for ChangePasswordDlg.xaml
	/// </summary>
	public partial class ChangePasswordDlg : Window
	{
        /// <summary>
        /// Holds the text that SetError puts into a label. Callers must set it before calling
        /// SetError, and ClearError resets it to empty.
        /// </summary>
        private string m_ErrorMessage = string.Empty;

        /// <summary>
        /// SetError and ClearError swap these styles onto password boxes. The Pid constructor fills
        /// them, and ChangeTheme may replace them with themed styles.
        /// </summary>
        private Style m_PBoxStyleNormal;
        private Style m_PBoxStyleError;


		public ChangePasswordDlg()
		{
			// The UI culture is set on the thread before InitializeComponent, so resource strings
			// looked up while building and using the window come from the culture that
			// CLocalization returns.
			Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
			InitializeComponent();
		}

        public ChangePasswordDlg(int Pid)
        {
            Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
            InitializeComponent();

            // The normal style is found by the PasswordBox type key, which is the implicit style
            // for that control.
            m_PBoxStyleNormal = (Style) FindResource(typeof(PasswordBox));
            m_PBoxStyleError = (Style) FindResource("RzPBoxError");

            this.Title += Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.LABEL_CHANGE_PASSWORD;

           // A Pid of 0 keeps the default look. Any other value goes through ChangeTheme.
           if(Pid != 0)
                ChangeTheme(Pid);
        }

        private void ChangeTheme(int Pid)
        {
            // Any Pid not listed in these cases leaves every style as it was.
            switch (Pid)
            {
                case Pids.PID_SWTOR_MOUSE:
                case Pids.PID_SWTOR_KB:
                case Pids.PID_SWTOR_HS:
                case Pids.PID_SWTOR_WMOUSE:
                    this.Style=(Style)FindResource("SwtorWindow");
                    lblHeader.Style=(Style)FindResource("SwtorHeader");			
			        lblOldPassword.Style=(Style)FindResource("SwtorSubHeader");
			        lblNewPassword.Style=(Style)FindResource("SwtorSubHeader");
                    lblConfirmPassword.Style = (Style)FindResource("SwtorTextBlock");			
			        lblError.Style=(Style)FindResource("SwtorLabelError");
			        lblPasswordError.Style=(Style)FindResource("SwtorLabelError");			
			        btnCancel.Style=(Style)FindResource("SwtorButton");
			        btnOk.Style=(Style)FindResource("SwtorButton");
			        btnClose.Style=(Style)FindResource("SwtorButtonClose");

                    txtOldPassword.Style = (Style)FindResource("SwtorPasswordBox");
                    txtNewPassword.Style = (Style)FindResource("SwtorPasswordBox");
                    txtConfirmPassword.Style = (Style)FindResource("SwtorPasswordBox");

                    // The stored pair is replaced as well, so later SetError and ClearError calls
                    // keep the themed look and do not fall back to the styles loaded in the
                    // constructor.
                    m_PBoxStyleNormal = (Style)FindResource("SwtorPasswordBox");
                    m_PBoxStyleError = (Style)FindResource("SwtorPBoxError");
                    break;
            }
        }


		
		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
            // Focus starts on the old box. ValidateAll or the error branch below may then move it
            // to a box that failed.
            txtOldPassword.Focus();

            if (ValidateAll() == false)
            {
                return;
            }

            // ChangePassword is called only after all three local checks have passed.
            IxtelinUser currentUser = Singleton<MainStorage>.Instance.CurrentUser;

            ChangePasswordResponse response =  currentUser.ChangePassword(txtOldPassword.Password,txtNewPassword.Password,txtConfirmPassword.Password);
            
            if (response.Status == ChangePasswordStatus.NonError)
            {
                
                // The saved login for this e-mail address is updated with the new password.
                IxtelinLogins.AddLogin(currentUser.EMailAddress, txtNewPassword.Password, true);

                Close();
            }
            else
            {
                // Joining the codes with commas and splitting them again gives one string per
                // code; for example, the codes 4111 and 17 become "4111,17" and then "4111" and
                // "17". An empty list gives a single empty code.
                String joinedErrorCodes = string.Join(",",response.ErrorCodes.ToArray());

                foreach (String errorCode in  joinedErrorCodes.Split(','))
                {
                    // The resource key is COPError_ followed by the code, so "4111" looks up
                    // COPError_4111.
                    String errorResourceName = String.Format("COPError_{0}", errorCode);
                    String errorMessage = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString(errorResourceName);
                    // For a code with no message, the COPErrorNotRecognized resource is used as a
                    // format string with the code as {0}.
                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        string errorNotRecognizedFormat = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("COPErrorNotRecognized");
                        errorMessage = string.Format(errorNotRecognizedFormat, errorCode);
                    }

                    // Error messages are shown in upper case
                    errorMessage = errorMessage.ToUpper(CultureInfo.InvariantCulture);

                    // Each pass overwrites the message, so if several codes target the same label,
                    // the label ends up showing the last one.
                    m_ErrorMessage = errorMessage;

                    //Check which password control has the error
                    switch (errorCode)
                    {
                        // Code 4111 is shown against the new and confirm boxes, and every other
                        // code is shown against the old-password box.
                        case "4111":
                            SetError(new List<Control> { txtNewPassword, txtConfirmPassword }, lblPasswordError);
                            txtNewPassword.Focus();
                            break;

                        default:
                            SetError(new List<Control> { txtOldPassword }, lblError);
                            txtOldPassword.Focus();
                            break;                           
                    }

                }
           }
		}

        /// <summary>
        /// Validate password fields whether it matches the required length
        /// </summary>
        /// <returns>true or false</returns>
        private bool ValidateAll()
        {
            bool IsValidOldPass = false;
            bool IsValidNewPass = false;
            bool IsValidConfirmPass = false;

            // Both error areas are cleared first so that marks from an earlier attempt do not
            // remain. ClearError also empties m_ErrorMessage.
            ClearError(new List<Control> { txtOldPassword }, lblError);
            ClearError(new List<Control> { txtNewPassword, txtConfirmPassword }, lblPasswordError);

            // All three checks run even after one fails, so every bad box gets marked. Focus goes
            // only to the first failing box in the order old, new, confirm.
            IsValidOldPass = IsValidOldPassword();
            if (!IsValidOldPass)
                txtOldPassword.Focus();

            IsValidNewPass = IsValidNewPassword(txtNewPassword, "NEW PASSWORD", false);
            if (IsValidOldPass && !IsValidNewPass)
                txtNewPassword.Focus();

            // With checkMatch set to true, the confirm box is also compared with the new box.
            IsValidConfirmPass = IsValidNewPassword(txtConfirmPassword, "CONFIRM PASSWORD", true);
            if (IsValidOldPass && IsValidNewPass && !IsValidConfirmPass)
                txtConfirmPassword.Focus();

            return IsValidOldPass && IsValidNewPass && IsValidConfirmPass;
        }


        #region Password Mode
        /// <summary>
        /// Set error message and style for the passwordbox and label
        /// </summary>
        /// <param name="currentControl">correcsponding passwordbox control requires error</param>
        /// <param name="labelError">label content for error message</param>
        private bool SetError(List<Control> currentControl, Label labelError)
        {
            // The label shows whatever m_ErrorMessage holds at the moment of the call.
            labelError.Content = m_ErrorMessage;
            labelError.Visibility = Visibility.Visible;

            foreach (Control control in currentControl)
            {
                control.Style = m_PBoxStyleError;
            }

            return true;
        }

        /// <summary>
        /// Clear error message and style for the passwordbox and label
        /// </summary>
        /// <param name="currentControl">correcsponding passwordbox control requires error</param>
        /// <param name="labelError">label content for error message</param>
        private bool ClearError(List<Control> currentControl, Label labelError)
        {
            m_ErrorMessage = "";

            labelError.Content = m_ErrorMessage;
            // Hidden keeps the label's layout space, unlike Collapsed, so the dialog does not
            // shift when errors appear or clear.
            labelError.Visibility = Visibility.Hidden;

            foreach (Control control in currentControl)
            {
                control.Style = m_PBoxStyleNormal;
            }

            return true;
        }

        private void txtOldPassword_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtNewPassword_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtConfirmPassword_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private bool IsValidOldPassword()
        {
            bool ValidPassword = false;
            
            // The message is set before the checks because both failing cases share it: an empty
            // box and one of 1 to 7 characters. For example, 7 characters fail and 8 pass.
            m_ErrorMessage = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("ERROR_INVALID_PASSWORD_ONLY");

            if (txtOldPassword.Password.Length == 0)
            {
                SetError(new List<Control> { txtOldPassword }, lblError);
            }
            else if (txtOldPassword.Password.Length < 8)
            {
                SetError(new List<Control> { txtOldPassword }, lblError);
            }

            else
            {
                ClearError(new List<Control> { txtOldPassword }, lblError);
                ValidPassword = true;
            }
            
            return ValidPassword;
        }

        /// <summary>
        /// This method serves both the new and the confirm box, and it uses the same rule as the
        /// old password, where fewer than 8 characters fails.
        /// </summary>
        private bool IsValidNewPassword(PasswordBox currentPBox, string message, bool checkMatch = false)
        {
            bool ValidPassword = false;

            if (currentPBox.Password.Length == 0)
            {
                m_ErrorMessage = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("ERROR_INVALID_PASSWORD_ONLY");
                SetError(new List<Control> { currentPBox }, lblPasswordError);
            }
            else if (currentPBox.Password.Length < 8)
            {
                m_ErrorMessage = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("ERROR_INVALID_PASSWORD_ONLY");
                SetError(new List<Control> { currentPBox }, lblPasswordError);
            }
            else if (checkMatch)
            {
                // The comparison runs only when both boxes hold at least 8 characters. Otherwise
                // this branch returns false without setting an error, because the new box's own
                // check has already marked it.
                if (txtNewPassword.Password.Length >= 8 && txtConfirmPassword.Password.Length >= 8)
                {
                    // The ordinal comparison checks character codes exactly, so "Abc12345" and
                    // "abc12345" count as a mismatch.
                    if (string.CompareOrdinal(txtConfirmPassword.Password, txtNewPassword.Password) != 0)
                    {
                        m_ErrorMessage =
                            Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("ERROR_INVALID_PASSWORD_NOTMATCH");
                        SetError(new List<Control> { txtConfirmPassword, txtNewPassword }, lblPasswordError);
                    }
                    else
                    {
                        ClearError(new List<Control> { txtConfirmPassword, txtNewPassword }, lblPasswordError);
                        ValidPassword = true;
                    }
                }
            }
            else
            {
                // A new box that passes clears the error style from both the new and the confirm
                // boxes.
                ClearError(new List<Control> { txtConfirmPassword, txtNewPassword }, lblPasswordError);
                ValidPassword = true;
            }

            return ValidPassword;
        }
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtOldPassword.Focus();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, which this handler guarantees, and it
            // lets the user move the window by dragging anywhere on it.
            this.DragMove();
        }
       
	}
}
