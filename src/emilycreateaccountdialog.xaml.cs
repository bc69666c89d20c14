/*
 * A WPF dialog that collects an email-style user name, a password and its confirmation, then
 * registers the account through DalteviaSettings.RegisterUser. The Create button stays disabled
 * until the agreement checkbox is ticked. A click runs ValidateAll, whose checks share
 * m_ErrorMessage with SetError and ClearError to fill the error labels and restyle fields.
 * Registration then runs while a loading dialog is shown. Success stores the credentials in
 * CreatedAccount, sets Status and closes the window, while server fault codes go through
 * ProcessError. At construction the agreement sentence is split around two localized phrases that
 * become hyperlinks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Net.Mail;
using Ixtelin.Daltevia.Common;
using Ixtelin.Daltevia.Settings.Resources.Cultures;
using System.Threading;
using System.Windows.Documents;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Globalization;
using System.IO.Compression;
using Microsoft.Win32.SafeHandles;

namespace Ixtelin.Daltevia.Settings
{
    /// <summary>
    /// Interaction logic for DalteviaCreateAccountDialog.xaml
    /// </summary>
    public partial class DalteviaCreateAccountDialog : System.Windows.Window
    {
        /// <summary>
        /// Captured once in the constructor; SetError and ClearError switch each control between
        /// the normal and error style for its type.
        /// </summary>
        private Style m_TextStyleNormal;
        private Style m_TextStyleError;
        private Style m_PBoxStyleNormal;
        private Style m_PBoxStyleError;
        /// <summary>
        /// m_IsAgree follows the checkbox toggle; m_Agree is copied from it at the start of every
        /// validation and reset to false when validation fails.
        /// </summary>
        private bool m_IsAgree = false;
        private bool m_Agree = false;
        /// <summary>
        /// Shared message slot: each validator loads its text here before calling the two-argument
        /// SetError, and ClearError empties it, so a later ClearError wipes a message set earlier.
        /// </summary>
        private string m_ErrorMessage = string.Empty;

        /// <summary>
        /// Only the Create, Close and Cancel handlers change this, so a window closed any other way
        /// reports FAIL.
        /// </summary>
        public AccountCreationStatus Status = AccountCreationStatus.FAIL;

        /// <summary>
        /// Filled only on successful registration; otherwise it keeps the empty AccountInfo created
        /// here.
        /// </summary>
        private AccountInfo m_account = new AccountInfo();
        public AccountInfo CreatedAccount
        {
            get { return m_account; }
            set { m_account = value; }
        }

        public DalteviaCreateAccountDialog()
        {
            // Set before InitializeComponent so XAML and the resource lookups below use the
            // localized culture.
            Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
            InitializeComponent();

            // The normal styles are implicit styles keyed by control type; FindResource throws if
            // any of these keys is missing.
            m_TextStyleNormal = (Style)this.FindResource(typeof(TextBox));
            m_TextStyleError = (Style)this.FindResource("RzTextError");
            m_PBoxStyleNormal = (Style)this.FindResource(typeof(PasswordBox));
            m_PBoxStyleError = (Style)this.FindResource("RzPBoxError");

            chkAgreeTerms.Style = (Style)this.FindResource("RzUnselectedCheckbox");

            // Stays disabled until chkAgreeTerms_MouseLeftButtonDown sets m_IsAgree.
            btnCreateAccount.IsEnabled = false;
            btnCreateAccount.UpdateLayout();

            Title += Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.LABEL_CREATE;

            // LCID 1049 is ru-RU; the labels are shrunk to fit the longer translated text.
            if (Thread.CurrentThread.CurrentUICulture.LCID == 1049)
            {
                btnCreateAccount.FontSize = 8;
                lblConfirmPassword.FontSize = 8;
            }

            // Must run after InitializeComponent because it fills wpAgreement.
            InitAgreementLink();
        }

        private void btnCreateAccount_Click(object sender, RoutedEventArgs e)
        {
            m_ErrorMessage = "";
            btnCreateAccount.Focus();
            // Validation already marked the failing fields and focused the first of them, so the
            // click simply ends here.
            if (!ValidateAll()) 
            {
                m_Agree = false;
                return;
            }

            // RegisterUser runs synchronously on the UI thread, so the wait cursor and loading
            // dialog cover the whole call.
            Cursor = System.Windows.Input.Cursors.Wait;
            Dialogs.ShowLoadingDialog(LoadingState.VERIFY_ACCOUNT, 0);

            string msg = "Success";
            string user = txtUserName.Text;
            string pass = txtPassword.Password;
            int statusno = 0;
            // On failure msg is read by ProcessError as a comma-separated list of fault codes.
            bool ok = DalteviaSettings.RegisterUser(user, pass, ref statusno, ref msg);

            Cursor = System.Windows.Input.Cursors.Arrow;
            Dialogs.HideLoadingDialog();
            // Brings this dialog back to the front once the loading dialog is gone.
            Activate();

            if (ok)
            {
                Status = AccountCreationStatus.SUCCESS;
                m_account.UserName = user;
                m_account.Password = pass;
                // A fresh account never opts into saving its password; the caller reads these
                // values through CreatedAccount.
                m_account.SavePassword = false;
                this.Close();
                return;
            }

            ProcessError(msg);
        }

        /// <summary>
        /// Each comma-separated code becomes a resource key, e.g. "4110,4111" looks up
        /// COPError_4110 then COPError_4111. A code with no entry uses COPErrorNotRecognized
        /// formatted with the code. Every message is written to the same lblError, so with several
        /// codes only the last one stays visible.
        /// </summary>
        private void ProcessError(string message)
        {
            string[] strArr = message.Split(',');
            foreach (string fault in strArr)
            {
                // find corresponding error message from resources
                string resKey = string.Format("COPError_{0}", fault);
                string msgError = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString(resKey);
                if (string.IsNullOrEmpty(msgError))
                {
                    string notFound = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("COPErrorNotRecognized");
                    msgError = string.Format(notFound, fault);
                }

                // Invariant upper-casing keeps the result the same whatever the current culture
                // is.
                msgError = msgError.ToUpper(CultureInfo.InvariantCulture);
                // Code 4110 and every other code both mark the user name field and focus it.
                switch (fault)
                {
                    case "4110":
                        SetError(new List<Control>() { txtUserName }, lblError, msgError);
                        txtUserName.Focus();
                        break;
                    default:
                        SetError(new List<Control>() { txtUserName }, lblError, msgError);
                        txtUserName.Focus();
                        break;
                }
            }            
        }

        /// <summary>
        /// All three field checks run even after an earlier one fails, so each field shows its own
        /// state, and focus goes to the first failing field in form order. The agreement check only
        /// runs once all fields pass; it makes the result false and sets m_ErrorMessage.
        /// </summary>
        private bool ValidateAll()
        {
            bool success = true;
            bool passSuccess = true;
            bool confirmPassSuccess = true;

            m_Agree = m_IsAgree;

            // Both labels and all three fields are reset first, so errors from an earlier click do
            // not linger.
            ClearError(new List<Control>() { txtPassword, txtConfirmPassword }, lblPasswordError);
            ClearError(new List<Control>() { txtUserName }, lblError);

            success = IsValidEmail();

            if(!success)
                txtUserName.Focus();

            passSuccess = IsValidNewPassword(txtPassword, "PASSWORD");

            if(success && !passSuccess)
                txtPassword.Focus();

            // The confirm check also compares the two boxes; it runs last so its match result
            // decides the final password label.
            confirmPassSuccess = IsValidNewPassword(txtConfirmPassword, "CONFIRM PASSWORD", true);

            if(success && passSuccess && !confirmPassSuccess) 
                txtConfirmPassword.Focus();

            if (success && passSuccess && confirmPassSuccess && !m_Agree)
            {
                m_ErrorMessage = "Your agreement is required to create an account.".ToUpper(CultureInfo.InvariantCulture);
                success = false;
            }
            
            return (success && passSuccess && confirmPassSuccess);
        }

        /// <summary>
        /// Accepts 1 to 60 characters that the MailAddress constructor can parse; e.g. "user" with
        /// no @ makes the constructor throw, and that is reported as invalid.
        /// </summary>
        private bool IsValidEmail()
        {
            string strEmail = txtUserName.Text;
            // Loaded before any check so the SetError calls below display it.
            m_ErrorMessage = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("ERROR_INVALID_EMAIL_CREATE");

            if (txtUserName.Text.Length == 0 || txtUserName.Text.Length > 60)
            {
                SetError(new List<Control>() { txtUserName }, lblError);
                return false;
            }

            try
            {
                new MailAddress(txtUserName.Text);
            }
            catch (Exception)
            {
                SetError(new List<Control>() { txtUserName }, lblError);
                return false;
            }

            m_ErrorMessage = string.Empty;
            ClearError(new List<Control>() { txtUserName }, lblError);
            return true;
        }

        /// <summary>
        /// Requires at least 8 characters; an empty and a short password get the same message. With
        /// checkMatch it also needs both boxes to hold 8 or more characters and match ordinally, so
        /// "Secret12" against "secret12" fails and both boxes are marked. If the other box is too
        /// short, it returns false without changing any style.
        /// </summary>
        private bool IsValidNewPassword(PasswordBox currentPBox, string message, bool checkMatch = false)
        {
            bool success = false;
            m_ErrorMessage = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("ERROR_INVALID_PASSWORD_CREATE");
            
            if (currentPBox.Password.Length == 0)
            {
                SetError(new List<Control>() { currentPBox }, lblPasswordError);
            }
            else if (currentPBox.Password.Length < 8)
            {
                SetError(new List<Control>() { currentPBox }, lblPasswordError);
            }
            else if (checkMatch)
            {
                if (txtPassword.Password.Length >= 8 && txtConfirmPassword.Password.Length >= 8)
                {
                    if (string.CompareOrdinal(txtConfirmPassword.Password, txtPassword.Password) != 0)
                    {
                        m_ErrorMessage = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("ERROR_INVALID_PASSWORD_NOTMATCH");
                        SetError(new List<Control>() { txtConfirmPassword, txtPassword }, lblPasswordError);
                    }
                    else
                    {
                        ClearError(new List<Control>() { txtConfirmPassword, txtPassword }, lblPasswordError);
                        success = true;
                    }
                }
            }
            else
            {
                // Success also restores the style of both password boxes, not only currentPBox.
                ClearError(new List<Control>() { txtConfirmPassword, txtPassword }, lblPasswordError);
                success = true;
            }

            return success;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // CLOSED and CANCELLED (below) let the caller tell the two dismiss buttons apart from
            // a successful creation.
            Status = AccountCreationStatus.CLOSED;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtUserName.Focus();
        }

        private void chkAgreeTerms_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Passes the link's absolute URI to Process.Start; Handled stops the event from
            // routing further.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Status = AccountCreationStatus.CANCELLED;
            this.Close();
        }

        /// <summary>
        /// Uses the given text instead of m_ErrorMessage. The type test is exact, so only a plain
        /// TextBox gets the text style and any other control gets the password-box style. It always
        /// returns true.
        /// </summary>
        private bool SetError(List<Control> currentControl, TextBlock labelError, string errorText)
        {
            labelError.Text = errorText;
            labelError.Visibility = Visibility.Visible;

            foreach (Control control in currentControl)
            {
                if (control.GetType() == typeof(TextBox))
                    control.Style = m_TextStyleError;
                else
                    control.Style = m_PBoxStyleError;
            }

            return true;
        }

        /// <summary>
        /// Shows whatever m_ErrorMessage holds, so callers must set it first.
        /// </summary>
        private bool SetError(List<Control> currentControl, TextBlock labelError)
        {
            labelError.Text = m_ErrorMessage;
            labelError.Visibility = Visibility.Visible;

            foreach (Control control in currentControl)
            {
                if (control.GetType() == typeof(TextBox))
                    control.Style = m_TextStyleError;
                else
                    control.Style = m_PBoxStyleError;
            }

            return true;
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the label's layout space, so the form does not shift
        /// when errors come and go.
        /// </summary>
        private bool ClearError(List<Control> currentControl, TextBlock labelError)
        {
            m_ErrorMessage = "";
            labelError.Text = m_ErrorMessage;
            labelError.Visibility = Visibility.Hidden;

            foreach (Control control in currentControl)
            {
                if (control.GetType() == typeof(TextBox))
                    control.Style = m_TextStyleNormal;
                else
                    control.Style = m_PBoxStyleNormal;
            }

            return true;
            
        }

        private void txtUserName_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtPassword_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtConfirmPassword_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by pressing anywhere on it.
            DragMove();
        }

        /// <summary>
        /// Toggles agreement by swapping checkbox styles and keeps the Create button's enabled
        /// state in step with it.
        /// </summary>
        private void chkAgreeTerms_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!m_IsAgree)
            {
                chkAgreeTerms.Style = (Style)this.FindResource("RzSelectedCheckbox");
                m_IsAgree = true;
            }
            else
            {
                chkAgreeTerms.Style = (Style)this.FindResource("RzUnselectedCheckbox");
                m_IsAgree = false;
            }

            btnCreateAccount.IsEnabled = m_IsAgree;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Runs on every activation, including the Activate call after registration;
            // ProcessError sets its own focus after that.
            txtUserName.Focus();
        }

        private void InitAgreementLink()
        {
            string fullMessage = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("LABEL_AGREEMENT");
            string agreement = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("LABEL_SUBSCRIPTION_AGREEMENT");
            string termsAndCondition = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("LABEL_PRIVACY_POLICY");
            int idxAgreement = fullMessage.IndexOf(agreement, 0, StringComparison.InvariantCulture);
            int idxPrivacyPolicy = fullMessage.IndexOf(termsAndCondition, 0, StringComparison.InvariantCulture);

            // Removes every child after the first: each removal steps i back so index 1 is removed
            // again until only index 0 remains.
            for (int i = 1; i < wpAgreement.Children.Count; ++i)
            {
                wpAgreement.Children.RemoveAt(i);
                --i;
            }
            
            Run RunAgreement = new System.Windows.Documents.Run(agreement);
            Hyperlink agreemntLink = new Hyperlink(RunAgreement); 
            agreemntLink.NavigateUri = new Uri(Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("URL_SUBSCRIPTION"));
            agreemntLink.RequestNavigate += new RequestNavigateEventHandler(Hyperlink_RequestNavigate);

            Run RunPrivacyPolicy = new System.Windows.Documents.Run(termsAndCondition);
            Hyperlink privacyPolicyLink = new Hyperlink(RunPrivacyPolicy);
            privacyPolicyLink.NavigateUri = new Uri(Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("URL_PRIVACYPOLICY"));
            privacyPolicyLink.RequestNavigate += new RequestNavigateEventHandler(Hyperlink_RequestNavigate);

            int marginLeft = 0;
            // The 5-unit left margin is used only when the agreement phrase opens the sentence,
            // and it applies to both link blocks.
            if (idxAgreement == 0)
                marginLeft = 5;

            TextBlock agreementblok = new TextBlock(agreemntLink);
            agreementblok.Margin = new Thickness(marginLeft, 5, 0, 0);
            agreementblok.FontSize = 9;

            TextBlock privacyBlok = new TextBlock(privacyPolicyLink);
            privacyBlok.Margin = new Thickness(marginLeft, 5, 0, 0);
            privacyBlok.FontSize = 9;

            List<string> wordList = new List<string>();
            string temp = "";
            for (int i = 0; i < fullMessage.Length; ++i)
            {
                if (i == idxAgreement)
                {
                    CreateLabel(temp);

                    wpAgreement.Children.Add(agreementblok);
                    // Skips the rest of the phrase; the -1 offsets the loop's own increment.
                    i = i + agreement.Length - 1;
                    temp = "";
                }
                else if (i == idxPrivacyPolicy)
                {
                    CreateLabel(temp);
                    
                    wpAgreement.Children.Add(privacyBlok);
                    i = i + termsAndCondition.Length - 1;
                    temp = "";
                }
                else // normal
                {
                    temp += fullMessage[i];
                }
            }

            // Adds any text after the last link.
            CreateLabel(temp);
        }

        private void CreateLabel(string content)
        {
            // Empty runs, such as between adjacent links or after a trailing link, add no label.
            if (content.Length > 0)
            {
                Label label = new Label();
                label.Content = content;
                label.HorizontalAlignment = HorizontalAlignment.Center;
                label.FontSize = 9;
                wpAgreement.Children.Add(label);
            }
        }

        /// <summary>
        /// Swaps the form layer for the wait layer and shows the given status text; HideWaitState
        /// swaps them back.
        /// </summary>
        public void ShowWaitState(string label)
        {
            lblStatus.Content = label;
            NormalStateLayer.Visibility = Visibility.Hidden;
            WaitStateLayer.Visibility = Visibility.Visible;
        }

        public void HideWaitState()
        {
            NormalStateLayer.Visibility = Visibility.Visible;
            WaitStateLayer.Visibility = Visibility.Hidden;
        }

        private void WaitStateLayer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
