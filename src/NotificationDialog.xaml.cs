using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;

using Ixtelin.Daltevia.Common;

namespace Ixtelin.Daltevia.Settings
{
    /// <summary>
    /// Interaction logic for NotificationDialog.xaml
    /// </summary>
    public partial class NotificationDialog : System.Windows.Window
    {
        private bool ShowUpdatedDevices {
            get { return m_bShowUpdatedDevices; }
            set {
                if (value != m_bShowUpdatedDevices) {
                    m_bShowUpdatedDevices = value;
                }
            }
        }
        /// <summary>
        /// Returns the live list that is showing, not a copy: only uninstalled packages unless the
        /// toggle is on.
        /// </summary>
        public List<PackageUpdates> ProductInfo {
            get {
                if (!ShowUpdatedDevices)
                    return m_ProductInfoNotInstalled;
                else
                    return m_ProductInfo;
            }
        }

        private bool m_bShowUpdatedDevices = false;
        private List<PackageUpdates> m_ProductInfo = new List<PackageUpdates>();
        private List<PackageUpdates> m_ProductInfoNotInstalled = new List<PackageUpdates>();
        private Style m_stChecked;
        private Style m_stUnChecked;

        public NotificationDialog()
        {
            Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
            InitializeComponent();
            // Default checkbox styles. ChangeTheme may replace them.
            m_stChecked = (Style)FindResource("RzSelectedCheckbox");
            m_stUnChecked = (Style)FindResource("RzUnselectedCheckbox");
            chkShowUpdatedDevices.Style = m_stUnChecked;
            this.Title += Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.LABEL_NOTIFICATION;
            InitListView();
        }

        /// <summary>
        /// A call with no arguments binds to the parameterless constructor, not this one, and that
        /// constructor leaves Update enabled.
        /// </summary>
        public NotificationDialog(int Pid=0)
        {
            Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
            InitializeComponent();
            m_stChecked = (Style)FindResource("RzSelectedCheckbox");
            m_stUnChecked = (Style)FindResource("RzUnselectedCheckbox");
            this.Title += Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.LABEL_NOTIFICATION;
            if (0 != Pid) ChangeTheme(Pid);
            // Must follow ChangeTheme, which replaces m_stUnChecked for themed pids.
            chkShowUpdatedDevices.Style = m_stUnChecked;
            InitListView();
            btnUpdate.IsEnabled = false;
        }

        private void ChangeTheme(int Pid)
        {
            switch (Pid)
            {
                case Pids.PID_SWTOR_MOUSE:
                case Pids.PID_SWTOR_KB:
                case Pids.PID_SWTOR_HS:
                case Pids.PID_SWTOR_WMOUSE:
                    lblHeader.Style = (Style)FindResource("SwtorHeader");
                    this.Style = (Style)FindResource("SwtorNotificationWindow");
                    m_stChecked = (Style)FindResource("SwtorSelectedCheckbox");
                    m_stUnChecked = (Style)FindResource("SwtorUnselectedCheckbox");
                    lblShowUpdated.Style = (Style)FindResource("SwtorLabelLink");
                    btnUpdate.Style = (Style)FindResource("SwtorButton");
                    btnClose.Style = (Style)FindResource("SwtorButtonClose");
                    break;
                default:
                    m_stChecked = (Style)FindResource("RzSelectedCheckbox");
                    m_stUnChecked = (Style)FindResource("RzUnselectedCheckbox");
                    break;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// The style only displays the state. ShowUpdatedDevices is what RefreshListView reads.
        /// </summary>
        private void chkShowUpdatedDevices_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!ShowUpdatedDevices)
            {
                chkShowUpdatedDevices.Style = m_stChecked;
                ShowUpdatedDevices = true;
            }
            else
            {
                chkShowUpdatedDevices.Style = m_stUnChecked;
                ShowUpdatedDevices = false;
            }

            RefreshListView();
        }

        private void lblShowUpdated_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            chkShowUpdatedDevices_MouseLeftButtonDown(sender, e);
        }

        private void RefreshListView()
        {
            dgProductInfo.ItemsSource = this.ProductInfo;
        }

        private void InitListView()
        {
            // Sorted by ascending Priority before splitting, so the uninstalled list keeps that
            // order. Both lists share the same objects, so DoUpdate changes appear in both.
            DalteviaSettings.GetUpdateInfo(ref m_ProductInfo);
            m_ProductInfo.Sort(ComparePriority);

            // find the info not installed, add it to another collection
            m_ProductInfo.ForEach(delegate(PackageUpdates info)
            {
                if (!info.Installed)
                {
                    m_ProductInfoNotInstalled.Add(info);
                }
            });

            RefreshListView();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
        }

        private void DataGridTextColumn_Opened(object sender, RoutedEventArgs e)
        {
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Takes from whichever list is showing, so with the toggle on, checked installed items
            // are included too.
            List<PackageUpdates> finalListToDownload = this.ProductInfo.FindAll(delegate(PackageUpdates info)
            {
                return info.DoUpdate == true;
            });

            if (null != finalListToDownload && finalListToDownload.Count > 0)
            {
                DalteviaSettings.UpdateWorklist(finalListToDownload);
                // True only when something was queued; otherwise the caller sees no positive
                // result.
                this.DialogResult = true;
            }
            this.Close();
        }

        private PackageUpdates GetCheckedItem(DependencyObject dep)
        {
            PackageUpdates retItem = null;
            // Walks up the visual tree from the clicked element to its row. The source must sit
            // inside a DataGridRow.
            while (dep != null && !(dep is DataGridRow))
                dep = VisualTreeHelper.GetParent(dep);

            DataGridRow dgr = dep as DataGridRow;
            if (dgr.Item != null)
                retItem = dgr.Item as PackageUpdates;

            return retItem;
        }

        private void HandleCheckedEvents(RoutedEventArgs e, bool isChecked)
        {
            List<PackageUpdates> tobeProcessed = new List<PackageUpdates>(m_ProductInfoNotInstalled); // handle not installed only
            PackageUpdates currItem = GetCheckedItem((DependencyObject)e.OriginalSource);

            if (null == currItem || currItem.ProductName.Equals(string.Empty)) return;

            // Installed items are not in this list, so they match nothing here and are ignored.
            if (0 == m_ProductInfoNotInstalled.Count(info => currItem.ProductName.Equals(info.ProductName))) return;

            // Keeps the selection a prefix by Priority. With priorities 1, 2, 3, checking 3 also
            // checks 1 and 2, and unchecking 1 also clears 2 and 3.
            if (isChecked)
            {
                var others = tobeProcessed
                    .Where(p => p.Priority < currItem.Priority && p.DoUpdate == false);
                foreach (var info in others)
                    info.DoUpdate = true;
            }
            else
            {
                var others = tobeProcessed
                    .Where(p => p.Priority > currItem.Priority && p.DoUpdate == true);
                foreach (var info in others)
                    info.DoUpdate = false;
            }
            // Update stays enabled only while at least one uninstalled package is selected.
            btnUpdate.IsEnabled = m_ProductInfoNotInstalled.Count(p => p.DoUpdate == true) > 0;
            e.Handled = true;
        }

        private void chkUpdate_Checked(object sender, RoutedEventArgs e)
        {
            HandleCheckedEvents(e, true);
        }

        private void chkUpdate_Unchecked(object sender, RoutedEventArgs e)
        {
            HandleCheckedEvents(e, false);
        }

        /// <summary>
        /// Ascending by Priority, so lower values come first.
        /// </summary>
        private int ComparePriority(PackageUpdates first, PackageUpdates second)
        {
            return first.Priority.CompareTo(second.Priority);
        }

        private void chkUpdate_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
            }
        }

        private void SelectAll(Boolean bChecked)
        {
            m_ProductInfo.ForEach(delegate(PackageUpdates info)
            {
                if (!info.Installed) info.DoUpdate = bChecked;
            });
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SelectAll(true);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            SelectAll(false);
        }
    }
}
