/*
 * Shows one of three panels in a single update window: checking, updates available, or no updates.
 * An automatic check opens directly on the updates-available panel and fills the patch notes when
 * the window loads. A manual check opens on the checking panel, and the caller must then call
 * UpdatesFound or NoUpdatesFound when the result is known. _getsFocusElement records which control
 * takes focus when the window is activated. DialogResult reports the user's choice.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixtelin.Daltevia.Common;

namespace Ixtelin.Daltevia.Settings
{
    /// <summary>
    /// Interaction logic for UpdatesWindow.xaml
    /// </summary>
    public partial class UpdatesWindow : Window
    {
        /// <summary>
        /// Member names must match the x:Name of the grids, because ShowLayer looks them up by the
        /// enum's text; a mismatch leaves every panel hidden.
        /// </summary>
        enum Layers
        {
            UpdatesAvailableLayerGrid,
            NoUpdatesAvailableLayerGrid,
            CheckingForUpdatesLayerGrid
        };

        FrameworkElement _getsFocusElement;
        bool _isManualCheck;

        /// <summary>
        /// Pid 0 means no theme, and false means an automatic check.
        /// </summary>
        public UpdatesWindow()
            :this(0,false)
        { }

        public UpdatesWindow(int pid)
            : this(pid, false)
        { }

        public UpdatesWindow(int Pid, bool isManualCheck)
        {
            _isManualCheck = isManualCheck;

            //58594 -- Bug fix Culture curruption
            Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
            
            InitializeComponent();
            this.Title = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.PRODUCT_TITLE + " " + Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.LABEL_NOTIFICATION;
            if (Pid != 0)
                ChangeTheme(Pid);

            if (_isManualCheck)
            {
                // _getsFocusElement stays null here, so activation moves focus nowhere until
                // UpdatesFound sets it.
                ShowLayer(Layers.CheckingForUpdatesLayerGrid);
            }
            else
            {
                _getsFocusElement = UpdateButton;
                ShowLayer(Layers.UpdatesAvailableLayerGrid);
            }

            if (this.IsActive)
                Window_Activated(this, null);
        }

        public void UpdatesFound()
        {
            _getsFocusElement = UpdateButton;
            // The patch notes are loaded here because Window_Loaded skips them for a manual check.
            Initialize();
            ShowLayer(Layers.UpdatesAvailableLayerGrid);
            // If the window is already active, no new Activated event comes, so focus is applied
            // directly.
            if (this.IsActive)
                Window_Activated(this, null);
        }

        public void NoUpdatesFound()
        {
            // _getsFocusElement is left unchanged, so it stays null after a manual check.
            ShowLayer(Layers.NoUpdatesAvailableLayerGrid);
        }

        private void ShowLayer(Layers layer)
        {
            // Collapsing all panels first leaves at most one visible.
            HideAll();
            // If no element has this name, or it is not a FrameworkElement, elem is null and
            // nothing is shown.
            FrameworkElement elem = LayoutRoot.FindName(layer.ToString()) as FrameworkElement;
            if (null != elem)
                elem.Visibility = Visibility.Visible;
        }

        private void HideAll()
        {
            CheckingForUpdatesLayerGrid.Visibility = Visibility.Collapsed;
            UpdatesAvailableLayerGrid.Visibility = Visibility.Collapsed;
            NoUpdatesAvailableLayerGrid.Visibility = Visibility.Collapsed;
        }

        void ChangeTheme(int Pid)
        {
            switch (Pid)
            {
                //SWTOR
                case (int)Division.swtor:
                case (int)Division.swtor_te:
                case (int)Division.swtor_ptr:
                case (int)Division.swtor_sb:
                    {
                        Uri resourceLocater = new Uri("/Ixtelin.Daltevia.Settings;component/Dictionary/DalteviaSettingsDictionary_SWTOR-Dynamic.xaml", System.UriKind.RelativeOrAbsolute);
						ResourceDictionary resourceDictionary = Application.LoadComponent(resourceLocater) as ResourceDictionary;
                        // Clearing first replaces any merged dictionaries, including those the
                        // XAML added, so their resources are no longer found.
                        this.Resources.MergedDictionaries.Clear();
                        this.Resources.MergedDictionaries.Add(resourceDictionary);
                    }
                    break;

                default:
                    break;
            }
        }


        private void Initialize()
        {
            // Clearing first keeps a second call from listing the notes twice.
            PatchNotesListBox.Items.Clear();
            foreach (String patchNote in DalteviaSettings.GetPatchNotes())
                PatchNotesListBox.Items.Add(patchNote);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A manual check loads patch notes in UpdatesFound instead.
            if (!_isManualCheck)
                Initialize();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // The null check covers a manual check that has not yet called UpdatesFound.
            if (null != _getsFocusElement)
                _getsFocusElement.Focus();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // True tells the ShowDialog caller to update; Cancel and Close both give false.
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

    }
}
