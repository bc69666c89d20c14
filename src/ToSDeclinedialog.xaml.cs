using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Threading;

using Ixtelin.Daltevia.Common;

namespace Ixtelin.Daltevia.Settings
{
    /// <summary>
    /// Interaction logic for ToSDeclineDialog.xaml
    /// </summary>
    public partial class ToSDeclineDialog : System.Windows.Window
    {
        /// <summary>
        /// Defaults to BACK, so closing the window any way other than Decline reads as BACK.
        /// </summary>
        public ToSStatus Status = ToSStatus.BACK;

        public ToSDeclineDialog()
        {
            // Set before InitializeComponent so the XAML resources load in the configured culture.
            Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            Status = ToSStatus.BACK;
            this.Close();
        }

        private void btnDecline_Click(object sender, RoutedEventArgs e)
        {
            Status = ToSStatus.DECLINE;
            this.Close();
        }
    }
}
