/*
 * Shows a window holding a hyperlink that is built in code from resource strings, and tracks how
 * the window ended in Status. InitGotoLink runs once at construction and fills pnlGoto with a
 * single TextBlock wrapping that link. Clicking the link hands its address to Process.Start. The
 * cancel button records CANCELLED and closes the window, and pressing the left mouse button on the
 * window drags it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace Ixtelin.Daltevia.Settings
{
	/// <summary>
	/// Interaction logic for DalteviaCreateAccountLinkDialog.xaml
	/// </summary>
	public partial class DalteviaCreateAccountLinkDialog : Window
	{
        /// <summary>
        /// Only btnCancel_Click changes this here, so closing the window any other way leaves it at
        /// FAIL.
        /// </summary>
        public AccountCreationStatus Status = AccountCreationStatus.FAIL;

        public DalteviaCreateAccountLinkDialog()
        {
            InitializeComponent();
            InitGotoLink();
		}

        private void InitGotoLink()
        {
            // Clearing first keeps the panel holding just the generated link, whatever the XAML or
            // an earlier call put there.
            pnlGoto.Children.Clear();

            string linkLabel = Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("LABEL_GOTO_IXTELIN");
            Run link = new Run(linkLabel);
            Hyperlink hyperlink = new Hyperlink(link);

            // The Uri(string) constructor throws if the resource text is missing or is not an
            // absolute URI, which would abort the dialog's construction.
            hyperlink.NavigateUri = new Uri(Ixtelin.Daltevia.Settings.Resources.Cultures.Resources.ResourceManager.GetString("URL_CREATE_IXTELINID"));
            hyperlink.RequestNavigate += new RequestNavigateEventHandler(Hyperlink_RequestNavigate);

            TextBlock textblk = new TextBlock(hyperlink);
            pnlGoto.Children.Add(textblk);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
        }

        // Hyperlink link request
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Marking the event handled stops the Hyperlink from attempting its own navigation
            // after the process has been started.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Status = AccountCreationStatus.CANCELLED;
            this.Close();
        }
	}
}
