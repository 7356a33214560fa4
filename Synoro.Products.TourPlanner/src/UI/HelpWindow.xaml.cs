/*
 * Shows help text built from a resource string. The user can close the window or open the user
 * manual and web links in external programs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Synoro.Products.Common.UI;
using Synoro.Products.Common.Util;
using Synoro.Products.TourPlanner.Properties;

namespace Synoro.Products.TourPlanner.UI
{
    /// <summary>
    /// Interaction logic for HelpWindow.xaml.
    /// </summary>
    public partial class HelpWindow : synoroWindow
    {
        public HelpWindow()
        {
            this.InitializeComponent();
            // The converter turns the resource string into inline elements, and these are appended
            // to the text block.
            this.TBHelpContent.Inlines.Add(new StringToInlineConverter { Container = this }.Transform(Properties.Resources.HelpWindow_Help_Block));
        }

        private void BtClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Makes the help text start at its top when the viewer first loads.
        /// </summary>
        private void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            ((ScrollViewer)sender).ScrollToTop();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Looks for UserManual.pdf in a Documents folder under the application's base
            // directory.
            var pdfFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Documents", "UserManual.pdf");
            // Process.Start passes the path to the shell, which opens the PDF with whichever
            // program is associated with the file type.
            Process.Start(pdfFilePath);
            e.Handled = true;
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Hands the link's absolute URI to the shell instead of letting WPF navigate inside
            // the window. Setting Handled suppresses that default navigation.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

    }
}
