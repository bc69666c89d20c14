/*
 * Lets the user choose between uploading local data to the cloud and downloading the cloud copy,
 * showing the last local and server times from the DataSyncer passed in. Each choice button stores
 * a DataSyncAction in the public SyncAction field and sets DialogResult to true. The caller reads
 * SyncAction when the result is true. The two date properties raise PropertyChanged, so any
 * binding on them refreshes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ixtelin.Storage;
using Ixtelin.Daltevia.Settings.Resources.Cultures;
using System.ComponentModel;

namespace Ixtelin.Daltevia.Settings
{
    /// <summary>
    /// Interaction logic for DataSyncDialog.xaml
    /// </summary>
    public partial class DataSyncDialog : Window, INotifyPropertyChanged
    {
        public DataSyncer SyncRequest;
        public DataSyncAction SyncAction;
        /// <summary>
        /// These are the backing fields. Writing them directly skips the change notification that
        /// the properties raise.
        /// </summary>
        public string lastLocalDate;
        public string lastServerDate;

        public string LastLocalDate
        {
            get { return  this.lastLocalDate; }
            set
            {
                this.lastLocalDate = value;
                this.OnPropertyChanged("LastLocalDate");
            }
         }
        public string LastServerDate
        {
            get { return this.lastServerDate; }
            set
            {
                this.lastServerDate = value;
                this.OnPropertyChanged("LastServerDate");
            }
        }

        #region Constructor

        public DataSyncDialog(DataSyncer syncRequest)
        {
            InitializeComponent();
            this.SyncRequest = syncRequest;
            // Download is the default. The close button returns false, so it does not choose it.
            this.SyncAction = DataSyncAction.DownloadFromCloud;

            // Both times are inserted into the localized LABEL_SYNC_DATE format. They are assigned
            // through the properties after InitializeComponent, so the change event fires.
            this.LastLocalDate = String.Format(Settings.Resources.Cultures.Resources.LABEL_SYNC_DATE, this.SyncRequest.LastLocalTime);
            this.LastServerDate = String.Format(Settings.Resources.Cultures.Resources.LABEL_SYNC_DATE, this.SyncRequest.LastServerTime);
        }
        #endregion

        #region to Sync Button Events
        
        /// <summary>
        /// On a window shown with ShowDialog, setting DialogResult closes it, and ShowDialog
        /// returns that value.
        /// </summary>
        private void btnLocal_Click(object sender, RoutedEventArgs e)
        {
            this.SyncAction = DataSyncAction.UploadToCloud;
            DialogResult = true;
        }

        private void btnCloud_Click(object sender, RoutedEventArgs e)
        {
            this.SyncAction = DataSyncAction.DownloadFromCloud;
            DialogResult = true;
        }
        #endregion

        #region btnClose_Click
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        #endregion

        #region Property Changed

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local before the null check, so a subscriber removed in
        /// between cannot lead to a call on null.
        /// </summary>
        protected void OnPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

    }
}
