/*
 * Shows tour plans either as a GMap.NET map of stops and route legs or as a schedule chart,
 * switched by the CBMap toggle. Assigning Data colors the tours per transporter, rebuilds the
 * filter tree, loads the schedule and redraws the map. Filter checkboxes, filter buttons and
 * schedule clicks all end in CheckAndUpdateMap, which sets RouteMode and calls UpdateMap.
 * UpdateMap clears the map, then AddTour resolves locations and routes through dictionaries backed
 * by GISCore and draws markers reused from two caches. Mouse handlers add rubber-band zooming,
 * coordinate picking with reverse geocoding and a custom cursor.
 */
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;
using Gma.System.MouseKeyHook;
using Synoro.Products.TourPlanner.MapVisualization.Data;
using Synoro.Products.TourPlanner.MapVisualization.GIS;
using Synoro.Products.TourPlanner.MapVisualization.UI.Data;
using Synoro.Products.TourPlanner.MapVisualization.UI.Markers;
using Synoro.Products.TourPlanner.MapVisualization.Properties;
using Synoro.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using o = Synoro.OptimizationSuite.Visualization.Data;

namespace Synoro.Products.TourPlanner.MapVisualization.UI
{
    /// <summary>
	/// Interaction logic for MapCtrl.xaml
	/// </summary>
	public partial class MapCtrl : UserControl
    {
        #region Fields
        /// <summary>
        /// Backing field for RouteMode; it is written only through the property setter, so
        /// RouteModeChanged fires on each change.
        /// </summary>
        RouteMode mRouteMode;
        /// <summary>
        /// The current plan; assigning it through Data rebuilds the colors, filter tree, schedule
        /// and map in one pass.
        /// </summary>
        ResultData mData;
        /// <summary>
        /// Geocoding and routing service created in the constructor with the application name.
        /// GetLocation and GetRoute below call it only on a dictionary miss, while TempFill and
        /// coordinate picking call it directly.
        /// </summary>
        GISCore mCore;
        /// <summary>
        /// Palette indexed by transporter position modulo its 27 entries in PrepareColors, so the
        /// 28th transporter (index 27) reuses Aqua.
        /// </summary>
        private List<SolidColorBrush> mAvailableColors = new List<SolidColorBrush> { Brushes.Aqua, Brushes.Orange, Brushes.Blue, Brushes.BlueViolet, Brushes.Brown, Brushes.Chartreuse, Brushes.Crimson, Brushes.DarkCyan, Brushes.DarkBlue, Brushes.DarkMagenta, Brushes.DarkGreen, Brushes.DarkOrange, Brushes.SlateBlue, Brushes.DarkOrchid, Brushes.DarkRed, Brushes.OrangeRed, Brushes.DarkViolet, Brushes.DeepPink, Brushes.DodgerBlue, Brushes.Fuchsia, Brushes.Green, Brushes.Indigo, Brushes.Maroon, Brushes.Magenta, Brushes.SeaGreen, Brushes.MidnightBlue, Brushes.SpringGreen };
        /// <summary>
        /// Location markers placed during the current UpdateMap, one per location id; ClearMap
        /// replaces it with an empty list, so it is null until the first redraw.
        /// </summary>
        List<UI.Markers.LocationMarker> mAvailableLocations;
        /// <summary>
        /// Route-leg markers of the current redraw, one per ordered pair of start and end ids;
        /// ClearMap also replaces this list.
        /// </summary>
        List<TourMarker> mAvailableTours;
        /// <summary>Maps location-ids to LocationPoints.</summary>
        private Dictionary<int, GISLocation> mLoadedLocations = new Dictionary<int, GISLocation>();
        /// <summary>Maps tuples of location-ids to RouteResults.</summary>
        private Dictionary<Tuple<int, int>, GISRoute> mLoadedRoutes = new Dictionary<Tuple<int, int>, GISRoute>();
        /// <summary>
        /// Global mouse hook, created only when the control is built with loadedFromExcel set;
        /// otherwise it stays null.
        /// </summary>
        private IKeyboardMouseEvents m_GlobalHook;
        /// <summary>
        /// Every location marker ever created. mLocationMarkerCnt marks how many are in use in the
        /// current redraw, and entries past it are reused before any new marker is created.
        /// </summary>
        List<UI.Markers.LocationMarker> mLocationMarkerCache = new List<UI.Markers.LocationMarker>();
        List<TourMarker> mTourMarkerCache = new List<TourMarker>();
        /// <summary>
        /// Both cursors are read lazily from TextBlock resources the first time they are needed and
        /// then kept.
        /// </summary>
        Cursor mPinCursor;
        Cursor mPinnedCursor;
        /// <summary>
        /// Counts of cache entries handed out since the last ClearMap, which sets both back to 0.
        /// </summary>
        int mLocationMarkerCnt, mTourMarkerCnt;
        /// <summary>
        /// Lat/lng where a left-button zoom drag began; PointLatLng.Empty means no drag is in
        /// progress.
        /// </summary>
        GMap.NET.PointLatLng mZoomStart=GMap.NET.PointLatLng.Empty;
        /// <summary>
        /// Filter tree shown in FilterItems: one root "all" whose children are transporters and
        /// whose grandchildren are their tours; empty until Data is assigned.
        /// </summary>
        List<FilterItem> mMapFilterRoutes = new List<FilterItem>();

        #endregion

        #region Propteries
        public event EventHandler RouteModeChanged;
        /// <summary>
        /// CheckAndUpdateMap sets this to Single when at most one tour is enabled and to Multi
        /// otherwise. The setter raises RouteModeChanged on every assignment, even when the value
        /// is unchanged.
        /// </summary>
        public RouteMode RouteMode
        {
            get { return mRouteMode; }
            private set
            {
                mRouteMode = value;
                if (RouteModeChanged != null)
                {
                    RouteModeChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Tile access mode of the map manager, which the constructor sets to CacheOnly when the
        /// network ping fails.
        /// </summary>
        public GMap.NET.AccessMode MapCacheMode
        {
            get
            {
                return MainMap.Manager.Mode;
            }
        }

        /// <summary>
        /// Maps each tour drawn by the current UpdateMap to the element collection its route
        /// markers share. ClearMap replaces it, AddTour fills it, and the highlight methods walk
        /// it.
        /// </summary>
        public Dictionary<Tour, TourElementCollection> TourCollections
        {
            get;
            private set;
        }
        #endregion

        #region Methods
        public ResultData Data
        {
            get
            {
                return mData;
            }
            // The order matters: PrepareColors sets the tour colors that RefreshData casts to
            // SolidColorBrush for the schedule jobs, and CheckAndUpdateMap reads the tours'
            // IsEnabled flags to choose RouteMode before redrawing.
            set
            {
                mData = value;
                PrepareColors();
                UpdateFilterItems();
                RefreshData();
                CheckAndUpdateMap();
            }
        }
        #endregion

        #region Construction
        public MapCtrl()
            : this(false, "")
        {
        }

        /// <summary>
        /// Creates a new instance of MapCtrl.
        /// </summary>
        /// <param name="loadedFromExcel">
        /// If the MapCtrl is used in TourPlanner, it should not use the mouse hook, which looks for mouse movement all over the screen.
        /// The hook is only used to forward mouse wheel events to the map.
        /// </param>
        public MapCtrl(bool loadedFromExcel, string applicationName)
        {           
            // InitializeComponent must come first because every MainMap, SlZoom and ZoomPanel
            // access below uses the elements it creates.
            InitializeComponent();
            mCore = new GISCore(applicationName);
            MapGlobals.Instance.InitializeGmapNET();
            // When the ping fails, the map switches to CacheOnly so tiles come from the local
            // cache instead of the network.
            if (!WebHelper.PingNetwork("pingtest.com"))
                MainMap.Manager.Mode = GMap.NET.AccessMode.CacheOnly;
            // This is set before any handler can subscribe, so this RouteModeChanged call reaches
            // no listener.
            RouteMode = RouteMode.Multi;
            if (loadedFromExcel)
            {
                // The hook reports wheel events from anywhere on screen; mMouseListener_MouseWheel
                // forwards only those that happen over MainMap.
                m_GlobalHook = Hook.GlobalEvents();
                m_GlobalHook.MouseWheel += mMouseListener_MouseWheel;
            }
            this.MouseEnter += MapCtrl_MouseEnter;
            this.MouseLeave += MapCtrl_MouseLeave;
            MainMap.OnMapTypeChanged += OnMapTypeChanged;
            MainMap.OnMapZoomChanged += MainMap_OnMapZoomChanged;
            MainMap.ShowCenter = false;
            MainMap.CacheLocation = MapGlobals.Instance.GetGMapNETPath();
            MainMap.MapProvider = GMap.NET.MapProviders.CustomOSMMapProvider.Instance;
            MainMap.Position = new PointLatLng(48.156604, 14.024487);
            MainMap.MouseDown += OnMainMapMouseDown;
            MainMap.MouseUp += OnMainMapMouseUp;
            MainMap.MouseMove += MainMap_MouseMove;
            MainMap.ScaleMode = ScaleModes.Dynamic;

            // The slider's upper bound of 19 matches the clamp in MainMap_OnMapZoomChanged and is
            // set again in OnMapTypeChanged, while the lower bound follows the provider's MinZoom.
            SlZoom.Maximum = 19;
            SlZoom.Minimum = MainMap.MinZoom;

            // Applies the CBMap state now, because CBMap_Checked skips the update while ZoomPanel
            // is still null during InitializeComponent.
            UpdateViewStatus();

            ScheduleCtrl.AssignmentClicked += ScheduleCtrl_AssignmentClicked;

            MainMap.ZoomAndCenterMarkers(null);            
        }
        #endregion

        #region Exposed Methods
        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application, so every path sets it explicitly:
        /// the pin cursor only when enablePinCursor is true and BtSelectCoords is checked,
        /// otherwise null to restore normal cursors.
        /// </summary>
        public void ChangeCursor(bool enablePinCursor)
        {
            if (enablePinCursor)
            {
                if (BtSelectCoords.IsChecked.Value)
                {
                    if (mPinCursor == null)
                    {
                        mPinCursor = ((TextBlock)this.FindResource("CursorPin")).Cursor;
                    }
                    Mouse.OverrideCursor = mPinCursor;
                }
                else
                {
                    Mouse.OverrideCursor = null;
                }
            }
            else
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Leaving the control always drops the override, so the pin cursor never shows outside the
        /// map.
        /// </summary>
        void MapCtrl_MouseLeave(object sender, MouseEventArgs e)
        {
            ChangeCursor(false);
        }

        /// <summary>
        /// Entering restores the pin cursor only while the map view, not the schedule, is shown.
        /// </summary>
        void MapCtrl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (CBMap.IsChecked.Value) ChangeCursor(true);
        }

        /// <summary>
        /// If the MouseWheelEvent occurs while hovering over the map,
        /// emulate a MouseWheel Event for the underlying MainMap (the GMapControl).
        /// </summary>
        void mMouseListener_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The hook delivers Windows Forms event args from outside WPF. A WPF
            // MouseWheelEventArgs with the same delta and a timestamp of 0 is built and raised
            // directly on MainMap so it zooms as if it had received the wheel, and the hook event
            // is then marked handled.
            if (this.MainMap.IsMouseOver)
            {
                RoutedEvent routedEvent = Mouse.MouseWheelEvent;
                MouseWheelEventArgs args = new MouseWheelEventArgs(Mouse.PrimaryDevice, 0, e.Delta);
                args.RoutedEvent = routedEvent;
                args.Source = this;
                this.MainMap.RaiseEvent(args);
                (e as Gma.System.MouseKeyHook.MouseEventExtArgs).Handled = true;
            }
        }
        #endregion

        /// <summary>
        /// sender carries the clicked Tour. When the details dialog returns true, the map is
        /// filtered down to that tour and CBMap is checked, the toggle UpdateViewStatus reads to
        /// show the map.
        /// </summary>
        void ScheduleCtrl_AssignmentClicked(object sender, EventArgs e)
        {
            var tour = sender as Tour;
            var dlg = new TourDetailsDlg() { Tour = tour };
            bool show = dlg.ShowDialog().Value;
            if (show)
            {
                ShowSingleTour(tour);
                CBMap.IsChecked = true;
            }
        }

        #region Private Methods
        #region Testing
        /// <summary>
        /// Builds a fixed sample ResultData and assigns it to Data: a Linz start and 25 further
        /// places geocoded by name, 20 transporters with 1 to 3 round tours each, and 1 or 2
        /// shipments per tour. Random instances seeded with 0 and 1 make every run produce the same
        /// plan. The GetRoute calls here go straight to GISCore and bypass the route dictionary.
        /// </summary>
        private void TempFill()
        {
            var start = mCore.GetLocation("Linz").Result;
            List<GISLocation> locations = new List<GISLocation>();
            locations.Add(mCore.GetLocation("Wels").Result);
            locations.Add(mCore.GetLocation("Salzburg").Result);
            locations.Add(mCore.GetLocation("Steyr").Result);
            locations.Add(mCore.GetLocation("Freistadt").Result);
            locations.Add(mCore.GetLocation("Eferding").Result);
            locations.Add(mCore.GetLocation("Ried im Innkreis").Result);
            locations.Add(mCore.GetLocation("Kirchdorf an der Krems").Result);
            locations.Add(mCore.GetLocation("Gmunden").Result);
            locations.Add(mCore.GetLocation("Vöcklabruck").Result);
            locations.Add(mCore.GetLocation("Schärding").Result);
            locations.Add(mCore.GetLocation("Rohrbach, Oberösterreich").Result);
            locations.Add(mCore.GetLocation("Braunau, Oberösterreich").Result);
            locations.Add(mCore.GetLocation("Passau").Result);
            locations.Add(mCore.GetLocation("Grein").Result);
            locations.Add(mCore.GetLocation("Perg").Result);
            locations.Add(mCore.GetLocation("Waldhausen, Oberösterreich").Result);
            locations.Add(mCore.GetLocation("Wien").Result);
            locations.Add(mCore.GetLocation("Waidhofen an der Ybbs").Result);
            locations.Add(mCore.GetLocation("Wörgl").Result);
            locations.Add(mCore.GetLocation("Zwettl").Result);
            locations.Add(mCore.GetLocation("Znaim").Result);
            locations.Add(mCore.GetLocation("Bad Ischl").Result);
            locations.Add(mCore.GetLocation("Mattighofen").Result);
            locations.Add(mCore.GetLocation("Pregarten").Result);
            locations.Add(mCore.GetLocation("Bad Leonfelden").Result);

            var input = new ResultData();
            input.ReferenceDate = new DateTime(2015, 5, 15);
            // fill the output data
            Random rand = new Random(0);
            Random rand1 = new Random(1);
            int tourNr = 1;
            for (int i = 0; i < 20; i++)
            {
                // rand1.Next(2, 5) yields 2, 3 or 4, so Weight is 20, 30 or 40.
                var lkw = new Transporter() { Id = "LKW " + (i + 1), Weight = rand1.Next(2, 5) * 10 };
                var tourCnt = rand.Next(1, 4);
                var max = 0;
                for (int j = 0; j < tourCnt; j++)
                {
                    var tour = new Tour(input.ReferenceDate) { Id = "Tour " + tourNr++, StartLocationId = start.Id, StartLocation = start.Address, EndLocationId = start.Id, EndLocation = start.Address, Transporter = lkw };
                    tour.HandlingTimeInSec = 0;
                    tour.OvernightAllowed = false;
                    // A tour starts 0 to 4 whole hours after the completion hour of the
                    // transporter's previous tour, which max holds, so one transporter's tours
                    // follow each other; for the first tour max is 0.
                    var startTime = max + rand.Next(0, 5);
                    tour.RelativeStartingDate = startTime * 3600;
                    var durationOfHandling = rand.Next(1, 4);
                    var shipmentCnt = rand.Next(1, 3);
                    GISLocation lastLocation = start;
                    var start1 = tour.RelativeStartingDate;
                    for (int k = 0; k < shipmentCnt; k++)
                    {
                        // Each shipment lasts 1 to 3 hours and starts where the previous one
                        // ended; for example, a tour starting at 7200 s with 2 hours of handling
                        // gives a first shipment from 7200 to 14400.
                        var end = start1 + durationOfHandling * 3600;
                        var shipment = new Shipment() { Id = "Id", RelativeStartingDate = start1, RelativeCompletionDate = end, Type = rand1.Next(0, 2) == 1 ? ShipmentType.Delivery : ShipmentType.Pickup };
                        shipment.Amount = rand1.Next(1, 5);
                        var loc1 = locations[rand.Next(0, locations.Count)];
                        // The route distance is divided by 1000 to get kilometres, so 12500
                        // becomes 12.5. It is measured from the previous stop, which is the start
                        // for the first shipment.
                        var distance = mCore.GetRoute(lastLocation, loc1).Result.Distance;
                        shipment.DistanceKM = (decimal)distance / 1000;
                        shipment.LocationId = loc1.Id;
                        shipment.Location = loc1.Address;
                        tour.Shipments.Add(shipment);
                        lastLocation = loc1;
                        durationOfHandling = rand1.Next(1, 4);
                        start1 = end;
                    }
                    // The return leg runs from the last shipment back to the start location,
                    // matching the closing leg AddTour draws.
                    var dist = mCore.GetRoute(lastLocation, start).Result.Distance;
                    tour.ReturnDistanceKM = (decimal)dist / 1000;
                    tour.RelativeCompletionDate = tour.Shipments.Last().RelativeArrivalDate + 3600;
                    // Integer division truncates to whole hours, so 19800 s gives 5, the base for
                    // the next tour's start.
                    max = (int)(tour.RelativeCompletionDate / 3600);
                    lkw.Tours.Add(tour);
                }
                input.Transporters.Add(lkw);
            }

            this.Data = input;
        }
        #endregion

        /// <summary>
        /// Every tour of a transporter gets the same brush, picked by the transporter's position;
        /// the third transporter (i = 2) gets Blue.
        /// </summary>
        private void PrepareColors()
        {
            int i = 0;
            foreach (var res in Data.Transporters)
            {
                foreach (var job in res.Tours)
                {
                    job.Color = mAvailableColors[i % mAvailableColors.Count];
                }
                i++;
            }
        }

        /// <summary>
        /// Mirrors Data into the schedule control's input: one resource of capacity 1 per
        /// transporter and one job per tour, joined by an assignment whose Tag is the Tour. The
        /// IsEnabledChanged lambdas copy later enable changes on transporters and tours onto the
        /// matching schedule resource and job.
        /// </summary>
        private void RefreshData()
        {
            if (Data != null)
            {

                var input = new o.Input();
                // create resources
                foreach (var res in Data.Transporters)
                {
                    var resource = new o.Resource() { ID = res.Id, Capacity = 1, IsEnabled = res.IsEnabled };
                    res.IsEnabledChanged += (sender, e) => resource.IsEnabled = ((Transporter)sender).IsEnabled;
                    input.Resources.Add(resource);
                    // create jobs and assign them to resources
                    foreach (var job in res.Tours)
                    {
                        // The cast expects Color to hold a SolidColorBrush, which PrepareColors
                        // assigns for data set through Data.
                        var jb = new o.Job() { ID = job.Id, StartingDate = job.RelativeStartingDate, Duration = job.DDuration, ParentJob = "", Color = (job.Color as SolidColorBrush).Color, IsColorSet = true, IsEnabled = job.IsEnabled };
                        job.IsEnabledChanged += (sender, e) => jb.IsEnabled = ((Tour)sender).IsEnabled;
                        var la = new o.Assignment() { Amount = 1, Duration = job.DDuration, Job = jb, Resource = resource, Tag = job, VisGap = 1 };
                        resource.Assignments.Add(la);
                        jb.Assignments.Add(la);
                        input.Jobs.Add(jb);
                    }
                    // Called once per resource, after all of its assignments have been added.
                    resource.FinalizeArrangement(true);
                }
                ScheduleCtrl.Load(input, new Dictionary<string, Color>(), Data.ReferenceDate);
            }
        }

        /// <summary>
        /// Rebuilds the filter tree from scratch and rebinds FilterItems, so the items of a
        /// previous Data are dropped. ShowSingleTour relies on this exact two-level shape below the
        /// root.
        /// </summary>
        private void UpdateFilterItems()
        {
            var all = new FilterItem() { ItemName = "all" };

            foreach (var cl in Data.Transporters)
            {
                var sl = new FilterItem() { ItemName = cl.Id, ParentItem = all, TheItem = cl };
                foreach (var item in cl.Tours)
                {
                    sl.SubItems.Add(new FilterItem() { ItemName = item.Id, ParentItem = sl, TheItem = item });
                }
                all.SubItems.Add(sl);
            }

            mMapFilterRoutes = new List<FilterItem>();
            mMapFilterRoutes.Add(all);

            FilterItems.ItemsSource = mMapFilterRoutes;
        }

        /// <summary>
        /// The CheckBox's Tag carries its FilterItem, and an indeterminate (null) IsChecked counts
        /// as unchecked. The map is redrawn after every change.
        /// </summary>
        void OnFilterItemStateChanged(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            var isChecked = (cb.IsChecked.HasValue && cb.IsChecked.Value);
            (cb.Tag as FilterItem).ChangeState(isChecked);
            CheckAndUpdateMap();
        }

        /// <summary>
        /// Counting stops at the second enabled tour, since only "more than one" matters; zero or
        /// one enabled tour gives Single. For example, with three enabled tours the method returns
        /// after the second with Multi.
        /// </summary>
        private void CheckAndUpdateMap()
        {
            int enabledCount = 0;
            foreach (var transporter in Data.Transporters)
            {
                foreach (var tour in transporter.Tours)
                {
                    if (tour.IsEnabled)
                    {
                        enabledCount++;
                        if (enabledCount > 1)
                        {
                            RouteMode = RouteMode.Multi;
                            UpdateMap();
                            return;
                        }
                    }
                }
            }
            RouteMode = RouteMode.Single;
            UpdateMap();
        }

        /// <summary>
        /// Draws the enabled tours in transporter and tour order, then zooms to fit the markers; if
        /// no tour is enabled, the map ends up empty.
        /// </summary>
        private void UpdateMap()
        {
            ClearMap();
            foreach (var transporter in Data.Transporters)
            {
                foreach (var tour in transporter.Tours)
                {
                    if (tour.IsEnabled) AddTour(tour);
                }
            }
            MainMap.ZoomAndCenterMarkers(null);
        }

        /// <summary>
        /// Draws a round trip as legs start→first stop→…→last stop→start, so shipments at B and C
        /// from start A give legs A→B, B→C and C→A. Stops get position numbers from 0 at the start
        /// in visiting order. Any location or route that cannot be resolved throws. Drawing a tour
        /// again replaces its entry in TourCollections.
        /// </summary>
        private void AddTour(Tour tour)
        {
            var start = GetLocation(tour.StartLocationId);
            if (start == null) throw new Exception(String.Format(Properties.Resources.MapCtrl_Exception_LocationNotFound, tour.StartLocationId));
            int posNr = 0;
            GetLocationMarker(start, tour.StartLocationName, posNr++);
            var lastLoc = start;

            var eleCol = new TourElementCollection(tour);
            TourCollections[tour] = eleCol;
            foreach (var shipment in tour.Shipments)
            {
                var loc = GetLocation(shipment.LocationId);
                if (loc == null) throw new Exception(String.Format(Properties.Resources.MapCtrl_Exception_LocationNotFound, shipment.LocationId));
                GetLocationMarker(loc, shipment.LocationName, posNr++).AddShipment(tour, shipment);
                var route = GetRoute(lastLoc, loc);
                if (route == null) throw new Exception(String.Format(Properties.Resources.MapCtrl_Exception_RouteNotFound, lastLoc.Address, loc.Address));
                GetRouteMarker(eleCol, route);
                lastLoc = loc;
            }
            var end = GetRoute(lastLoc, start);
            if (end == null) throw new Exception(String.Format(Properties.Resources.MapCtrl_Exception_RouteNotFound, lastLoc.Address, start.Address));
            GetRouteMarker(eleCol, end);
        }

        /// <summary>
        /// Returns one marker per location id for the current redraw. Only the first request
        /// initializes it, so posNr and locationName from a later visit are ignored; a shipment at
        /// the tour's start location gets back the marker numbered 0. New markers come from the
        /// cache at index mLocationMarkerCnt, and a fresh one is created only when every cached
        /// marker is already in use.
        /// </summary>
        private UI.Markers.LocationMarker GetLocationMarker(GISLocation gisLocation, string locationName, int posNr)
        {
            if (mAvailableLocations.Count(x => x.Location.Id == gisLocation.Id) == 0)
            {
                UI.Markers.LocationMarker marker;
                if (mLocationMarkerCnt == mLocationMarkerCache.Count)
                {
                    marker = new UI.Markers.LocationMarker();
                    mLocationMarkerCache.Add(marker);
                }
                else
                {
                    marker = mLocationMarkerCache[mLocationMarkerCnt];
                }
                mLocationMarkerCnt++;

                marker.Initialize(this, gisLocation, locationName, this.Data.ReferenceDate, posNr);

                mAvailableLocations.Add(marker);
                return marker;
            }
            else
            {
                return mAvailableLocations.First(x => x.Location.Id == gisLocation.Id);
            }
        }

        /// <summary>
        /// Legs are shared by ordered start and end ids, so a second tour over A→B adds its
        /// collection to the existing marker, while B→A gets its own marker. Reuse from the cache
        /// follows the same counter scheme as GetLocationMarker.
        /// </summary>
        private Markers.TourMarker GetRouteMarker(TourElementCollection tourColl, GISRoute gisRoute)
        {
            var marker = mAvailableTours.FirstOrDefault(x => x.Route.StartId == gisRoute.StartId && x.Route.EndId == gisRoute.EndId);
            if (marker == null)
            {
                Markers.TourMarker routeMarker;
                if (mTourMarkerCnt == mTourMarkerCache.Count)
                {
                    routeMarker = new TourMarker();
                    mTourMarkerCache.Add(routeMarker);
                }
                else routeMarker = mTourMarkerCache[mTourMarkerCnt];
                mTourMarkerCnt++;
                routeMarker.Initialize(this, gisRoute, tourColl);
                mAvailableTours.Add(routeMarker);
                return routeMarker;
            }
            else
            {
                marker.AddTourCollection(tourColl);
                return marker;
            }
        }

        /// <summary>
        /// Only successful lookups are stored, so a failed id is asked of GISCore again on the next
        /// call. The failed result's Result is still returned, and AddTour treats null as not
        /// found.
        /// </summary>
        private GISLocation GetLocation(int locationId)
        {
            if (!mLoadedLocations.ContainsKey(locationId))
            {
                var result = mCore.GetLocation(locationId);
                if (result.Success)
                    mLoadedLocations[locationId] = result.Result;
                return result.Result;
            }
            else
            {
                return mLoadedLocations[locationId];
            }
        }

        /// <summary>
        /// Routes are directional: the key is the ordered pair of ids, so A→B and B→A are fetched
        /// and cached separately. The lookup scans the dictionary and treats a null Value as a
        /// miss; as in GetLocation, failures are not cached.
        /// </summary>
        private GISRoute GetRoute(GISLocation pos1, GISLocation pos2)
        {
            var route = mLoadedRoutes.FirstOrDefault(x => x.Key.Item1 == pos1.Id && x.Key.Item2 == pos2.Id);
            if (route.Value == null)
            {
                var result = mCore.GetRoute(pos1, pos2);
                if (result.Success)
                    mLoadedRoutes[Tuple.Create(pos1.Id, pos2.Id)] = result.Result;
                return result.Result;
            }
            return route.Value;
        }

        /// <summary>
        /// Markers still on the map are reset before removal. Both counters go back to 0, so the
        /// next redraw reuses cached markers from the first entry on.
        /// </summary>
        private void ClearMap()
        {
            mAvailableLocations = new List<UI.Markers.LocationMarker>();
            mAvailableTours = new List<TourMarker>();
            foreach (var x in (MainMap.Markers))
            {
                if (x is UI.Markers.LocationMarker) (x as UI.Markers.LocationMarker).Reset();
                else if (x is TourMarker) (x as TourMarker).Reset();
            }
            MainMap.Markers.Clear();
            mTourMarkerCnt = 0;
            mLocationMarkerCnt = 0;
            TourCollections = new Dictionary<Tour, TourElementCollection>();
        }

        #endregion

        #region MapEvents and Handlers
        /// <summary>
        /// A provider change can change MinZoom, so the slider range is refreshed; 19 stays the
        /// maximum.
        /// </summary>
        void OnMapTypeChanged(GMapProvider type)
        {
            SlZoom.Minimum = MainMap.MinZoom;
            SlZoom.Maximum = 19;
        }

        /// <summary>
        /// Caps the zoom at 19, the slider maximum, whatever the provider allows.
        /// </summary>
        void MainMap_OnMapZoomChanged()
        {
            if (MainMap.Zoom > 19)
                MainMap.Zoom = 19;
        }     

        void CBMap_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked in the XAML raises this before ZoomPanel is connected; the constructor
            // updates the view once it is.
            if (ZoomPanel != null)
                UpdateViewStatus();
        }

        /// <summary>
        /// When the map is being shown, hide the ScheduleCtrl and vice versa.
        /// </summary>
        private void UpdateViewStatus()
        {
            // In schedule view BtSelectCoords is collapsed so it takes no space, while the map and
            // zoom panel are only hidden.
            if (CBMap.IsChecked.Value)
            {
                MainMap.Visibility = Visibility.Visible;
                ZoomPanel.Visibility = Visibility.Visible;
                ScheduleCtrl.Visibility = Visibility.Hidden;
                BtSelectCoords.Visibility = Visibility.Visible;
            }
            else
            {
                ScheduleCtrl.Visibility = Visibility.Visible;
                MainMap.Visibility = Visibility.Hidden;
                ZoomPanel.Visibility = Visibility.Hidden;
                BtSelectCoords.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Switches the root "all" filter item on and redraws; the count check covers the time
        /// before Data is first assigned.
        /// </summary>
        private void BtFilterAll_Click(object sender, RoutedEventArgs e)
        {
            if (mMapFilterRoutes.Count>0)
            {
                mMapFilterRoutes[0].ChangeState(true);
                CheckAndUpdateMap();
            }
        }

        /// <summary>
        /// The overlay is shown together with the filter panel, so a click outside the panel
        /// reaches Overlay_MouseDown.
        /// </summary>
        private void BtOpenFilter_Click(object sender, RoutedEventArgs e)
        {
            if (BtOpenFilter.IsChecked.Value)
            {
                FilterOverlayPanel.Visibility = Visibility.Visible;
                Overlay.Visibility = Visibility.Visible;
            }
            else
            {
                FilterOverlayPanel.Visibility = Visibility.Collapsed;
                Overlay.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Closing through the overlay also unchecks BtOpenFilter, so the toggle matches the panel
        /// again.
        /// </summary>
        private void Overlay_MouseDown(object sender, MouseButtonEventArgs e)
        {
            BtOpenFilter.IsChecked = false;
            FilterOverlayPanel.Visibility = Visibility.Collapsed;
            Overlay.Visibility = Visibility.Collapsed;
        }      

        /// <summary>
        /// A left press shows the pinned cursor only in coordinate-select mode, and a right press
        /// shows ScrollAll; OnMainMapMouseUp restores the cursor afterwards.
        /// </summary>
        void OnMainMapMouseDown(object sender, MouseButtonEventArgs e)
        {
            switch (e.ChangedButton)
            {
                case MouseButton.Left:
                    if (mPinnedCursor == null)
                    {
                        mPinnedCursor = ((TextBlock)this.FindResource("CursorPinned")).Cursor;
                    }
                    if (BtSelectCoords.IsChecked.Value) Mouse.OverrideCursor = mPinnedCursor;
                    break;
                case MouseButton.Right:
                    Mouse.OverrideCursor = Cursors.ScrollAll;
                    break;
            }
            // Only a single left click counts; double clicks fall through. Pixel positions are
            // truncated to int before conversion.
            if (e.ClickCount == 1 && e.ChangedButton == MouseButton.Left)
            {
                var coords = MainMap.FromLocalToLatLng((int)e.GetPosition(MainMap).X, (int)e.GetPosition(MainMap).Y);
                if (BtSelectCoords.IsChecked.Value)
                {
                    // In coordinate-select mode the click reverse-geocodes the point and shows it
                    // with five decimals, such as "Lat: 48.30000 | Lng: 14.28000". The method then
                    // returns, so no zoom drag starts.
                    var result = mCore.GetLocation(coords, false);
                    var work = new PointDetailsDlg();
                    work.Position = $"Lat: {coords.Lat:0.00000} | Lng: {coords.Lng:0.00000}";
                    if (result.Success) work.Geocode = result.Result.Address;
                    else work.Geocode = result.ErrorMessage;
                    work.ShowDialog();
                    return;
                }

                // Otherwise the press begins a zoom rectangle, unless one is already in progress.
                if (mZoomStart == PointLatLng.Empty)
                {
                    MainMap.SelectionPen = new Pen(Brushes.RoyalBlue, 1);
                    mZoomStart = coords;
                }
            }
        }

        /// <summary>
        /// Normalizes the drag into a rectangle whatever direction the mouse moved: top is the
        /// larger latitude and left the smaller longitude. Dragging from (48.3, 14.0) to (48.1,
        /// 14.4) gives top 48.3, left 14.0, width 0.4 and height 0.2.
        /// </summary>
        void MainMap_MouseMove(object sender, MouseEventArgs e)
        {
            if (mZoomStart != PointLatLng.Empty)
            {
                var coords = MainMap.FromLocalToLatLng((int)e.GetPosition(MainMap).X, (int)e.GetPosition(MainMap).Y);
                double left = Math.Min(mZoomStart.Lng, coords.Lng);
                double top = Math.Max(mZoomStart.Lat, coords.Lat);
                double right = Math.Max(mZoomStart.Lng, coords.Lng);
                double bottom = Math.Min(mZoomStart.Lat, coords.Lat);

                MainMap.SelectedArea = new RectLatLng(top, left, right - left, top - bottom);
            }
        }


        /// <summary>
        /// The cursor is restored only if this control set it on press. A zoom applies only when
        /// the release point differs from the start, so a plain click does not zoom; the selection
        /// and mZoomStart are cleared in both cases.
        /// </summary>
        void OnMainMapMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.OverrideCursor == mPinnedCursor || Mouse.OverrideCursor == Cursors.ScrollAll)
            {
                ChangeCursor(true);
            }
            if (mZoomStart != PointLatLng.Empty)
            {
                if (MainMap.FromLocalToLatLng((int)e.GetPosition(MainMap).X, (int)e.GetPosition(MainMap).Y) != mZoomStart) MainMap.SetZoomToFitRect(MainMap.SelectedArea);
                MainMap.SelectedArea = RectLatLng.Empty;
                mZoomStart = PointLatLng.Empty;
            }
        }
        /// <summary>
        /// Over the panel the cursor override is dropped.
        /// </summary>
        private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            ChangeCursor(false);
        }

        /// <summary>
        /// Leaving the panel restores the pin cursor only in map view.
        /// </summary>
        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (CBMap.IsChecked.Value) ChangeCursor(true);
        }

        #endregion

        /// <summary>
        /// Needs the filter tree, so Data must have been assigned. Turns the root off, then turns
        /// on only the tour items whose TheItem is this tour, and redraws.
        /// </summary>
        internal void ShowSingleTour(Tour tour)
        {
            mMapFilterRoutes[0].ChangeState(false);
            foreach (var c in mMapFilterRoutes[0].SubItems)
            {
                foreach (var cItem in c.SubItems)
                {
                    if (cItem.TheItem == tour) cItem.ChangeState(true);
                }
            }
            CheckAndUpdateMap();
        }

        /// <summary>
        /// Pushes every other drawn tour to the background before highlighting the chosen one; coll
        /// is compared by reference with the values of TourCollections.
        /// </summary>
        internal void HighlightTour(TourElementCollection coll)
        {
            foreach (var x in TourCollections)
            {
                var v = x.Value;
                if (v != coll) v.ShowInBackground();
            }
            coll.ShowHighlighted();
        }

        /// <summary>
        /// Clears the highlighting on every tour drawn by the current redraw.
        /// </summary>
        internal void RemoveTourHighlights()
        {
            foreach (var x in TourCollections)
            {
                x.Value.RemoveHighlights();
            }
        }
    }
}
