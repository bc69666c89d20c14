/*
 * Asks the user to confirm switching to another user. OK sets IsContinue, resets the last stored
 * login, shows a loading dialog for settings sync and then closes the window. Cancel and Close
 * leave IsContinue false for the caller to read after the window closes. ShowWaitState and
 * HideWaitState switch between a normal layer and a status layer.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using Ixtelin.Daltevia.Common;
using Ixtelin.Storage;

namespace Ixtelin.Daltevia.Settings
{
	/// <summary>
	/// Interaction logic for ChangeUserPromptDialog.xaml
	/// </summary>
	public partial class ChangeUserPromptDialog : Window
	{
	    /// <summary>
	    /// Stays false unless OK is pressed, since both Cancel and Close set it to false.
	    /// </summary>
	    public bool IsContinue = false;

		public ChangeUserPromptDialog()
		{
			Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
			InitializeComponent();
		}

		public ChangeUserPromptDialog(int Pid)
		{
			Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
			InitializeComponent();
			
			// The header is upper-cased with the invariant culture, so the result does not depend
			// on the current UI culture's casing rules.
			lblHeader.Content = lblHeader.Content.ToString().ToUpper(CultureInfo.InvariantCulture);
            this.Title += Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.LABEL_CHANGE_USER;
            if(Pid != 0)
                ChangeTheme(Pid);
		}

        private void ChangeTheme(int Pid)
        {
            // Pids not listed here keep the styles from the XAML.
            switch (Pid)
            {
                case Pids.PID_SWTOR_MOUSE:
                case Pids.PID_SWTOR_KB:
                case Pids.PID_SWTOR_HS:
                case Pids.PID_SWTOR_WMOUSE:
                    this.Style=(Style)FindResource("SwtorWindow");
                    lblHeader.Style=(Style)FindResource("SwtorHeader");			
			        txtInfo.Style=(Style)FindResource("SwtorTextBlock");			
			        btnCancel.Style=(Style)FindResource("SwtorButton");
			        btnOk.Style=(Style)FindResource("SwtorButton");
			        btnClose.Style=(Style)FindResource("SwtorButtonClose");
                    break;
            }
        }

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
            IsContinue = false;
			Close();
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
            IsContinue = false;
			Close();
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
            IsContinue = true;

		    // The stored last login is reset before the loading dialog starts the settings sync.
		    IxtelinLogins.ResetLastLogin();
		    Dialogs.ShowLoadingDialog(LoadingState.SYNC_SETTINGS,0);
			Close();
		}

		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}


        public void ShowWaitState(String label)
        {
            lblStatus.Content = label;
            // Hidden rather than Collapsed keeps each layer's space, so switching layers does not
            // resize the window.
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
