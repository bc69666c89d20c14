/*
 * Shows a yes-or-no prompt: the Restart button makes the dialog return true, and the Cancel and
 * Close buttons return false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixtelin.Daltevia.Settings
{

	/// <summary>
	/// Interaction logic for GenericPromptDialog.xaml
	/// </summary>
	public partial class GenericPromptDialog : Window
	{
		#region Constructor
		public GenericPromptDialog()
		{
			InitializeComponent();
		}
		#endregion ctor

		#region Window Events
		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Focus returns to Cancel each time the window is activated, so keyboard activation lands
		/// on the button that returns false.
		/// </summary>
		private void Window_Activated(object sender, EventArgs e)
		{
			this.btnCancel.Focus();
		}
		#endregion

		#region Button Events
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private void btnRestart_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
		#endregion
	}
}
