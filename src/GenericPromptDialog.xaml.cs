using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Ixtelin.Daltevia.Settings
{
    /// <summary>
    /// Interaction logic for GenericPromptDialog.xaml
    /// </summary>
    public partial class GenericPromptDialog : System.Windows.Window
    {
        /// <summary>
        /// Comments the caller sees through ShowDialog: only the restart button yields true.
        /// </summary>
        public GenericPromptDialog()
        {
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Runs on every activation, so focus returns to Cancel each time the window regains
            // focus.
            btnCancel.Focus();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult also closes the window and throws unless it was opened with
            // ShowDialog.
            this.DialogResult = false;
        }

        private void btnRestart_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
