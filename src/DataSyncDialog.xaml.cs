/*
 * Asks the user which copy of the data should win a sync and records the answer in SyncAction. The
 * constructor formats the syncer's last local and server times through the LABEL_SYNC_DATE
 * resource pattern. It assigns them through properties that raise PropertyChanged, so bound labels
 * show them. SyncAction starts as SyncFromServer. Each choice button sets its action and then sets
 * DialogResult to true, which closes a window opened with ShowDialog.
 */
using System.Windows;
using System.Windows.Input;
using Ixtelin.Daltevia.Settings.Resources.Cultures;
using Ixtelin.Storage;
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
        /// These fields are public, so writing them directly skips PropertyChanged and bound labels
        /// will not refresh; use the properties instead.
        /// </summary>
        public string lastLocalDate;
        public string lastServerDate;
        public string LastLocalDate
        {
            get { return lastLocalDate; }
            set
            {
                lastLocalDate = value; OnPropertyChanged("LastLocalDate");
            }
        }
        public string LastServerDate
        {
            get { return lastServerDate; }
            set
            {
                lastServerDate = value; OnPropertyChanged("LastServerDate");
            }
        }

        public DataSyncDialog(DataSyncer syncRequest)
        {
            InitializeComponent();

            SyncRequest = syncRequest;
            // Default until a button picks otherwise; closing without a choice leaves this value
            // in place.
            SyncAction = DataSyncAction.SyncFromServer;

            LastLocalDate = string.Format(Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.LABEL_SYNC_DATE, SyncRequest.LastLocalTime);
            LastServerDate = string.Format(Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.LABEL_SYNC_DATE, SyncRequest.LastServerTime);
        }

        private void btnLocal_Click(object sender, RoutedEventArgs e)
        {
            SyncAction = DataSyncAction.SyncFromLocal;
            // Setting DialogResult throws InvalidOperationException unless the window was opened
            // with ShowDialog.
            this.DialogResult = true;
        }

        private void btnCloud_Click(object sender, RoutedEventArgs e)
        {
            SyncAction = DataSyncAction.SyncFromServer;
            this.DialogResult = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // A false result makes ConfirmSync report Dismissed, not a sync.
            this.DialogResult = false;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying to a local first keeps a handler that unsubscribes between the null check
            // and the call from causing a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
