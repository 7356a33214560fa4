/*
 * Shows a point's position and geocode as text and lets the user copy either one to the clipboard.
 * The two properties can only be set, and they write straight into text blocks. The copy buttons
 * read those text blocks back. Moving the mouse onto a copy button swaps its icon for an inverted
 * one, and moving off restores it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

namespace Synoro.Products.TourPlanner.MapVisualization.UI
{
    public partial class PointDetailsDlg : Synoro.Products.Common.UI.synoroWindow
    {
        /// <summary>
        /// Write-only: the value is kept only in TBPosition, which the copy handler reads.
        /// </summary>
        public string Position
        {
            set { TBPosition.Text = value; }
        }

        public string Geocode
        {
            set { TBGeocode.Text = value; }
        }

        public PointDetailsDlg()
        {
            InitializeComponent();
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtCopyLtLng_Click(object sender, RoutedEventArgs e)
        {
            // Copies the text currently shown, so it still works if Position was never set.
            System.Windows.Clipboard.SetText(TBPosition.Text);
        }

        private void BtCopyGeo_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Clipboard.SetText(TBGeocode.Text);
        }

        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            // The button's Content must be an Image. The pack URI loads the icon from the
            // MapVisualization assembly's resources.
            String packUri = "pack://application:,,,/MapVisualization;component/Images/copy_invert.png"; 
            (((sender as System.Windows.Controls.Button).Content) as System.Windows.Controls.Image).Source = new ImageSourceConverter().ConvertFromString(packUri) as ImageSource;
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            // Puts back the normal icon replaced on mouse enter.
            String packUri = "pack://application:,,,/MapVisualization;component/Images/copy.png";
            (((sender as System.Windows.Controls.Button).Content) as System.Windows.Controls.Image).Source = new ImageSourceConverter().ConvertFromString(packUri) as ImageSource;
        }
    }
}
