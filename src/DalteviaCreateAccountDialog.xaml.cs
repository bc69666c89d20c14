/*
 * Runs a WPF dialog that signs up a new account with an email and a password. The user must toggle
 * the agreement checkbox, which enables the create button, and then pass the email and password
 * checks in ValidateAll. Only then is DalteviaSettings.RegisterUser called. Success fills
 * CreatedAccount, sets Status and closes the window. Failure maps each returned code to a
 * localized message under the email box. The agreement sentence is rebuilt at startup from
 * localized strings so that both linked terms become hyperlinks wherever a translation puts them.
 */
using System.Globalization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;

using System.Collections.Generic;
using System.Diagnostics;

namespace Ixtelin.Daltevia.Settings
{
    /// <summary>
	/// Interaction logic for DalteviaCreateAccountDialog.xaml
	/// </summary>
    public partial class DalteviaCreateAccountDialog : Window
    {

        #region Variables
		/// <summary>
		/// Text shown by the two-argument SetError. Callers must assign it before that call, and
		/// ClearError resets it to empty.
		/// </summary>
		private string m_ErrorMessage = string.Empty;

		/// <summary>
		/// The four styles are loaded once in the constructor and swapped onto controls by SetError
		/// and ClearError.
		/// </summary>
		private Style m_TextStyleNormal;
		private Style m_TextStyleError;

		private Style m_PBoxStyleNormal;
		private Style m_PBoxStyleError;

		/// <summary>
		/// Result read by the caller after the window closes. It stays FAIL unless create succeeds
		/// or the close or cancel button sets it.
		/// </summary>
		public AccountCreationStatus Status = AccountCreationStatus.FAIL;
		/// <summary>
		/// Filled only on a successful registration, with the typed email and password and
		/// SavePassword false.
		/// </summary>
		public AccountInfo CreatedAccount
		{
			get
			{
			    return m_account;
			}
		    set
		    {
		        m_account = value;
		    }
		}

		/// <summary>
		/// m_IsAgree follows the checkbox toggle as it happens. m_Agree is a copy taken at each
		/// validation.
		/// </summary>
		private bool m_IsAgree = false;
		private bool m_Agree = false;

		private AccountInfo m_account = new AccountInfo();
        #endregion

        #region Constructor
		public DalteviaCreateAccountDialog()
		{
		    // The UI culture is set before InitializeComponent so that the resource lookups in
		    // this window use the application's chosen culture.
		    System.Threading.Thread.CurrentThread.CurrentUICulture = Common.CLocalization.getInstance().getCulture();
		    this.InitializeComponent();

			m_TextStyleNormal = (Style)this.FindResource(typeof(TextBox));
			m_TextStyleError = (Style)this.FindResource("RzTextError");
			
			m_PBoxStyleNormal = (Style)this.FindResource(typeof(PasswordBox));
			m_PBoxStyleError = (Style)this.FindResource("RzPBoxError");

			// checkbox toggle
			chkAgreeTerms.Style = (Style)this.FindResource("RzUnselectedCheckbox");
			// The create button starts disabled and is enabled only by the agreement toggle.
			btnCreateAccount.IsEnabled = false;
			btnCreateAccount.UpdateLayout();

			this.Title += Daltevia.Settings.Resources.Cultures.Resources.LABEL_CREATE;

			// One culture, matched by its LCID, gets smaller fonts on two controls.
			if (System.Threading.Thread.CurrentThread.CurrentUICulture.LCID == 1049)
			{
				btnCreateAccount.FontSize = 8;
				lblConfirmPassword.FontSize = 8;
			}
			
			// Form hyperlinks from parsing localized link strings.
			this.InitAgreementLink();
		}
        #endregion

		#region Button Events		
		private void btnCreateAccount_Click(object sender, RoutedEventArgs e)
		{
			m_ErrorMessage = "";

			// Focus moves to the button before validation, and the failing checks then move it
			// back to the first bad field.
			btnCreateAccount.Focus();

			// Validate
			if (ValidateAll() == false)
			{
				m_Agree = false;
				return;
			}

			this.Cursor = Cursors.Wait;

			// The loading dialog and wait cursor stay up for the whole registration call.
			Dialogs.ShowLoadingDialog(LoadingState.VERIFY_ACCOUNT);

			// RegisterUser may overwrite this through ref. On failure it is read as a
			// comma-separated list of error codes.
			string messageList = "Success";

			// Call SDK/service API to create new account
			string userEmail = this.txtUserName.Text;
			string userPassword = this.txtPassword.Password;
			int errorCount = 0;

			bool success = DalteviaSettings.RegisterUser(userEmail, userPassword, ref errorCount, ref messageList);

			this.Cursor = Cursors.Arrow;

			Dialogs.HideLoadingDialog();

			// Activate brings this window back to the front after the loading dialog is hidden.
			this.Activate();

			if (success)
			{
				this.Status = AccountCreationStatus.SUCCESS;
				// Fill out CreatedAccount info
				this.m_account.UserName = userEmail;
				this.m_account.Password = userPassword;
				this.m_account.SavePassword = false;

				this.Close();
			}
			else
			{
				this.ProcessError(messageList);
			}
		}

		/// <summary>
		/// Each code is looked up as "COPError_&lt;code&gt;". Unknown codes fall back to the
		/// COPErrorNotRecognized format with the code inserted. Every message goes to the same
		/// label, so with codes "4110,9" the label ends up showing the text for 9.
		/// </summary>
		private void ProcessError(string message)
		{
			// Client Code: 4110 - Email already registered.
			string[] messages = message.Split(',');
			
			foreach (string m in messages)
			{
				string localizationKey = string.Format("COPError_{0}", m);
				string localizedMessage = Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString(localizationKey);

				if (string.IsNullOrEmpty(localizedMessage))
				{
					string notRecognizedFormat = Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("COPErrorNotRecognized");
					localizedMessage = string.Format(notRecognizedFormat, m);
				}

				localizedMessage = localizedMessage.ToUpper(System.Globalization.CultureInfo.InvariantCulture);

				switch (m)
				{
					case "4110":
						this.SetError(new List<Control>() { this.txtUserName }, lblError, localizedMessage);
						this.txtUserName.Focus();
						break;
					default:
						this.SetError(new List<Control>() { this.txtUserName }, lblError, localizedMessage);
						this.txtUserName.Focus();
						break;
				}
			}
		}
		#endregion

		#region Validation
		/// <summary>
		/// Checks run in a fixed order: email, password, confirmation, agreement. Focus goes to the
		/// first field that fails. All three field checks always run, so every invalid field gets
		/// its error style at once.
		/// </summary>
		private bool ValidateAll()
		{
			bool validEmail = true;
			bool validCurPassword = true;
			bool validConPassword = true;

			m_Agree = m_IsAgree;
			// Errors from the previous attempt are cleared first so that fields which are now
			// valid lose their red style.
			this.ClearError(new List<Control>() { this.txtPassword, this.txtConfirmPassword}, lblPasswordError);
			this.ClearError(new List<Control>() { this.txtUserName }, lblError);

			// Check if email is valid
			validEmail = IsValidEmail();

			if (validEmail == false)
			{
				txtUserName.Focus();
			}

			// Check passwords
			validCurPassword = this.IsValidNewPassword(this.txtPassword, "PASSWORD");

			if (validEmail == true && validCurPassword == false)
			{
				this.txtPassword.Focus();
			}

			validConPassword = this.IsValidNewPassword(this.txtConfirmPassword, "CONFIRM PASSWORD", true);

			if (validEmail == true && validCurPassword == true && validConPassword == false)
			{
				this.txtConfirmPassword.Focus();
			}

			// Now check if confirmed by EULA
			if (validEmail == true && validCurPassword == true && validConPassword == true && m_Agree == false)
			{
				// A missing agreement fails validation by clearing validEmail, so the method
				// returns false.
				m_ErrorMessage = "Your agreement is required to create an account.".ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				validEmail = false;
			}
			if (validEmail == true && validCurPassword == true && validConPassword == true)
			{
				return true;
			}

			return false;
		}

		private bool IsValidEmail()
		{
			string email = this.txtUserName.Text;

			m_ErrorMessage = Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString(Dialogs.ERROR_INVALID_EMAIL_CREATE);
				
			if (txtUserName.Text.Length == 0 || txtUserName.Text.Length > 60)
			{
				this.SetError(new List<Control>() { this.txtUserName }, lblError);
				return false;
			}

			string expression = @"^([a-zA-Z0-9_\-\.\+]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$";
			System.Text.RegularExpressions.Regex newRegex = new System.Text.RegularExpressions.Regex(expression);

			if (newRegex.IsMatch(email) == false)
			{
				this.SetError(new List<Control>() { this.txtUserName }, lblError);
				return false;
			}

			m_ErrorMessage = string.Empty;
			this.ClearError(new List<Control>() { this.txtUserName }, lblError);

			return true;
		}

		/// <summary>
		/// With checkMatch false, any password of 8 or more characters is valid. With checkMatch
		/// true, this box must be 8 or more, the other box must be 8 or more, and both must compare
		/// equal ordinally. For example, "password1" and "Password1" fail the match.
		/// </summary>
		private bool IsValidNewPassword(PasswordBox currentPBox, string message, bool checkMatch = false)
		{
			bool valid = false;
			// The generic password message is set up front, so either length failure shows it
			// through the two-argument SetError.
			m_ErrorMessage = Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString(Dialogs.ERROR_INVALID_PASSWORD_CREATE);

			if (currentPBox.Password.Length == 0)
			{
				this.SetError(new List<Control>() { currentPBox }, lblPasswordError);
			}
			else if (currentPBox.Password.Length < 8)
			{
				this.SetError(new List<Control>() { currentPBox }, lblPasswordError);
			}
			else if (checkMatch == true)
			{
				if (txtPassword.Password.Length >= 8 && txtConfirmPassword.Password.Length >= 8)
				{
					if (string.CompareOrdinal(txtConfirmPassword.Password, txtPassword.Password) != 0)
					{
						// The mismatch message replaces the generic one, and both boxes get the
						// error style.
						m_ErrorMessage = Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString(Dialogs.ERROR_INVALID_PASSWORD_NOTMATCH);
						this.SetError(new List<Control>() { txtConfirmPassword, txtPassword }, lblPasswordError);
					}
					else
					{
						this.ClearError(new List<Control>() { txtConfirmPassword, txtPassword }, lblPasswordError);
						valid = true;
					}
				}
			}
			else
			{
				this.ClearError(new List<Control>() { txtConfirmPassword, txtPassword }, lblPasswordError);
				valid = true;
			}

			return valid;
		}
        #endregion

        #region Window Events
        private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			this.Status = AccountCreationStatus.CLOSED;
			this.Close();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Focus
			this.txtUserName.Focus();
		}

		private void chkAgreeTerms_MouseUp(object sender, MouseButtonEventArgs e)
		{
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// The link target is opened through the shell. Marking the event handled stops any
			// further navigation handling.
			Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
			e.Handled = true;
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Status = AccountCreationStatus.CANCELLED;
			this.Close();
		}
		#endregion

        #region Utility
		/// <summary>
		/// Any control whose exact type is not TextBox gets the password-box error style. A TextBox
		/// subclass would therefore get the password style.
		/// </summary>
		private bool SetError(List<Control> currentControl, TextBlock labelError, string errorText)
		{
			labelError.Text = errorText;
			labelError.Visibility = Visibility.Visible;			

			foreach (Control c in currentControl)
			{
				if (c.GetType() == typeof(TextBox))
				{
					c.Style = m_TextStyleError;
				}
				else
				{
					c.Style = m_PBoxStyleError;
				}
			}

			return true;
		}

		/// <summary>
		/// Same as the overload above, but shows m_ErrorMessage.
		/// </summary>
		private bool SetError(List<Control> currentControl, TextBlock labelError)
		{
			labelError.Text = m_ErrorMessage;
			labelError.Visibility = Visibility.Visible;

			foreach (Control c in currentControl)
			{
				if (c.GetType() == typeof(TextBox))
				{
					c.Style = m_TextStyleError;
				}
				else
				{
					c.Style = m_PBoxStyleError;
				}
			}

			return true;
		}

		/// <summary>
		/// Hides the label but keeps its layout space, and restores the normal style for each
		/// control.
		/// </summary>
		private bool ClearError(List<Control> currentControl, TextBlock labelError)
		{
			m_ErrorMessage = "";

			labelError.Text = m_ErrorMessage;
			labelError.Visibility = Visibility.Hidden;

			foreach (Control c in currentControl)
			{
				if (c.GetType() == typeof(TextBox))
				{
					c.Style = m_TextStyleNormal;
				}
				else
				{
					c.Style = m_PBoxStyleNormal;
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
		private void txtConfirmPassword_LostFocus(object sender, RoutedEventArgs e)
		{
		}

		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Lets the window be dragged by pressing the left button on any area that does not
			// handle the event itself.
			this.DragMove();
		}

		/// <summary>
		/// The checkbox appearance is driven by swapping styles and tracking m_IsAgree here, and
		/// the create button follows that flag.
		/// </summary>
		private void chkAgreeTerms_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// My weird graphic toggle
			if (!this.m_IsAgree)
			{
				chkAgreeTerms.Style = (Style)this.FindResource("RzSelectedCheckbox");
				this.m_IsAgree = true;
			}
			else
			{
				chkAgreeTerms.Style = (Style)this.FindResource("RzUnselectedCheckbox");
				this.m_IsAgree = false;
			}

			this.btnCreateAccount.IsEnabled = this.m_IsAgree;
		}

		private void Window_Activated(object sender, System.EventArgs e)
		{
			// Every time the window is activated, focus returns to the email box.
			this.txtUserName.Focus();
		}

		/// <summary>
		/// The agreement sentence is split into plain labels and two hyperlink blocks, in the order
		/// the terms appear in the localized text.
		/// </summary>
		private void InitAgreementLink()
		{
			// Get the full string we want to link and set the appropriate links
			string agreementString = Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("LABEL_AGREEMENT");
			string subscriptionAgreement = Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("LABEL_SUBSCRIPTION_AGREEMENT");
			string privacyPolicy = Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("LABEL_PRIVACY_POLICY");

			// Both terms are translatable, so we can't just hardcode the "left" sentence and "right" sentence.

			int startIndexSub = agreementString.IndexOf(subscriptionAgreement, 0, StringComparison.InvariantCulture);
			// A term that is not found gives -1, which the loop index never equals. That term then
			// stays in the sentence as plain text.
			int startIndexPolicy = agreementString.IndexOf(privacyPolicy, 0, StringComparison.InvariantCulture);

			// Clear the panel, keeping the first child
            for (var i = 1; i < wpAgreement.Children.Count; i--, i++)
            {
                // The loop's increment cancels out, so i stays 1 and child 1 is removed until only
                // the first child is left.
                wpAgreement.Children.RemoveAt(i);
            }

			// EULA
			Run subscriptionText = new Run(subscriptionAgreement);
			Hyperlink subscriptionLink = new Hyperlink(subscriptionText);
			subscriptionLink.NavigateUri = new System.Uri(Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("URL_SUBSCRIPTION"));
			subscriptionLink.RequestNavigate += new RequestNavigateEventHandler(Hyperlink_RequestNavigate);

			// Privacy
			Run privacyText = new Run(privacyPolicy);
			Hyperlink privacyLink = new Hyperlink(privacyText);
			privacyLink.NavigateUri = new System.Uri(Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("URL_PRIVACYPOLICY"));
			privacyLink.RequestNavigate += new RequestNavigateEventHandler(Hyperlink_RequestNavigate);


            var margin = 0;
            
            if (startIndexSub == 0)
			{
				// A left margin of 5 is applied to both link blocks only when the subscription
				// term opens the sentence.
				margin = 5;
			}

			TextBlock subscriptionBlock = new TextBlock(subscriptionLink);
			subscriptionBlock.Margin = new Thickness(margin, 5, 0, 0);
			subscriptionBlock.FontSize = 9;

			TextBlock privacyBlock = new TextBlock(privacyLink);
			privacyBlock.Margin = new Thickness(margin, 5, 0, 0);
			privacyBlock.FontSize = 9;

			string currentSentence = "";

			// Example: with "Read A and B", A at index 5 and B at 11, the loop adds label "Read ",
			// then the A link, then label " and ", then the B link. Each skip adds length minus
			// one because the loop's own increment supplies the last step.
			for (int i = 0; i < agreementString.Length; i++)
			{
				if (i == startIndexSub)
				{
					this.CreateLabel(currentSentence);
					wpAgreement.Children.Add(subscriptionBlock);
					i += subscriptionAgreement.Length - 1;

					currentSentence = "";
				}
				else if (i == startIndexPolicy)
				{
					this.CreateLabel(currentSentence);
					wpAgreement.Children.Add(privacyBlock);
					i += privacyPolicy.Length - 1;
					currentSentence = "";
				}
				else
				{
					currentSentence += agreementString[i];
				}
			}

			// Adds the text after the last link. It is skipped if the text is empty.
			this.CreateLabel(currentSentence);
		}

		private void CreateLabel(string content)
		{
			// Empty segments, such as one before a term at index 0, produce no label.
			if (content.Length > 0)
			{
				Label lbl = new Label();
				lbl.Content = content;
				lbl.HorizontalAlignment = HorizontalAlignment.Center;
				lbl.FontSize = 9;
				wpAgreement.Children.Add(lbl);
			}
		}
        #endregion

        #region Overload Functions
		/// <summary>
		/// Swaps the normal layer for the wait layer and shows the given status text.
		/// </summary>
		public void ShowWaitState(string label)
		{
			this.lblStatus.Content = label;

			this.NormalStateLayer.Visibility = Visibility.Hidden;
			this.WaitStateLayer.Visibility = Visibility.Visible;
		}

		public void HideWaitState()
		{
			this.NormalStateLayer.Visibility = Visibility.Visible;
			this.WaitStateLayer.Visibility = Visibility.Hidden;
		}
        #endregion
    }
}
