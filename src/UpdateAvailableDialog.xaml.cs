/*
 * A modal prompt that asks whether to install the available updates and shows the combined patch
 * notes. Only the Pid constructor sets the UI culture. Both constructors shrink the Update button
 * font for some cultures, and Swtor PIDs also restyle the window. Patch notes load on Loaded, and
 * focus goes to Cancel on each activation. The buttons end the dialog through DialogResult: true
 * for Update, false for Cancel or Close.
 */
using System;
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
    /// Interaction logic for UpdatesAvailableDialog.xaml
    /// </summary>
    public partial class UpdatesAvailableDialog : Window
    {
        /// <summary>
        /// Keeps whatever UI culture the thread already has. On the Update button, LCID 1036 gets a
        /// font size of 8 and LCID 1031 gets 10.
        /// </summary>
        public UpdatesAvailableDialog()
        {
            InitializeComponent();
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.LCID == 1036)
                btnUpdate.FontSize = 8;
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.LCID == 1031)
                btnUpdate.FontSize = 10;
        }

        public UpdatesAvailableDialog(int Pid)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = Common.CLocalization.getInstance().getCulture();

            InitializeComponent();

            // Both cultures get 8 here. A local FontSize outranks style setters, so it survives
            // ChangeTheme, which raises 1031 back to 10 for Swtor themes.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.LCID == 1036)
                btnUpdate.FontSize = 8;
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.LCID == 1031)
                btnUpdate.FontSize = 8;

            // Uppercases the header text with invariant rules so that the result does not depend
            // on the UI culture. Content must be non-null.
            lblHeader.Content = lblHeader.Content.ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture);

            Title += Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.LABEL_NOTIFICATION;

            if (Pid != 0)
            {
                ChangeTheme(Pid);
            }
        }

        /// <summary>
        /// Only Swtor PIDs change anything, and other PIDs keep the XAML styles. Each FontSize += 1
        /// comes after its Style assignment, so it adds to the size the new style gives.
        /// </summary>
        private void ChangeTheme(int Pid)
        {
            switch (Pid)
            {
                case Pids.PID_SWTOR_MOUSE:
                case Pids.PID_SWTOR_HS:
                case Pids.PID_SWTOR_KB:
                case Pids.PID_SWTOR_WMOUSE:
                    {
                        this.Style = (Style)FindResource("SwtorUpdatesAvailableWindow");
                        lblHeader.Style = (Style)FindResource("SwtorHeader");
                        lblPatchNotes.Style = (Style)FindResource("SwtorSubHeader");
                        lblPatchNotes.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                        lblPatchNotes.FontSize += 1;
                        txtInfo.Style = (Style)FindResource("SwtorTextBlock");
                        txtInfo.FontSize += 1;
                        btnCancel.Style = (Style)FindResource("SwtorButton2");
                        btnUpdate.Style = (Style)FindResource("SwtorButton2");
                        btnClose.Style = (Style)FindResource("SwtorButtonClose");
                        if (System.Threading.Thread.CurrentThread.CurrentUICulture.LCID == 1031)
                            btnUpdate.FontSize = 10;
                        break;
                    }
            }
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a dialog shown with ShowDialog and becomes its return
            // value.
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

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Focuses Cancel each time the window is activated.
            btnCancel.Focus();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Initialize()
        {
            // Joins all notes, each followed by a newline. When that yields only whitespace or
            // nothing, a fixed fallback text is shown instead.
            string tempPatchNotes = string.Empty;
            foreach (string info in DalteviaSettings.GetPatchNotes())
                tempPatchNotes += info + System.Environment.NewLine;
            if (string.IsNullOrEmpty(tempPatchNotes) || string.IsNullOrWhiteSpace(tempPatchNotes))
                tempPatchNotes = "Synapse 2.0 updates.";
            tbPatchNotes.Text = tempPatchNotes;
        }
    }
}
