/*
 * A WPF login window for an account. It checks the e-mail and password locally, then calls
 * DalteviaSettings.LogMeIn. On success it stores the login through IxtelinLogins and closes with
 * DialogResult true. On failure the server returns comma-separated error codes; each is mapped to
 * a localized message and sent to a field error, the locked-out layer, or a terms-of-service
 * dialog. Accepting that dialog leads to a second attempt through AuthenticateUserWithTOS. Shared
 * state: m_IsRememberInfo, which the checkbox toggles and AddLogin receives, and m_ErrorMessage,
 * which the validators set for the two-argument SetError.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using Ixtelin.Storage;
using System.Diagnostics;
using System.Reflection;
using Ixtelin.Daltevia.Common;
using Ixtelin.Daltevia.Settings.Resources.Cultures;
using System.Globalization;
using System.Threading;

namespace Ixtelin.Daltevia.Settings
{
    public partial class DalteviaLoginDialog : Window
    {
        /// <summary>
        /// Static logger, written to only by the newsletter-consent step in LoginWithTOS.
        /// </summary>
        private static readonly ILogger _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public DalteviaLoginDialog(string username, string password)
        {
            // Set before InitializeComponent so resources looked up while the XAML loads use this
            // culture. The LCID switch below also reads this culture.
            Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
            InitializeComponent();

            txtUserName.Text = username;
            txtPassword.Password = password;

            // The checkbox state is shown only by swapping styles. m_IsRememberInfo is the real
            // flag, and it is what AddLogin receives on success.
            if (IxtelinLogins.AutoLoginEnabled)
            {
                chkRememberMe.Style = (Style)FindResource("RzSelectedCheckbox");
                m_IsRememberInfo = true;
            }
            else
            {
                chkRememberMe.Style = (Style)FindResource("RzUnselectedCheckbox");
                m_IsRememberInfo = false;
            }

            // Looked up by type key, so these are the implicit default styles. ClearError and
            // IsValidPassword use them to restore a field after an error style.
            m_TextStyleNormal = (Style)FindResource(typeof(System.Windows.Controls.TextBox));
            m_TextStyleError = (Style)FindResource("RzTextError");

            m_PBoxStyleNormal = (Style)FindResource(typeof(System.Windows.Controls.PasswordBox));
            m_PBoxStyleError = (Style)FindResource("RzPBoxError");
			
			int lcid = Thread.CurrentThread.CurrentUICulture.LCID;
			// Only the listed LCIDs change button font sizes; every other culture keeps the sizes
			// set in XAML.
			switch(lcid)
		    {
			    case 1049: //ru
			        btnCreateAccount.FontSize = 8; 
				    break;
				    
                case 1031: //de
                case 1034: //es-es
                case 3082: //es-mx
                case 21514: //es-AR
                case 1041: //ja
                case 1036: //fr
                case 1046: //pt-br 
					btnResetPassword.FontSize = 9;
					btnTryAgainLater.FontSize = 9;
				    break;
		    }
			
			// Appends the localized label to whatever title the XAML already set.
			Title += Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.LABEL_ACCOUNTLOGIN;
            InitResetPasswordLink();
        }

        /// <summary>
        /// Written by IsValidEmail and IsValidPassword just before they call the two-argument
        /// SetError, which shows it. ClearError empties it.
        /// </summary>
        string m_ErrorMessage = string.Empty;
        private Style m_TextStyleNormal;
        private Style m_TextStyleError;
        private Style m_PBoxStyleNormal;
        private Style m_PBoxStyleError;

        /// <summary>
        /// The constructor always overwrites this from IxtelinLogins.AutoLoginEnabled.
        /// </summary>
        private bool m_IsRememberInfo = true;

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string email = txtUserName.Text;
            string password = txtPassword.Password;

            btnOK.Focus();

            // If validation fails, the server is not contacted. The validators have already styled
            // the fields and set the error label.
            if (!ValidateAll())
                return;

            string copErrorList = string.Empty;
            string scope = string.Empty;

            Cursor = Cursors.Wait;
            Dialogs.ShowLoadingDialog(LoadingState.VERIFY_ACCOUNT);
            System.Threading.Thread.Sleep(30);

            // LogMeIn reports failure details through the two ref strings. Both start empty, so
            // scope stays empty unless the call fills it.
            bool success = DalteviaSettings.LogMeIn(email, password, ref copErrorList, ref scope);

            Cursor = Cursors.Arrow;
            Dialogs.HideLoadingDialog();
            System.Threading.Thread.Sleep(30);

            if (success)
            {
                IxtelinLogins.AddLogin(email, password, m_IsRememberInfo);

                // Setting DialogResult throws InvalidOperationException when the window was not
                // opened with ShowDialog. The catch lets Close run in that case.
                try
                {
                    DialogResult = true;
                }
                catch
                {
                }

                Close();
                return;
            }

            IxtelinLogins.ResetLastLogin();
            // For example, "3801,4124" yields two entries handled in order. Each entry overwrites
            // lblError, so the last one's message stays visible. An empty list yields one empty
            // entry, which takes the not-recognized path below.
            string[] errorList = copErrorList.Split(',');

            string copError;
            string copErrorKey;
            string localizedCOPMessage;
            string unknownCOPError;
            foreach (string item in errorList)
            {
                copError = item;
                // A code such as 4004 becomes the resource key "COPError_4004".
                copErrorKey = string.Format("COPError_{0}", copError);
                localizedCOPMessage = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString(copErrorKey);

                // If no resource exists for the code, the generic message is formatted with the
                // raw code as its {0} argument.
                if (string.IsNullOrEmpty(localizedCOPMessage))
                {
                    unknownCOPError = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("COPErrorNotRecognized");
                    localizedCOPMessage = String.Format(unknownCOPError, copError);
                }

                // Uppercased with the invariant culture, so the casing does not depend on the UI
                // culture set in the constructor.
                localizedCOPMessage = localizedCOPMessage.ToUpper(CultureInfo.InvariantCulture);

                switch (copError)
                {
                    // These codes mark both fields as errors; the other codes mark only the user
                    // name.
                    case "3801":
                    case "4004":
                    case "4401":
                        SetError(new List<Control>() { txtUserName, txtPassword }, lblError, localizedCOPMessage);
                        txtUserName.Focus();
                        break;

                    case "4124":
                        ShowLockedState();
                        break;

                    // A numeric code and a literal text value both select the consent path. A
                    // non-empty scope from LogMeIn opens the terms dialog for that scope.
                    case "4598":
                    case "User Consent required":
                        if (string.IsNullOrEmpty(scope))
                        {
                            // display default error if not TOS scope 
                            SetError(new List<Control>() { txtUserName }, lblError, localizedCOPMessage);
                            txtUserName.Focus();
                        }
                        else
                            ShowToSDialog(scope);
                        break;


                    default:
                        SetError(new List<Control>() { txtUserName }, lblError, localizedCOPMessage);
                        txtUserName.Focus();
                        break;
                }
            }
        }

        private bool ValidateAll()
        {
            // Both validators run before either result is checked, so both fields are restyled
            // together. If both fail, the label shows the password message (set last) while focus
            // goes to the user name.
            bool validEmail = IsValidEmail();
            bool validPassword = IsValidPassword();

            if (!validEmail)
            {
                txtUserName.Focus();
                return false;
            }

            if (!validPassword)
            {
                txtPassword.Focus();
                return false;
            }

            return true;
        }

        private void btnCreateAccount_Click(object sender, RoutedEventArgs e)
        {
            // This window is hidden while the modal create-account dialog is open. ShowDialog
            // blocks until that dialog closes, and then its Status decides what happens here.
            Hide();
			
     		var dlg = new DalteviaCreateAccountLinkDialog();	
			dlg.ShowDialog();
			
			switch (dlg.Status)
			{
			    // Cancelling brings this login window back modally. Every other status closes it.
			    case AccountCreationStatus.CANCELLED:
    			    ShowDialog();
    			    Activate();
				    break;

				case AccountCreationStatus.FAIL:
				case AccountCreationStatus.CLOSED:
				default:
    				Close();
				    break;
			}
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens the link's URI through the shell. Marking the event handled stops it from routing
        /// further.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.ToString()));
            e.Handled = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the password box when a user name was passed in. UpdateLayout runs
            // first so the prefilled text box is laid out before focus moves.
            if (String.IsNullOrEmpty(txtUserName.Text))
            {
                txtUserName.Focus();
            }
            else
            {
                txtUserName.UpdateLayout();
                txtPassword.Focus();
            }
        }
        
        /// <summary>
        /// Loads the e-mail message into m_ErrorMessage before any check, because the two-argument
        /// SetError reads it from there.
        /// </summary>
        private bool IsValidEmail()
        {
            string email = txtUserName.Text;
            m_ErrorMessage = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("ERROR_INVALID_EMAIL");
            if (string.IsNullOrEmpty(email))
            {
                // Mark the name text field in red, add error message to label, make label visible if hidden
                SetError(new List<Control>() { txtUserName }, lblError);
                return false;
            }
            try
            {
                new MailAddress(email);
            }
            catch (Exception)
            {
                SetError(new List<Control>() { txtUserName }, lblError);
                return false;
            }

            // A valid address clears the label as well as the user-name style.
            ClearError(new List<Control>() { txtUserName }, lblError);            
            return true;
        }

        private bool IsValidPassword()
        {
            bool valid = false;
            m_ErrorMessage = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("ERROR_INVALID_PASSWORD");
            // Length is the only rule: 7 characters fail and 8 pass.
            if (txtPassword.Password.Length < 8)
            {           
                SetError(new List<Control>() { txtPassword }, lblError);                
            } 
            else
            {
                // Only the box is restyled: the label may still show the e-mail error.
                txtPassword.Style = m_PBoxStyleNormal;
                valid = true;
            }
            return valid;
        }

        /// <summary>
        /// Messages longer than 41 characters are shown at 8pt so they fit the label, shorter ones
        /// at the default size. Always returns true.
        /// </summary>
        private bool SetError(List<Control> currentControl, Label labelError, string errorMessage)
        {
            if (errorMessage.Length > 41)
            {
                labelError.FontSize = 8;
            }
            else
            {
                labelError.ClearValue(Control.FontSizeProperty);
            }

            labelError.Content = errorMessage;
            labelError.Visibility = Visibility.Visible;
            foreach (Control ctrl in currentControl)
            {
                // The exact type must be TextBox. Any other control, including a subclass of
                // TextBox, gets the password-box error style.
                if (ctrl.GetType() == typeof(TextBox))
                {
                    ctrl.Style = m_TextStyleError;
                }
                else
                {
                    ctrl.Style = m_PBoxStyleError;
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike the overload above, this one leaves FontSize as it is and takes its text from
        /// m_ErrorMessage.
        /// </summary>
        private bool SetError(List<Control> currentControl, Label labelError)
        {
            labelError.Content = m_ErrorMessage;
            labelError.Visibility = Visibility.Visible;
            foreach (Control ctrl in currentControl)
            {
                if (ctrl.GetType() == typeof(TextBox))
                {
                    ctrl.Style = m_TextStyleError;
                }
                else
                {
                    ctrl.Style = m_PBoxStyleError;
                }
            }
            return true;
        }

        /// <summary>
        /// Hidden, not Collapsed, so the label keeps its layout space and the window does not shift
        /// when errors come and go.
        /// </summary>
        private bool ClearError(List<Control> currentControl, Label labelError)
        {
            m_ErrorMessage = "";
            labelError.Content = m_ErrorMessage;
            labelError.Visibility = Visibility.Hidden;
            foreach (Control ctrl in currentControl)
            {
                if (ctrl.GetType() == typeof(TextBox))
                {
                    ctrl.Style = m_TextStyleNormal;
                }
                else
                {
                    ctrl.Style = m_PBoxStyleNormal;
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
            DragMove();
        }

        /// <summary>
        /// Flips the flag and the matching style together. The style is the only visible sign of
        /// the state.
        /// </summary>
        private void chkRememberMe_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (m_IsRememberInfo == false)
            {
                chkRememberMe.Style = (Style)FindResource("RzSelectedCheckbox");
                m_IsRememberInfo = true;
            }
            else
            {
                chkRememberMe.Style = (Style)FindResource("RzUnselectedCheckbox");
                m_IsRememberInfo = false;
            }
        }

        private void lblSaveInfo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the label toggles the same way as clicking the checkbox.
            chkRememberMe_MouseLeftButtonDown(sender, e);
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Runs on every activation, including when a child dialog closes, and moves focus back
            // to the user name.
            txtUserName.Focus();
        }

        private void InitResetPasswordLink()
        {
            // Replaces whatever inline content the XAML put in the text block with a single
            // hyperlink.
            tbResetPasswordLink.Inlines.Clear();

            Run run = new Run(Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("LABEL_FORGOT_PASSWORD"));

            Hyperlink link = new Hyperlink(run);
            // The URL comes from resources, so each culture can point to its own reset page.
            // Clicks go to Hyperlink_RequestNavigate.
            link.NavigateUri = new Uri(Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("URL_RESETPASSWORD"));

            link.RequestNavigate += this.Hyperlink_RequestNavigate;

            tbResetPasswordLink.Inlines.Add(link);
        }

        /// <summary>
        /// This and the three methods below keep exactly one of the normal, wait and locked-out
        /// layers visible.
        /// </summary>
        public void ShowWaitState(string label)
        {
            lblStatus.Content = label;
            NormalStateLayer.Visibility = Visibility.Hidden;
            WaitStateLayer.Visibility = Visibility.Visible;
            LockedOutLayer.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// This has the same effect as HideLockedState: it returns to the normal layer.
        /// </summary>
        public void HideWaitState()
        {
            NormalStateLayer.Visibility = Visibility.Visible;
            WaitStateLayer.Visibility = Visibility.Hidden;
            LockedOutLayer.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Reached when the server returns code 4124. The locked-out layer covers the normal form
        /// until one of its buttons calls HideLockedState.
        /// </summary>
        public void ShowLockedState()
        {
            NormalStateLayer.Visibility = Visibility.Hidden;
            WaitStateLayer.Visibility = Visibility.Hidden;
            LockedOutLayer.Visibility = Visibility.Visible;
        }

        public void HideLockedState()
        {
            NormalStateLayer.Visibility = Visibility.Visible;
            WaitStateLayer.Visibility = Visibility.Hidden;
            LockedOutLayer.Visibility = Visibility.Hidden;
        }

        private void btnTryAgainLater_Click(object sender, RoutedEventArgs e)
        {
            HideLockedState();
        }

        private void btnResetPassword_Click(object sender, RoutedEventArgs e)
        {
            // Opens the reset URL through the shell, the same resource the forgot-password link
            // uses.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.URL_RESETPASSWORD));
        }

        private void btnCloseLockedState_Click(object sender, RoutedEventArgs e)
        {
            HideLockedState();
        }

        private void WaitStateLayer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {            
        }

        private void btnTestToS_Click(object sender, RoutedEventArgs e)
        {
            ShowToSDialog("temp");
        }

        private void ShowToSDialog(string scope)
        {
            // Show the ToS Dialog with the scope
            var dlg = new ToSDialog(scope);
            // The dialog is modal, so Status, ConsentToken, ReadTokens and Message are read only
            // after the user closes it.
            dlg.ShowDialog();

            switch (dlg.Status)
            {
                // Accepting triggers a second login that carries the consent token and read
                // tokens.
                case ToSStatus.ACCEPT:
                    LoginWithTOS(dlg.ConsentToken, dlg.ReadTokens);
                    break;

                case ToSStatus.ERROR:
                    // An empty control list means only the label shows the dialog's message; no
                    // field is marked.
                    SetError(new List<Control>() { }, lblError, dlg.Message);
                    btnOK.Focus();
                    break;

                case ToSStatus.DECLINE:
                case ToSStatus.BACK:
                default:
                    btnOK.Focus();
                    break;
            }

        }

        private void LoginWithTOS(string consentToken, List<string> readTokens)
        {
            // Need to pass the accepted scope to get the session credentials
            Cursor = Cursors.Wait;
            Dialogs.ShowLoadingDialog(LoadingState.VERIFY_ACCOUNT);
            System.Threading.Thread.Sleep(30);

            // The consent login is attempted only if there is at least one read token and a
            // non-empty consent token. Otherwise the loading dialog is hidden and both fields are
            // marked.
            if (readTokens.Count == 0 || String.IsNullOrEmpty(consentToken))
            {
                Cursor = Cursors.Arrow;
                Dialogs.HideLoadingDialog();
                SetError(new List<Control>() { txtUserName, txtPassword }, lblError, "Invalid tokens.");
                btnOK.Focus();
            }
            else
            {

                string email = txtUserName.Text;
                string password = txtPassword.Password;

                string copErrorList = string.Empty;
                string scope = string.Empty;

                // Same ref-string contract as LogMeIn: errors arrive as a comma-separated code
                // list, and scope may be filled for another consent round.
                bool success = DalteviaSettings.AuthenticateUserWithTOS(email, password,
                                                                     consentToken, readTokens,
                                                                     ref copErrorList, ref scope);

                Cursor = Cursors.Arrow;
                Dialogs.HideLoadingDialog();
                System.Threading.Thread.Sleep(30);

                if (success)
                {
                    IxtelinLogins.AddLogin(email, password, m_IsRememberInfo);

                    // Same guard as in btnOK_Click: it lets Close run when the window was not
                    // shown modally.
                    try
                    {
                        DialogResult = true;
                    }
                    catch
                    {
                    }

                    // Set subscribe marketing

                    try
                    {
                        NewsletterConsentResponse consent = Singleton<MainStorage>.Instance.GetNewsLetterConsent();
                        // The browser opens only when a response exists, carries no error, and
                        // shows consent not yet given. Each other case is only logged.
                        if (consent != null && String.IsNullOrEmpty(consent.Error) && !consent.HasConsent)
                        {
                            // open browser with the consent url
                            Process.Start(consent.ConsentUrl);
                        }
                        else
                        {
                            if (consent == null)
                                _logger.Error("LoginWithTOS: newsletter is null.");
                            else
                            {
                                if (!String.IsNullOrEmpty(consent.Error))
                                    _logger.Error("LoginWithTOS: newsletter has errors Error={0}", consent.Error);
                                if (consent.HasConsent)
                                    _logger.Debug("LoginWithTOS: user already accepted newsletter consent.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure here is logged and does not block the Close below, so a
                        // completed login is never undone by the newsletter step.
                        _logger.Error("LoginWithTOS: Exception occured Msg={0}", ex.Message);
                    }

                    // Reached after the newsletter step whatever its outcome.
                    Close();
                }
                else
                {
                    IxtelinLogins.ResetLastLogin();
                    // Errors are split and mapped exactly as in btnOK_Click. The last entry's
                    // message ends up in the label.
                    string[] errorList = copErrorList.Split(',');

                    string copError;
                    string copErrorKey;
                    string copErrorMessage;
                    string unknownCOPError;

                    foreach(string item in errorList)
                    {
                        copError = item;
                        copErrorKey = String.Format("COPError_{0}", copError);
                        copErrorMessage = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString(copErrorKey);

                        if (String.IsNullOrEmpty(copErrorMessage))
                        {
                            unknownCOPError = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("COPErrorNotRecognized");
                            copErrorMessage = String.Format(unknownCOPError, copError);
                        }

                        copErrorMessage = copErrorMessage.ToUpper(CultureInfo.InvariantCulture);

                        switch (copError)
                        {
                            case "3801":
                            case "4004":
                            case "4401":
                                SetError(new List<Control>() { txtUserName, txtPassword }, lblError, copErrorMessage);
                                txtUserName.Focus();
                                break;

                            case "4124":
                                ShowLockedState();
                                break;

                            // Another consent error with a scope re-enters ShowToSDialog, so
                            // consent and retry can repeat within the same call chain.
                            case "4598":
                            case "User Consent required":
                                // scope should be filled
                                if (String.IsNullOrEmpty(scope))
                                {
                                    SetError(new List<Control>() { txtUserName }, lblError, copErrorMessage);
                                    txtUserName.Focus();
                                }
                                else
                                    ShowToSDialog(scope);
                                break;


                            default:
                                SetError(new List<Control>() { txtUserName }, lblError, copErrorMessage);
                                txtUserName.Focus();
                                break;
                        }
                    }

                }
            }
        }

    }
}
