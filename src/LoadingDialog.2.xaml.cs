/*
 * Shows a status window while longer work runs, with its label chosen from a LoadingState. Other
 * threads close it through CloseLoadingDialog, which queues CloseDialog on the window's own
 * dispatcher instead of touching the window directly. When the window closes, its dispatcher is
 * shut down, ending the message loop of the thread that owns it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using System.Threading;
using Ixtelin.Daltevia.Common;
using Ixtelin.Daltevia.Settings.Resources.Cultures;

namespace Ixtelin.Daltevia.Settings
{
    /// <summary>
    /// Interaction logic for LoadingDialog.xaml
    /// </summary>
    public partial class LoadingDialog : Window
    {
        /// <summary>
        /// The delegate type and instance used to marshal the close call; each constructor creates
        /// the instance once.
        /// </summary>
        public delegate void closeDelegate();
        private closeDelegate closeDialogHandler;

        #region Constructor
        public LoadingDialog()
        {
            Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
            InitializeComponent();
            this.closeDialogHandler = new closeDelegate(this.CloseDialog);
        }


        public LoadingDialog(LoadingState state)
        {
            Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
            InitializeComponent();
            this.closeDialogHandler = new closeDelegate(this.CloseDialog);

            // Only VERIFY_ACCOUNT and SYNC_SETTINGS set the label, using the resource keys defined
            // below; any other state keeps the XAML text.
            switch (state)
            {
                case LoadingState.VERIFY_ACCOUNT:
                    this.lblStatus.Content = Settings.Resources.Cultures.Resources.ResourceManager.GetString(LABEL_VERIFY_ACCOUNT); ;
                    break;
                case LoadingState.SYNC_SETTINGS:
                    this.lblStatus.Content = Settings.Resources.Cultures.Resources.ResourceManager.GetString(LABEL_SYNC_SETTINGS);
                    break;
            }

        }
        #endregion ctor

        private void CloseDialog()
        {
            this.Close();
            return;
        }

        public void CloseLoadingDialog()
        {
            // BeginInvoke returns at once, without waiting for the window to close.
            this.Dispatcher.BeginInvoke(this.closeDialogHandler, null);
        }

        #region Window Events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        #endregion

        #region Constant
        // VERIFY ACCOUNT
        private static readonly string LABEL_VERIFY_ACCOUNT = "LABEL_VERIFY_ACCOUNT";
        // SYNC_SETTINGS
        private static readonly string LABEL_SYNC_SETTINGS = "LABEL_SYNC_SETTINGS";
        #endregion

        private void myWindow_Closing(object sender, CancelEventArgs e)
        {
            this.Dispatcher.InvokeShutdown();
        }


    }
}
