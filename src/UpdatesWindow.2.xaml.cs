/*
 * An update notification window with three layer grids: checking, updates available and no
 * updates. An automatic check opens on the updates layer and loads the patch notes when the window
 * loads. A manual check opens on the checking layer, and the caller must later call UpdatesFound
 * or NoUpdatesFound. Swtor PIDs replace the window's merged resource dictionaries with a themed
 * one. Update sets DialogResult to true, and Cancel and Close set it to false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using Ixtelin.Daltevia.Settings.Resources.Cultures;

namespace Ixtelin.Daltevia.Settings
{
    /// <summary>
    /// Interaction logic for UpdatesWindow.xaml
    /// </summary>
    public partial class UpdatesWindow : Window
    {
        #region Private members

        /// <summary>
        /// The element to focus on activation. It stays null while a manual check is running, so
        /// nothing is focused then.
        /// </summary>
        FrameworkElement _getsFocusElement;
        bool _isManualCheck;

        /// <summary>
        /// Member names must match the x:Name of the layer grids, because ShowLayer looks them up
        /// by layer.ToString().
        /// </summary>
        enum Layers
        {
            UpdatesAvailableLayerGrid,
            NoUpdatesAvailableLayerGrid,
            CheckingForUpdatesLayerGrid
        }

        #endregion

        #region Public methods

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.Windows.Documents.LocalizedSentenceExtensions.Add(System.Collections.Generic.IList`1<System.Windows.Documents.Inline>,System.String,System.Object[])", Justification = "Product name, cannot be localized")]
        public UpdatesWindow() : this(0, false)
        {
        }

        public UpdatesWindow(int pid) : this(pid, false)
        {
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.Windows.Documents.LocalizedSentenceExtensions.Add(System.Collections.Generic.IList`1<System.Windows.Documents.Inline>,System.String,System.Object[])", Justification = "Product name, cannot be localized")]
        public UpdatesWindow(int Pid, bool isManualCheck)
        {
            _isManualCheck = isManualCheck;

            System.Threading.Thread.CurrentThread.CurrentUICulture = Common.CLocalization.getInstance().getCulture();

            InitializeComponent();

            Title = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.PRODUCT_TITLE + " " + Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.LABEL_NOTIFICATION;

            if (Pid != 0)
            {
                ChangeTheme(Pid);
            }

            if (_isManualCheck)
            {
                ShowLayer(Layers.CheckingForUpdatesLayerGrid);
            }
            else
            {
                _getsFocusElement = UpdateButton;
                ShowLayer(Layers.UpdatesAvailableLayerGrid);
            }

            // Activated is not raised again for a window that is already active, so focus is
            // applied directly here.
            if (IsActive)
                Window_Activated(this, null);
        }

        /// <summary>
        /// Ends a manual check that found updates: sets the focus target, fills the patch notes and
        /// shows the updates layer. If the window is already active, it applies focus directly.
        /// </summary>
        public void UpdatesFound()
        {
            _getsFocusElement = UpdateButton;
            Initialize();
            ShowLayer(Layers.UpdatesAvailableLayerGrid);
            if (IsActive)
                Window_Activated(this, null);
        }

        public void NoUpdatesFound()
        {
            ShowLayer(Layers.NoUpdatesAvailableLayerGrid);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Hides every layer, then shows the one whose grid name equals the enum name;
        /// Layers.NoUpdatesAvailableLayerGrid finds "NoUpdatesAvailableLayerGrid". If the lookup
        /// finds nothing, all layers stay hidden.
        /// </summary>
        private void ShowLayer(Layers layer)
        {
            HideAll();

            FrameworkElement child = LayoutRoot.FindName(layer.ToString()) as FrameworkElement;
            if (child != null)
            {
                child.Visibility = Visibility.Visible;
            }
        }

        private void HideAll()
        {
            // Hidden keeps each grid's layout space, unlike Collapsed.
            CheckingForUpdatesLayerGrid.Visibility = Visibility.Hidden;
            UpdatesAvailableLayerGrid.Visibility = Visibility.Hidden;
            NoUpdatesAvailableLayerGrid.Visibility = Visibility.Hidden;
        }

        private void ChangeTheme(int Pid)
        {
            switch (Pid)
            {
                case Pids.PID_SWTOR_MOUSE:
                case Pids.PID_SWTOR_HS:
                case Pids.PID_SWTOR_KB:
                case Pids.PID_SWTOR_WMOUSE:
                    {
                        // Loads the Swtor dictionary and makes it the only merged dictionary,
                        // discarding the ones already merged.
                        System.Uri resourceLocater = new System.Uri("Dictionary/DalteviaSettingsDictionary_SWTOR-Dynamic.xaml", System.UriKind.RelativeOrAbsolute);
                        ResourceDictionary themedResources = Application.LoadComponent(resourceLocater) as ResourceDictionary;
                        this.Resources.MergedDictionaries.Clear();
                        this.Resources.MergedDictionaries.Add(themedResources);
                        break;
                    }
            }
        }

        private void Initialize()
        {
            // Cleared first so that a second call does not duplicate the notes.
            PatchNotesListBox.Items.Clear();

            foreach (string info in DalteviaSettings.GetPatchNotes())
                PatchNotesListBox.Items.Add(info);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Manual checks load patch notes in UpdatesFound instead.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isManualCheck)
            {
                Initialize();
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            if (_getsFocusElement != null)
            {
                _getsFocusElement.Focus();
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #endregion
    }
}
