/*
 * Asks the user to confirm switching users and records the answer in the public IsContinue field,
 * which callers read after the window closes. Confirming resets the last saved login and shows the
 * loading dialog for settings sync before closing; cancelling or closing only sets IsContinue to
 * false. ShowWaitState and HideWaitState swap between the normal and waiting layers.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Threading;
using System.Globalization;
using Ixtelin.Storage;
using Ixtelin.Daltevia.Settings.Resources.Cultures;
using Ixtelin.Daltevia.Common;

namespace Ixtelin.Daltevia.Settings
{
	/// <summary>
	/// Interaction logic for ChangeUserPromptDialog.xaml
	/// </summary>
	public partial class ChangeUserPromptDialog: Window
	{
		/// <summary>
		/// Becomes true only when OK is clicked.
		/// </summary>
		public bool IsContinue = false;

		#region Constructor
		public ChangeUserPromptDialog()
		{
			Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
			InitializeComponent();
		}

		public ChangeUserPromptDialog(int Pid)
		{
			Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
			InitializeComponent();
			// Upper-cases the header text from XAML using the invariant culture.
			lblHeader.Content = lblHeader.Content.ToString().ToUpper(CultureInfo.InvariantCulture);

			//The main title 
			Title = Title + Settings.Resources.Cultures.Resources.LABEL_CHANGE_USER;
			if (Pid != 0)
			{
				ChangeTheme(Pid);
			}
		}
		#endregion

		#region ChangeTheme
		/// <summary>
		/// Only the four listed product IDs restyle the window; any other value keeps the XAML
		/// styles.
		/// </summary>
		private void ChangeTheme(int Pid)
		{
			switch (Pid)
			{
				case Pids.PID_SWTOR_MOUSE:
				case Pids.PID_SWTOR_KB:
				case Pids.PID_SWTOR_HS:
				case Pids.PID_SWTOR_WMOUSE:
					this.Style = (Style)FindResource("SwtorWindow");
					this.lblHeader.Style = (Style)FindResource("SwtorHeader");
					this.txtInfo.Style = (Style)FindResource("SwtorTextBlock");

					Style styleActionButton = (Style)FindResource("SwtorButton");
					this.btnCancel.Style = styleActionButton;
					this.btnOk.Style = styleActionButton;
					this.btnClose.Style = (Style)FindResource("SwtorButtonClose");

					break;
			}

		}
		#endregion ChangeTheme

		#region Events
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

			//Reset last login
			IxtelinLogins.ResetLastLogin();

			//put loading dialog
			Dialogs.ShowLoadingDialog(LoadingState.SYNC_SETTINGS);

			this.Close();
		}

		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}
		#endregion

		#region Status Enable & Disable
		/// <summary>
		/// Hides the normal layer and shows the waiting layer with the given status text.
		/// HideWaitState reverses the visibility but leaves that text in place.
		/// </summary>
		public void ShowWaitState(string label)
		{
			lblStatus.Content = label;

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
