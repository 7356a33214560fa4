/*
 * Shows the shipments at one location marker, or only a centre text when built with isCenter set
 * to true. Setting Marker fills the shipment list from that marker. Moving the mouse onto a row
 * highlights the row's tour on the marker, and moving off removes the highlight.
 */
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using GMap.NET;
using Synoro.Products.TourPlanner.MapVisualization.Data;
using Synoro.Products.TourPlanner.MapVisualization.UI.Markers;

namespace Synoro.Products.TourPlanner.MapVisualization.UI
{
    public partial class LocationDetailsDlg : Synoro.Products.Common.UI.synoroWindow
    {
        private LocationMarker mMarker;

        /// <summary>
        /// Setting the marker lists its shipments.
        /// </summary>
        public LocationMarker Marker
        {
            get { return mMarker; }
            set
            {
                mMarker = value;
                // A null marker clears the list, so no shipments from an earlier marker stay on
                // screen.
                LVShipments.ItemsSource = mMarker == null ? null : mMarker.ShipmentDetails;
            }
        }

        private bool mIsCenter;

        public LocationDetailsDlg(bool isCenter)
        {
            InitializeComponent();
            DataContext = this;

            mIsCenter = isCenter;
            // Only one text shows: centre mode hides the list and its heading, and other modes
            // hide the centre text.
            if (mIsCenter)
            {
                LVShipments.Visibility = System.Windows.Visibility.Collapsed;
                TBShipmentsText.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                TBCenterText.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void LVShipmentsItem_MouseEnter(object sender, RoutedEventArgs e)
        {
            // Each row's Content is a ShipmentDetails item from Marker's list. Rows exist only
            // while a marker is set, so Marker is not null here.
            Tour t = (((sender as ListViewItem).Content) as ShipmentDetails).Tour;
            Marker.AddTourHighlight(t);
        }

        private void LVShipmentsItem_MouseLeave(object sender, RoutedEventArgs e)
        {
            Tour t = (((sender as ListViewItem).Content) as ShipmentDetails).Tour;
            // Removes the highlight that mouse enter added for the same tour.
            Marker.RemoveTourHighlight(t);
        }
    }
}
