using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Threading;

using Ixtelin.Daltevia.Common;
using Ixtelin.Daltevia.Settings.Resources.Cultures;

namespace Ixtelin.Daltevia.Settings
{
    /// <summary>
    /// Interaction logic for LoadingDialog.xaml
    /// </summary>
    public partial class LoadingDialog : System.Windows.Window
    {
        private const string LABEL_VERIFY_ACCOUNT = "LABEL_VERIFY_ACCOUNT";
        private const string LABEL_SYNC_SETTINGS = "LABEL_SYNC_SETTINGS";
        private const string LABEL_CHECKING_FOR_UPDATES = "LABEL_CHECKING_FOR_UPDATES";

        public delegate void closeDelegate();
        private closeDelegate closeDialogHandler;

        private IList<BitmapImage> loadingImages = new List<BitmapImage>();
        private int loadingImageIndex = 0;

        public LoadingDialog()
        {
            // Set before InitializeComponent so localized resources in the XAML resolve in the
            // configured culture.
            Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
            InitializeComponent();
            closeDialogHandler = CloseDialog;
        }

        /// <summary>
        /// A pid of 0 means no theme. Only CHECKING_FOR_UPDATES applies a theme; other states keep
        /// the label text from the XAML.
        /// </summary>
        public LoadingDialog(LoadingState state, uint pid = 0)
        {
            Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
            InitializeComponent();
            closeDialogHandler = CloseDialog;

            switch (state)
            {
                case LoadingState.VERIFY_ACCOUNT:
                    lblStatus.Content = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString(LABEL_VERIFY_ACCOUNT);
                    break;
                case LoadingState.SYNC_SETTINGS:
                    lblStatus.Content = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString(LABEL_SYNC_SETTINGS);
                    break;
                case LoadingState.CHECKING_FOR_UPDATES:
                    if (0 != pid) {
                        ChangeTheme(pid);
                    }
                    lblStatus.Content = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString(LABEL_CHECKING_FOR_UPDATES);
                    break;
            }
        }

        /// <summary>
        /// Pids not listed here leave the default window style in place.
        /// </summary>
        void ChangeTheme(uint Pid)
        {
            switch (Pid)
            {
                case Pids.PID_SWTOR_MOUSE:
                case Pids.PID_SWTOR_KB:
                case Pids.PID_SWTOR_HS:
                case Pids.PID_SWTOR_WMOUSE:
                    this.Style = (Style)FindResource("SwtorWindow");
                    break;
            }
        }

        private void CloseDialog()
        {
            this.Close();
        }

        public void CloseLoadingDialog()
        {
            // Callable from any thread, since Close must run on the window's dispatcher. It
            // returns without waiting for the close.
            this.Dispatcher.BeginInvoke(closeDialogHandler);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void myWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Ends the dispatcher of this window's thread, so any other window on that thread
            // stops processing as well.
            this.Dispatcher.InvokeShutdown();
        }

        private void loadingTimer_Tick(object sender, EventArgs e)
        {
            // Post-increment cycles through the frames: after Loaded the index is 1, so ticks show
            // 1, 2 … 7, 0, 1.
            loadingImage.Source = loadingImages[(loadingImageIndex++) % loadingImages.Count];
            // Reset before the increment would overflow to a negative value, which would give a
            // negative modulo and an invalid index.
            if (int.MaxValue == loadingImageIndex) loadingImageIndex = 0;
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once. The guard keeps frames from being added twice and a
            // second timer from starting.
            if (0 == loadingImages.Count)
            {
                for (int i = 1; i <= 8; i++)
                {
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    // i stays within 1..8, so "0" + i gives two-digit names load_01 … load_08.
                    bi.UriSource = new Uri("/Ixtelin.Daltevia.Settings;component/Resources/Ixtelin/load_0" + i.ToString() + ".png", UriKind.Relative);
                    bi.EndInit();
                    loadingImages.Add(bi);
                }
                // Frame 0 is shown at once and the index starts at 1, so the first tick continues
                // the sequence.
                loadingImage.Source = loadingImages[0];
                loadingImageIndex = 1;
                System.Windows.Threading.DispatcherTimer loadingTimer = new System.Windows.Threading.DispatcherTimer();
                loadingTimer.Tick += new EventHandler(loadingTimer_Tick);
                // 125 ms × 8 frames gives one full cycle per second.
                loadingTimer.Interval = new TimeSpan(0, 0, 0, 0, 125);
                loadingTimer.Start();
            }
        }
    }
}
