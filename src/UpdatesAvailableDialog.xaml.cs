/*
 * Runs a modal prompt that lists pending patch notes and reports through DialogResult whether the
 * user chose to update (true) or to cancel or close (false). The constructor that takes Pid sets
 * the thread's UI culture before InitializeComponent, adjusts the update button's font for two
 * culture LCIDs, and then may restyle the window through ChangeTheme. Patch notes are read from
 * DalteviaSettings on Loaded, not in the constructor.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixtelin.Daltevia.Common;
using System.Globalization;

namespace Ixtelin.Daltevia.Settings
{
    /// <summary>
    /// Interaction logic for UpdatesAvailableDialog.xaml
    /// </summary>
    public partial class UpdatesAvailableDialog : Window
    {
        public UpdatesAvailableDialog()
        {
            // Controls such as btnUpdate exist only after InitializeComponent, so the font checks
            // must come after it.
            InitializeComponent();

            if (Thread.CurrentThread.CurrentUICulture.LCID == 1036)
            {
                btnUpdate.FontSize = 8.0;
            }

            if (Thread.CurrentThread.CurrentUICulture.LCID == 1031)
            {
                btnUpdate.FontSize = 10.0;
            }
        }

        public UpdatesAvailableDialog(int Pid)
        {
            //58594 -- Bug fix Culture curruption
            Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();

            // The culture is set first so that localized resources used while the XAML loads
            // follow it.
            InitializeComponent();

            if (Thread.CurrentThread.CurrentUICulture.LCID == 1036)
            {
                btnUpdate.FontSize = 8.0;
            }

            if (Thread.CurrentThread.CurrentUICulture.LCID == 1031)
            {
                // Both LCIDs get 8.0 here; ChangeTheme, which runs later, can raise LCID 1031 to
                // 10.0.
                btnUpdate.FontSize = 8.0;
            }

            //61382 - Headers labels to be caps
            lblHeader.Content = lblHeader.Content.ToString().ToUpper(CultureInfo.InvariantCulture);
            this.Title += Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.LABEL_NOTIFICATION;
            // Pid 0 keeps the default look; other values are themed only if ChangeTheme matches
            // them.
            if (Pid != 0)
                ChangeTheme(Pid);
        }

        void ChangeTheme(int Pid)
        {
            // Each Division value listed below gets the same styles, and any other value is
            // ignored.
            switch (Pid)
            {
                //SWTOR
                case (int)Division.swtor:
                case (int)Division.swtor_te:
                case (int)Division.swtor_ptr:
                case (int)Division.swtor_sb:
                    {
                        this.Style = (Style)FindResource("SwtorUpdatesAvailableWindow");
                        this.lblHeader.Style = (Style)FindResource("SwtorHeader");
                        this.lblPatchNotes.Style = (Style)FindResource("SwtorSubHeader");
                        this.lblPatchNotes.HorizontalContentAlignment = HorizontalAlignment.Left;
                        // Reading FontSize after the style is applied makes the +1 relative to the
                        // style's size.
                        this.lblPatchNotes.FontSize = lblPatchNotes.FontSize + 1;

                        this.txtInfo.Style = (Style)FindResource("SwtorTextBlock");
                        this.txtInfo.FontSize = txtInfo.FontSize + 1;
                        this.btnCancel.Style = (Style)FindResource("SwtorButton2");
                        this.btnUpdate.Style = (Style)FindResource("SwtorButton2");
                        this.btnClose.Style = (Style)FindResource("SwtorButtonClose");

                        // This runs after the constructor's 8.0 setting, so on the themed path
                        // LCID 1031 ends at 10.0.
                        if (Thread.CurrentThread.CurrentUICulture.LCID == 1031)
                        {
                            btnUpdate.FontSize = 10.0;
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog, and that call returns
            // this value.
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

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Each activation puts focus back on Cancel, so pressing Enter without moving focus
            // does not start an update.
            btnCancel.Focus();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, which this event guarantees.
            this.DragMove();
        }

        private void Initialize()
        {
            string patchNotesStr = string.Empty;
            foreach (string patchNote in DalteviaSettings.GetPatchNotes())
            {
                // Each note is followed by a newline, so notes "A" and "B" give "A", newline, "B",
                // newline.
                patchNotesStr = string.Format("{0}{1}{2}", patchNotesStr, patchNote, Environment.NewLine);
            }

            // IsNullOrWhiteSpace also covers the empty case, so no notes, or notes made only of
            // blank text, fall back to the fixed text.
            if (string.IsNullOrEmpty(patchNotesStr) || string.IsNullOrWhiteSpace(patchNotesStr))
                patchNotesStr = "Synapse updates.";

            tbPatchNotes.Text = patchNotesStr;
        }
    }
}
