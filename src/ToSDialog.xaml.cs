/*
 * Shows a modal terms-of-service window and records the user's choice in the public Status field,
 * which the caller reads after the window closes. When the window loads, it fetches read tokens, a
 * consent token and a message for the scope passed to the constructor. If that fetch fails, the
 * window closes with ERROR. Accept closes the window with ACCEPT. Not-accept opens a second dialog
 * behind a dark overlay and closes with DECLINE only if that dialog returns DECLINE. The scroll
 * handler enables the accept button once the text is scrolled near its end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using Ixtelin.Daltevia.Common;

using foundation;

namespace Ixtelin.Daltevia.Settings
{
    // Interaction logic for ToSDialog.xaml
    public partial class ToSDialog : Window
    {
        #region Storage variables

        /// <summary>
        /// BACK is the default, so closing the window without any handler setting Status leaves it
        /// as BACK.
        /// </summary>
        public ToSStatus Status = ToSStatus.BACK;
        public string Message = String.Empty;
        private string ToSScope = String.Empty;

        public List<String> ReadTokens = new List<String>();
        public string ConsentToken = String.Empty;

        public HtmlPresentationModel model = null;

        #endregion Storage variables

        /// ctor
        ///
        public ToSDialog(string scope)
        {
            // The culture is set before InitializeComponent so the window is built under this UI
            // culture.
            Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
            InitializeComponent();

            ToSScope = scope;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!DalteviaSettings.DalteviaGetIxtelinTOS(ToSScope, ref ReadTokens, ref ConsentToken, ref Message))
            {
                Status = ToSStatus.ERROR;
                Close();
            }
        }

        /// <summary>
        /// Joins the text of every file in order and appends it to model.ParsedHTML only when all
        /// files were read. Any exception sets message, returns false and appends nothing. An empty
        /// list appends an empty string and returns true.
        /// </summary>
        private bool processConsentFiles_HTML(List<string> htmlFiles, ref string message)
        {
            bool ret = false;

            try
            {
                int numFilesRead = 0;
                string htmlText = String.Empty;

                foreach (string file in htmlFiles)
                {
                    htmlText += File.ReadAllText(file);

                    numFilesRead++;
                }

                if (numFilesRead == htmlFiles.Count)
                {
                    model.ParsedHTML += htmlText;
                    ret = true;
                }
            }
            catch
            {
                message = "Error in reading the html file/s.";
            }

            return ret;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnNotAccept_Click(object sender, RoutedEventArgs e)
        {
            imgDarkOverlay.Visibility = Visibility.Visible;
            ToSDeclineDialog dialog = new ToSDeclineDialog();
            dialog.ShowDialog();

            switch (dialog.Status)
            {
                case ToSStatus.DECLINE:
                    Status = ToSStatus.DECLINE;
                    Close();
                    break;

                // Any status other than DECLINE keeps the window open, hides the overlay and
                // clears focus from the not-accept button.
                case ToSStatus.BACK:
                default:
                    imgDarkOverlay.Visibility = Visibility.Hidden;
                    DependencyObject scope = FocusManager.GetFocusScope(btnNotAccept);
                    FocusManager.SetFocusedElement(scope, null);
                    Keyboard.ClearFocus();
                    break;
            }
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            Status = ToSStatus.ACCEPT;
            Close();
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)sender;

            // When the content fits without scrolling, this handler never enables the accept
            // button.
            if (scrollViewer.ScrollableHeight == 0)
                return;

            // A 10-unit tolerance counts as the bottom. For example, with a ScrollableHeight of
            // 500 and an offset of 492, the gap is 8, so the button is enabled. Nothing here
            // disables it again.
            if ((scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight) ||
                ((scrollViewer.ScrollableHeight - scrollViewer.VerticalOffset) <= 10.0))
                btnAccept.IsEnabled = true;
        }
    }
}
