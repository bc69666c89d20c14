/*
 * A bindable record for one update package: its name, versions, release log, install state,
 * selection and priority. Only ProductName, HasUpdates and DoUpdate raise PropertyChanged, and
 * only when the value actually changes. The other members are plain auto-properties or a field, so
 * changing them raises no notification.
 */
using System.ComponentModel;

namespace Ixtelin.Daltevia.Settings
{
    public class ProductUpdates : INotifyPropertyChanged
    {
        private string productName;
        private bool installed;
        private bool doUpdate;
        public int Dependencies;

        /// <summary>
        /// Starts at 1 instead of the int default of 0, and the constructor does not reset it.
        /// </summary>
        private int hasUpdates = 1;

        /// <summary>
        /// Gives every string property an empty value so that none of them starts as null.
        /// Assigning ProductName here raises PropertyChanged, but no handler can be attached yet.
        /// </summary>
        public ProductUpdates()
        {
            this.ProductName = "";
            this.CurrentVersion = "";
            this.LatestVersion = "";
            this.ReleaseLog = "";
            this.Installed = false;
            this.DoUpdate = false;
            this.Priority = 0;
            this.Dependencies = 0;
            this.PackageVersion = "";
        }

        public string ProductName
        {
            get
            {
                return this.productName;
            }
            set
            {
                if (value != this.productName)
                {
                    this.productName = value;
                    OnPropertyChanged("ProductName");
                }
            }
        }

        public string CurrentVersion
        {
            get;
            set;
        }

        public string LatestVersion
        {
            get;
            set;
        }

        public string ReleaseLog
        {
            get;
            set;
        }

        /// <summary>
        /// Setting Installed raises no PropertyChanged, unlike DoUpdate.
        /// </summary>
        public bool Installed
        {
            get
            {
                return this.installed;
            }
            set
            {
                this.installed = value;
            }
        }

        public int HasUpdates
        {
            get
            {
                return this.hasUpdates;
            }
            set
            {
                if (value != this.hasUpdates)
                {
                    this.hasUpdates = value;
                    OnPropertyChanged("HasUpdates");
                }
            }
        }

        public bool DoUpdate
        {
            get
            {
                return this.doUpdate;
            }
            set
            {
                if (value != this.doUpdate)
                {
                    this.doUpdate = value;
                    OnPropertyChanged("DoUpdate");
                }
            }
        }

        public ulong Priority
        {
            get;
            set;
        }

        public UpdateStatus Status
        {
            get;
            set;
        }

        public ulong Pid
        {
            get;
            set;
        }

        public string PackageVersion
        {
            get;
            set;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property. With no subscribers, nothing happens.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
