/*
 * Shows one geocoded stop on the GMap map as a WPF panel template, adds up the delivery and pickup
 * amounts of the shipments attached to it, and opens a details dialog on click. The parameterless
 * constructor only creates an empty marker, so Initialize must follow. Initialize stores the
 * MapCtrl that RouteMode, UpdateShape and the hover handlers read, subscribes to route-mode
 * changes and adds the marker to the map. The shape is rebuilt from a shared resource dictionary
 * whenever the route mode changes, and Reset detaches the marker from the control's event.
 */
using GMap.NET;
using GMap.NET.WindowsPresentation;
using Synoro.Products.TourPlanner.MapVisualization.Data;
using Synoro.Products.TourPlanner.MapVisualization.GIS;
using Synoro.Products.TourPlanner.MapVisualization.UI.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace Synoro.Products.TourPlanner.MapVisualization.UI.Markers
{
    public class LocationMarker : GMap.NET.WindowsPresentation.GMapMarker
    {

        // Members:
        public GISLocation Location { get; private set; }
        /// <summary>
        /// Read by RouteMode, UpdateShape, Reset and the mouse handlers, so all of them need
        /// Initialize to have run first.
        /// </summary>
        private MapCtrl mCtrl;
        /// <summary>
        /// True for position number 0, which selects the CenterPoint template and is passed on to
        /// the details dialog.
        /// </summary>
        bool mIsCenter;
        /// <summary>
        /// Loaded once for all instances by the static constructor; UpdateShape takes its panel
        /// templates from it.
        /// </summary>
        static ResourceDictionary sResourceDict;
        int mDeliveryAmount = 0;
        public int DeliveryAmount
        {
            get { return mDeliveryAmount; }
            set { mDeliveryAmount = value; OnPropertyChanged("DeliveryAmount"); }
        }
        /// <summary>
        /// Always reports the control's current mode; the setter only raises a change notification
        /// so that bindings read it again.
        /// </summary>
        public RouteMode RouteMode 
        { 
            get { return mCtrl.RouteMode; }
            set { OnPropertyChanged("RouteMode"); }
        }
        int mPickupAmount = 0;
        public int PickupAmount
        {
            get { return mPickupAmount; }
            set { mPickupAmount = value; OnPropertyChanged("PickupAmount"); }
        }
        string mLocationName;
        public string LocationName
        {
            get { return mLocationName; }
            set { mLocationName = value; OnPropertyChanged("LocationName"); }
        }
        int mPosNr;
        public int PosNr
        {
            get { return mPosNr; }
            set { mPosNr = value; OnPropertyChanged("PosNr"); }
        }
        public DateTime ReferenceDate { get; private set; }
        List<Shipment> mShipments = new List<Shipment>();
        List<ShipmentDetails> mShipmentDetails = new List<ShipmentDetails>();
        /// <summary>
        /// Sorted by Date again on every enumeration, because the LINQ query is evaluated lazily.
        /// </summary>
        public IEnumerable<ShipmentDetails> ShipmentDetails 
        { 
            get 
            {
                return from x in mShipmentDetails orderby x.Date select x;
            }
        }

        static LocationMarker()
        {
            sResourceDict = new ResourceDictionary();
            sResourceDict.Source = new Uri("/MapVisualization;component/Resources/MapCtrlResources.xaml", UriKind.RelativeOrAbsolute);
        }

        public LocationMarker()
            : base(new PointLatLng())
        {
        }

        /// <summary>
        /// posNr defaults to -1, which never counts as the centre; an empty or whitespace name
        /// falls back to the location's address.
        /// </summary>
        public void Initialize(MapCtrl ctrl, GISLocation location, string locationName, DateTime refDate, int posNr = -1)
        {
            // Position
            Position = location.GetPoint();
            ReferenceDate = refDate;

            // Numbers
            DeliveryAmount = 0;
            PickupAmount = 0;

            // Name
            LocationName = String.IsNullOrWhiteSpace(locationName) ? location.Address : locationName;

            // Set up collections
            mCtrl = ctrl;
            Location = location;
            mPosNr = posNr;
            // Written to the field directly, so no PosNr change notification is raised here.
            mIsCenter = mPosNr == 0;

            // Connect to route mode changes
            mCtrl.RouteModeChanged += OnMapRouteModeChanged;

            UpdateShape();
            // Placed above routes, which TourMarker keeps between 100 and 250.
            ZIndex = 300; // Let marker stand out
            
            // Add marker
            mCtrl.MainMap.Markers.Add(this);
        }

        public void Reset()
        {
            //  - Disconnect from MapCtrl
            Position = new PointLatLng();
            Location = null;
            // Unsubscribing needs mCtrl, so Reset only works after Initialize; Reset itself does
            // not take the marker out of the map's marker list.
            mCtrl.RouteModeChanged -= OnMapRouteModeChanged;

            mShipmentDetails = new List<ShipmentDetails>();
            mShipments.Clear();
        }

        private void OnMapRouteModeChanged(object sender, EventArgs e)
        {
            UpdateShape();
        }

        /// <summary>
        /// Picks CenterPoint for the centre, Point in multi-route mode and PointDetails otherwise,
        /// binds that panel to this marker and hooks the mouse handlers onto the new shape.
        /// </summary>
        private void UpdateShape()
        {
            Panel inner = null;

            if (mIsCenter)
            {
                inner = sResourceDict["CenterPoint"] as StackPanel;
            }
            else
            {
                if (mCtrl.RouteMode == RouteMode.Multi)
                    inner = sResourceDict["Point"] as StackPanel;
                else inner = sResourceDict["PointDetails"] as StackPanel;
            }
            inner.DataContext = this;
            inner.ToolTip = LocationName;
            inner.Loaded += OnShapeLoaded;
            Shape = inner;
            Shape.MouseDown += OnMouseDown;
            Shape.MouseEnter += OnMouseEnter;
            Shape.MouseLeave += OnMouseLeave;
        }

        private void OnShapeLoaded(object sender, RoutedEventArgs e)
        {
            var panel = sender as Panel;
            // Anchors the bottom centre of the panel on the coordinate: a 20 × 30 panel gets the
            // offset (-10, -30). The size is only known after layout, which is why this runs on
            // Loaded.
            Offset = new Point(-panel.ActualWidth / 2.0, -panel.ActualHeight);
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Hide effects
            Shape.Effect = null;

            // Return original cursor
            mCtrl.ChangeCursor(true);
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Show different cursor
            Mouse.OverrideCursor = Cursors.Hand;

            // Add drop shadow on hover
            Shape.Effect = new DropShadowEffect() {BlurRadius=5.0, ShadowDepth=0.0};
        }

        public void AddShipment(Tour t, Shipment s)
        {
            // add 
            mShipments.Add(s);

            ShipmentDetails sd = new ShipmentDetails(ReferenceDate, t, s);
            mShipmentDetails.Add(sd);

            // Any type other than Delivery counts as a pickup; the amount goes both to the marker
            // total and to this shipment's detail row.
            if (s.Type == ShipmentType.Delivery)
            {
                DeliveryAmount += s.Amount;
                sd.DeliveryAmount = s.Amount;
            }
            else
            {
                PickupAmount += s.Amount;
                sd.PickupAmount = s.Amount;
            }
        }

        void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            LocationDetailsDlg detailsDlg = new LocationDetailsDlg(mIsCenter);
            detailsDlg.Marker = this;
            detailsDlg.ShowDialog();

            // Marks the routed click as handled so that handlers further up, such as the map, do
            // not process it as well.
            e.Handled = true;
        }

        internal void AddTourHighlight(Tour t)
        {
            // Hides every tour collection except the given tour's, so only that tour's routes stay
            // visible.
            foreach (var kvp in mCtrl.TourCollections)
            {
                if (kvp.Key != t)
                    kvp.Value.Hide();
            }
        }

        internal void RemoveTourHighlight(Tour t)
        {
            foreach (var kvp in mCtrl.TourCollections)
            {
                // Makes every tour collection visible again, whatever tour is passed.
                kvp.Value.Show();
            }
        }
    }
}
