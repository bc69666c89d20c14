/*
 * Shows update packages in a data grid so the user can pick which to install, then passes the
 * picks to DalteviaSettings.UpdateWorklist. InitListView fills one list sorted by priority and a
 * subset of the packages that are not installed, and both lists hold the same objects. The
 * ShowUpdatedDevices flag, toggled by the checkbox or its label, picks which list the grid binds
 * through ProductInfo. The row checkbox handlers keep dependent packages selected or cleared by
 * priority, and they enable the Update button only while some package that is not installed is
 * selected. Theme styles must be resolved before the checkbox style is applied, so ChangeTheme
 * runs ahead of that assignment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using Ixtelin.Daltevia.Settings.Resources.Cultures;

namespace Ixtelin.Daltevia.Settings
{
    /// <summary>
    /// Interaction logic for NotificationDialog.xaml
    /// </summary>
    public partial class NotificationDialog : Window
    {
        private bool m_bShowUpdatedDevices;
        private bool ShowUpdatedDevices { get { return m_bShowUpdatedDevices; } set { if (value != m_bShowUpdatedDevices) { m_bShowUpdatedDevices = value; } } }
        /// <summary>
        /// Full list from GetUpdateInfo, sorted ascending by Priority. m_ProductInfoNotInstalled
        /// holds the same object references for the entries whose Installed is false, so a DoUpdate
        /// change on one list shows through the other.
        /// </summary>
        private List<PackageUpdates> m_ProductInfo = new List<PackageUpdates>();
        private List<PackageUpdates> m_ProductInfoNotInstalled = new List<PackageUpdates>();
        /// <summary>
        /// The list the grid binds: the full list when ShowUpdatedDevices is true, otherwise only
        /// the packages that are not installed. btnUpdate_Click also reads its selections from
        /// whichever list this returns.
        /// </summary>
        public List<PackageUpdates> ProductInfo
        {
            get
            {
                if (ShowUpdatedDevices)
                {
                    return m_ProductInfo;
                }
                return m_ProductInfoNotInstalled;
            }
        }

        /// <summary>
        /// Checkbox styles for the selected and unselected look. ChangeTheme may replace them, and
        /// the toggle handler swaps between them.
        /// </summary>
        Style m_stChecked;
        Style m_stUnChecked;

        public NotificationDialog()
        {
            // Sets the UI culture before InitializeComponent so that localized resources load in
            // the configured culture.
            System.Threading.Thread.CurrentThread.CurrentUICulture = Common.CLocalization.getInstance().getCulture();

            InitializeComponent();

            m_stChecked = (Style)FindResource("RzSelectedCheckbox");
            m_stUnChecked = (Style)FindResource("RzUnselectedCheckbox");
            // The grid starts on the list of packages that are not installed, so the checkbox
            // starts unselected to match ShowUpdatedDevices being false.
            chkShowUpdatedDevices.Style = m_stUnChecked;
            Title += Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.LABEL_NOTIFICATION;

            InitListView();
        }

        public NotificationDialog(int Pid = 0)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = Common.CLocalization.getInstance().getCulture();

            InitializeComponent();

            m_stChecked = (Style)FindResource("RzSelectedCheckbox");
            m_stUnChecked = (Style)FindResource("RzUnselectedCheckbox");
            Title += Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.LABEL_NOTIFICATION;

            // A Pid of 0 keeps the default Rz styles.
            if (Pid != 0)
            {
                ChangeTheme(Pid);
            }

            // Applied after ChangeTheme so that a themed unchecked style is used instead of the
            // default one.
            chkShowUpdatedDevices.Style = m_stUnChecked;

            InitListView();

            // Nothing is selected yet. HandleCheckedEvents enables the button once a package that
            // is not installed gets DoUpdate.
            btnUpdate.IsEnabled = false;
        }

        /// <summary>
        /// Swtor PIDs restyle the header, the window, the link label and the buttons, and swap in
        /// the Swtor checkbox styles. Any other PID resets the checkbox styles to the Rz ones.
        /// </summary>
        private void ChangeTheme(int Pid)
        {
            switch (Pid)
            {
                case Pids.PID_SWTOR_MOUSE:
                case Pids.PID_SWTOR_HS:
                case Pids.PID_SWTOR_KB:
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
        /// Flips ShowUpdatedDevices and the checkbox style together, then rebinds the grid so that
        /// ProductInfo returns the other list.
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

        /// <summary>
        /// Lets a click on the label toggle the view just as a click on the checkbox does.
        /// </summary>
        private void lblShowUpdated_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            chkShowUpdatedDevices_MouseLeftButtonDown(sender, e);
        }

        private void RefreshListView()
        {
            // Reassigning ItemsSource is what switches the grid between the two lists. DoUpdate
            // values carry over because both lists share the same objects.
            dgProductInfo.ItemsSource = ProductInfo;
        }

        private void InitListView()
        {
            // GetUpdateInfo fills m_ProductInfo by ref. Sorting before the filter keeps the subset
            // in priority order as well: priorities 3, 1, 2 become 1, 2, 3 in both lists.
            DalteviaSettings.GetUpdateInfo(ref m_ProductInfo);
            m_ProductInfo.Sort(ComparePriority);
            m_ProductInfo.ForEach((info) =>
            {
                if (!info.Installed)
                    m_ProductInfoNotInstalled.Add(info);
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
            Close();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Collects the checked packages from the list on screen. With none selected, the
            // dialog closes without setting DialogResult, so only a non-empty worklist yields
            // true.
            List<PackageUpdates> updateList = ProductInfo.FindAll((info) => { return info.DoUpdate; });
            if (updateList != null && updateList.Count > 0)
            {
                DalteviaSettings.UpdateWorklist(updateList);
                DialogResult = true;
            }
            Close();
        }

        /// <summary>
        /// Climbs the visual tree from the event source to its DataGridRow and returns that row's
        /// item as a PackageUpdates. It returns null when the item is null or of another type. The
        /// source must lie inside a row.
        /// </summary>
        private PackageUpdates GetCheckedItem(DependencyObject dep)
        {
            PackageUpdates item = null;

            //find the parent  
            while ((dep != null) && !(dep is DataGridRow))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            var row = dep as DataGridRow;
            if (row.Item != null)
            {
                item = row.Item as PackageUpdates;
            }

            return item;
        }

        /// <summary>
        /// Handles a change to a row checkbox. It ignores rows with no product name and rows whose
        /// name is not in the list of packages that are not installed. Checking selects every such
        /// package with a lower Priority, and unchecking clears every one with a higher Priority.
        /// For example, with priorities 1, 2 and 3, checking 3 selects 1 and 2, and unchecking 1
        /// clears 2 and 3.
        /// </summary>
        private void HandleCheckedEvents(RoutedEventArgs e, bool isChecked)
        {
            // A snapshot that the dependency loops enumerate in place of the live list.
            List<PackageUpdates> prodInfoCopy = new List<PackageUpdates>(m_ProductInfoNotInstalled);

            /* Only check when item is not installed */ 
            PackageUpdates currItem = GetCheckedItem((DependencyObject)e.OriginalSource);
            if (currItem == null || currItem.ProductName.Equals(string.Empty))
                return;
            if (m_ProductInfoNotInstalled.Count(info => currItem.ProductName.Equals(info.ProductName)) == 0)
                return;

            /* To support dependencies, we need to check/uncheck items based on the checked item */
            if (isChecked)
            {
                var itemlist = prodInfoCopy.Where(p => (p.Priority < currItem.Priority) && (p.DoUpdate == false));
                foreach (var item in itemlist)
                {
                    item.DoUpdate = true;
                }
            }
            else
            {
                var itemlist = prodInfoCopy.Where(p => (p.Priority > currItem.Priority) && (p.DoUpdate == true));
                foreach (var item in itemlist)
                {
                    item.DoUpdate = false;
                }
            }

            /* Update button should only be enabled when we have Updateables */
            btnUpdate.IsEnabled = m_ProductInfoNotInstalled.Count(p => p.DoUpdate == true) > 0;

            // Marks the event handled so that it stops routing up from the checkbox.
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
        /// Sorts ascending by Priority, so lower values come first.
        /// </summary>
        private Int32 ComparePriority(PackageUpdates first, PackageUpdates second)
        {
            return (first.Priority.CompareTo(second.Priority));
        }

        /// <summary>
        /// Marks binding target updates as handled so that they stop routing.
        /// </summary>
        private void chkUpdate_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            if (!e.Handled)
                e.Handled = true;
        }

        /// <summary>
        /// Sets DoUpdate on every package in the full list that is not installed. It does not
        /// cascade by priority and does not change btnUpdate.IsEnabled.
        /// </summary>
        private void SelectAll(bool bChecked)
        {
            m_ProductInfo.ForEach((info) =>
            {
                if (!info.Installed)
                    info.DoUpdate = bChecked;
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
