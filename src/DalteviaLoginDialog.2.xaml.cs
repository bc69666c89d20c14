/*
 * Runs a modal login window that validates an e-mail user name and a password, then signs in
 * through DalteviaSettings.LogMeIn while a loading dialog is shown. On success the login is
 * stored, and the remember-me flag decides whether it is kept; on failure each comma-separated
 * tracking code becomes a localized error on the input boxes. The validators, SetError and
 * ClearError share m_ErrorMessage and the cached styles, so a validator must set the message
 * before it calls the two-argument SetError. Account creation hides this window, runs its own
 * dialog, and then shows this window again or closes it.
 */
namespace Ixtelin.Daltevia.Settings
{
    #region using
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Navigation;
    using System.Windows.Interop;

    using Ixtelin.Daltevia.Common;
    using Ixtelin.Storage;

    using System.Text.RegularExpressions;
    #endregion

    /// <summary>
    ///     Interaction logic for DalteviaLoginDialog.xaml
    /// </summary>
    public partial class DalteviaLoginDialog : Window
    {
        #region member variables
        /// <summary>
        /// Message shown by the two-argument SetError; each validator loads its own resource text
        /// here first, and ClearError empties it.
        /// </summary>
        private string m_ErrorMessage = string.Empty;

        /// <summary>
        /// Normal and error styles for text and password boxes, looked up once in the constructor
        /// and swapped in by SetError and ClearError.
        /// </summary>
        private Style m_TextStyleNormal;
        private Style m_TextStyleError;
        private Style m_PBoxStyleNormal;
        private Style m_PBoxStyleError;

        /// <summary>
        /// Whether the login should be remembered; passed to IxtelinLogins.AddLogin and flipped by
        /// clicks on the check box or its label.
        /// </summary>
        private bool m_IsRememberInfo = true;
        #endregion

        #region constructor
        /// <summary>
        ///     Constructor
        /// </summary>
        public DalteviaLoginDialog(string username, string password)
        {
            // Set before InitializeComponent so localized resources picked up during
            // initialization use the application's chosen culture.
            Thread.CurrentThread.CurrentUICulture = Common.CLocalization.getInstance().getCulture();

            this.InitializeComponent();

            this.txtUserName.Text = username;
            this.txtPassword.Password = password;

            // The remember-me state starts from the stored auto-login setting, so the check box
            // style and the flag always agree.
            if (IxtelinLogins.AutoLoginEnabled)
            {
                chkRememberMe.Style = (Style)FindResource(@"RzSelectedCheckbox");
                m_IsRememberInfo = true;
            }
            else
            {
                chkRememberMe.Style = (Style)FindResource(@"RzUnselectedCheckbox");
                m_IsRememberInfo = false;
            }

            m_TextStyleNormal = (Style)FindResource(typeof(TextBox));
            m_TextStyleError = (Style)FindResource(@"RzTextError");
            m_PBoxStyleNormal = (Style)FindResource(typeof(PasswordBox));
            m_PBoxStyleError = (Style)FindResource(@"RzPBoxError");

            // Only for the culture whose LCID is 1049, the create-account button text is drawn at
            // a smaller size.
            if (Thread.CurrentThread.CurrentUICulture.LCID == 1049)
            {
                this.btnCreateAccount.FontSize = 8;
            }

            this.Title += Settings.Resources.Cultures.Resources.LABEL_ACCOUNTLOGIN;

            InitResetPasswordLink();
        }
        #endregion

        #region event handler

        /// <summary>
        ///     OK button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Both values are read before validation; the OK button then takes focus, away from
            // the input boxes.
            string username = txtUserName.Text;
            string password = txtPassword.Password;

            this.btnOK.Focus();

            // Stops here when either field fails; ValidateAll has already marked the bad boxes and
            // moved focus.
            if (!ValidateAll())
            {
                return;
            }

            string trackingInfo = string.Empty;

            this.Cursor = Cursors.Wait;
            Dialogs.ShowLoadingDialog(LoadingState.VERIFY_ACCOUNT);

            // The sign-in call runs on the UI thread and blocks it, with the wait cursor and
            // loading dialog up until it returns; trackingInfo is filled by reference with
            // comma-separated codes.
            System.Threading.Thread.Sleep(30);
            bool bSuccess = DalteviaSettings.LogMeIn(username, password, ref trackingInfo);
            this.Cursor = Cursors.Arrow;
            Dialogs.HideLoadingDialog();

            System.Threading.Thread.Sleep(30);

            if (bSuccess)
            {
                IxtelinLogins.AddLogin(username, password, m_IsRememberInfo);

                // Setting DialogResult throws InvalidOperationException when the window was not
                // opened with ShowDialog; swallowing it lets Close still run.
                try
                {
                    this.DialogResult = true;
                }
                catch
                {
                }

                Close();
                return;
            }

            // On failure each code is looked up as a resource named "COPError_" plus the code.
            // Unknown codes fall back to a format string that includes the code. Because every
            // pass calls SetError, the label ends up showing the message for the last code: for
            // "4004,1234" it shows the text for 1234.
            IxtelinLogins.ResetLastLogin();
            string[] trackings = trackingInfo.Split(',');
            foreach (string tracking in trackings)
            {
                string sCOPErrorKey = string.Format("COPError_{0}", tracking);
                string sCOPError = Settings.Resources.Cultures.Resources.ResourceManager.GetString(sCOPErrorKey);
                if (string.IsNullOrEmpty(sCOPError))
                {
                    // ERROR: Cannot recognize ...
                    string sCOPErrorNotRecognized = Settings.Resources.Cultures.Resources.ResourceManager.GetString("COPErrorNotRecognized");
                    sCOPError = string.Format(sCOPErrorNotRecognized, tracking);
                }
                sCOPError = sCOPError.ToUpper(CultureInfo.InvariantCulture);

                // These three codes mark both boxes as wrong; any other code marks only the user
                // name box.
                switch (tracking)
                {
                    case "3801":
                    case "4004":
                    case "4401":
                        SetError(new List<Control>() { this.txtUserName, this.txtPassword }, this.lblError, sCOPError);
                        this.txtUserName.Focus();
                        break;
                    default:
                        SetError(new List<Control>() { this.txtUserName }, this.lblError, sCOPError);
                        this.txtUserName.Focus();
                        break;
                }
            }
        }

        /// <summary>
        ///     Check for valid user name and password
        /// </summary>
        /// <returns></returns>
        private bool ValidateAll()
        {
            // Both validators always run, so every invalid box gets its error style. If both fail,
            // the password message is written last and is the one shown. Focus goes to the user
            // name when it is invalid, and to the password only when the user name is valid.
            bool bEmail = false;
            bool bPassword = false;

            bEmail = IsValidEmail();
            if (!bEmail)
            {
                this.txtUserName.Focus();
            }

            bPassword = IsValidPassword();
            if (bEmail && !bPassword)
            {
                this.txtPassword.Focus();
            }

            return bEmail ? bPassword : false;
        }

        /// <summary>
        ///     Create account event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCreateAccount_Click(object sender, RoutedEventArgs e)
        {
            // The create-account dialog is opened modally while this window is hidden. What
            // happens next depends on its Status.
            this.Hide();

            DalteviaCreateAccountDialog ca = new DalteviaCreateAccountDialog();
            ca.ShowDialog();

            switch (ca.Status)
            {
                // On success the new credentials and their save-password choice are copied into
                // this dialog, and the info text is shown. The dialog is then shown modally again
                // so the user can log in.
                case AccountCreationStatus.SUCCESS:
                    txtInfo.Visibility = Visibility.Visible;
                    txtUserName.Text = ca.CreatedAccount.UserName;
                    txtPassword.Password = ca.CreatedAccount.Password;

                    this.m_IsRememberInfo = ca.CreatedAccount.SavePassword;
                    if (this.m_IsRememberInfo)
                    {
                        chkRememberMe.Style = (Style)FindResource(@"RzSelectedCheckbox");
                    }
                    else
                    {
                        chkRememberMe.Style = (Style)FindResource(@"RzUnselectedCheckbox");
                    }

                    ClearError(new List<Control>() { this.txtUserName, this.txtPassword }, this.lblError);
                    this.ShowDialog();
                    this.Activate();
                    break;
                case AccountCreationStatus.CANCELLED:
                    ClearError(new List<Control>() { this.txtUserName, this.txtPassword }, this.lblError);
                    this.ShowDialog();
                    this.Activate();
                    break;
                case AccountCreationStatus.FAIL:
                case AccountCreationStatus.CLOSED:
                // Failure, closing or any unknown status ends this dialog too.
                default:
                    this.Close();
                    break;
            }
        }
        
        /// <summary>
        ///     Close action from Close button control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The link's URI is handed to Process.Start. Marking the event handled stops any
            // further navigation handling.
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.ToString()));
            e.Handled = true;
        }

        /// <summary>
        ///     Show dialog box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Activate();

            // With a user name already filled in, focus goes straight to the password.
            // UpdateLayout runs first so the text box is laid out before focus moves.
            if (string.IsNullOrEmpty(txtUserName.Text))
            {
                txtUserName.Focus();
            }
            else
            {
                txtUserName.UpdateLayout();
                txtPassword.Focus();
            }
        }

        private bool IsValidEmail()
        {
            // The e-mail error text is loaded first because both failure paths below use the
            // two-argument SetError.
            this.m_ErrorMessage = Settings.Resources.Cultures.Resources.ResourceManager.GetString(Dialogs.ERROR_INVALID_EMAIL);

            string userName = this.txtUserName.Text;

            if (userName.Length == 0)
            {
                SetError(new List<Control>() { this.txtUserName }, this.lblError);
                return false;
            }

            string validValidEmailPattern = @"^([a-zA-Z0-9_\-\.\+]+)@((\[[0-9]{1,3}" +
										@"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" +
										@".)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$";
            Regex regex = new Regex(validValidEmailPattern);

            if (!regex.IsMatch(userName))
            {
                SetError(new List<Control>() { this.txtUserName }, this.lblError);
                return false;
            }

            ClearError(new List<Control>() { this.txtUserName }, this.lblError);
            return true;
        }

        
        /// <summary>
        /// A password of at least 8 characters is valid, so "abcdefg" (7) fails and "abcdefgh"
        /// passes. The user name is checked again before the password error is cleared, so a
        /// standing user name error stays on the label.
        /// </summary>
        private bool IsValidPassword()
        {
            bool result = false;
            // This message is overwritten by the nested IsValidEmail call when the length check
            // passes, so it only matters on the two failure paths.
            this.m_ErrorMessage = Settings.Resources.Cultures.Resources.ResourceManager.GetString(Dialogs.ERROR_INVALID_PASSWORD);

            if (txtPassword.Password.Length == 0)
            {
                SetError(new List<Control>() { this.txtPassword }, this.lblError);
            }
            else if (txtPassword.Password.Length < 8)
            {
                SetError(new List<Control>() { txtPassword }, this.lblError);
            }
            else
            {
                // IsValidEmail resets m_ErrorMessage and restyles the user name box as a side
                // effect. The result here still depends only on length.
                if (IsValidEmail())
                {
                    ClearError(new List<Control>() { this.txtPassword }, this.lblError);
                }
                result = true;
            }

            return result;
        }
        
        /// <summary>
        /// Set the control style and display the error message.
        /// This is usually call when we want to display a different message.
        /// Usually this call when the user name is valid but 
        /// we still don't know whether the account is valid or not.
        /// </summary>
        /// <param name="currentControl"></param>
        /// <param name="labelError"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool SetError(List<Control> currentControl, Label labelError, string errorMessage)
        {
            //error label would overlap the box, so reduce fontsize if the length of errormessage >41
            if (errorMessage.Length > 41)
                labelError.FontSize = 8;
            else
                labelError.ClearValue(Control.FontSizeProperty);
            //set error message
            labelError.Content = errorMessage;
            // Any control whose exact type is not TextBox gets the PasswordBox error style, as it
            // does in the other SetError and ClearError.
            labelError.Visibility = Visibility.Visible;

            foreach (Control ctr in currentControl)
            {
                if (ctr.GetType() == typeof(TextBox))
                {
                    ctr.Style = m_TextStyleError;
                }
                else
                {
                    ctr.Style = m_PBoxStyleError;
                }
            }

            return true;
        }

        /// <summary>
        /// Same as the overload above, but it uses the message last stored in m_ErrorMessage and
        /// leaves the label's font size as it is.
        /// </summary>
        private bool SetError(List<Control> currentControl, Label labelError)
        {
            labelError.Content = m_ErrorMessage;
            labelError.Visibility = Visibility.Visible;

            foreach (Control ctr in currentControl)
            {
                if (ctr.GetType() == typeof(TextBox))
                {
                    ctr.Style = m_TextStyleError;
                }
                else
                {
                    ctr.Style = m_PBoxStyleError;
                }
            }

            return true;
        }

        /// <summary>
        /// Empties the shared message as well as hiding the label, so a later two-argument SetError
        /// shows nothing unless a validator sets the text first.
        /// </summary>
        private bool ClearError(List<Control> currentControl, Label labelError)
        {
            this.m_ErrorMessage = "";
            labelError.Content = m_ErrorMessage;
            labelError.Visibility = Visibility.Collapsed;

            foreach (Control ctr in currentControl)
            {
                if (ctr.GetType() == typeof(TextBox))
                {
                    ctr.Style = m_TextStyleNormal;
                }
                else
                {
                    ctr.Style = m_PBoxStyleNormal;

                }
            }

            return true;
        }

        private void txtUserName_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtPassword_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be dragged by a left-button press on any area that does not handle
            // the press itself.
            DragMove();
        }


        private void chkRememberMe_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Flips the flag and the check box style together; the flag is read only when a login
            // succeeds.
            if (!m_IsRememberInfo)
            {
                chkRememberMe.Style = (Style)FindResource(@"RzSelectedCheckbox");
                m_IsRememberInfo = true;
            }
            else
            {
                chkRememberMe.Style = (Style)FindResource(@"RzUnselectedCheckbox");
                m_IsRememberInfo = false;
            }
        }

        private void lblSaveInfo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the label beside the check box toggles it the same way.
            chkRememberMe_MouseLeftButtonDown(sender, e);
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Focus goes to the user name box on every activation, including when the dialog is
            // shown again after account creation.
            this.txtUserName.Focus();
        }

        private void InitResetPasswordLink()
        {
            // Clearing first means a repeated call replaces the link rather than adding a second
            // one.
            this.tbResetPasswordLink.Inlines.Clear();
            Run lblHyperLink = new Run(Settings.Resources.Cultures.Resources.ResourceManager.GetString("LABEL_RESET_PASSWORD"));
            Hyperlink hyperlinkOfLabel = new Hyperlink(lblHyperLink);
            // Uri's string constructor throws UriFormatException when the stored reset address is
            // not a well-formed absolute URI.
            hyperlinkOfLabel.NavigateUri = new Uri(Singleton<MainStorage>.Instance.GetPasswordResetURL());
            hyperlinkOfLabel.RequestNavigate += new RequestNavigateEventHandler(Hyperlink_RequestNavigate);
            this.tbResetPasswordLink.Inlines.Add(hyperlinkOfLabel);
        }

        /// <summary>
        /// Swaps the normal layer for the wait layer and shows the given status text; HideWaitState
        /// swaps them back.
        /// </summary>
        public void ShowWaitState(string label)
        {
            this.lblStatus.Content = label;
            this.NormalStateLayer.Visibility = Visibility.Collapsed;
            this.WaitStateLayer.Visibility = Visibility.Visible;
        }

        public void HideWaitState()
        {
            this.NormalStateLayer.Visibility = Visibility.Visible;
            this.WaitStateLayer.Visibility = Visibility.Collapsed;
        }
        #endregion
    }
}
