/*
 * Describes one product's update for binding in a list: name, installed and latest version, id,
 * priority and release log. Only DoUpdate raises PropertyChanged, so a bound view picks up later
 * changes to that flag alone.
 */
using System.ComponentModel;

namespace Ixtelin.Daltevia.Settings
{
    public class PackageUpdates : INotifyPropertyChanged
    {
        private bool doUpdate = false;

        public string ProductName { get; set; }

        public string CurrentVersion { get; set; }

        public string LatestVersion { get; set; }

        public uint Pid { get; set; }

        public bool Installed { get; set; }

        public bool DoUpdate
        {
            get
            {
                
                return doUpdate;
            }

            set
            {
                // Raising the event only on a real change avoids redundant notifications when the
                // same value is set again.
                if(value != doUpdate)
                {
                    doUpdate = value;
                    OnPropertyChanged("DoUpdate");
                }
            }
        }

        public uint Priority { get; set; }

        public string ReleaseLog { get; set; }

        public bool HasReleaseLog
        {
            get
            {
                // False for both a null and an empty release log.
                return !string.IsNullOrEmpty(ReleaseLog);
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The local copy keeps the null check and the call on the same delegate.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }


    }
}
