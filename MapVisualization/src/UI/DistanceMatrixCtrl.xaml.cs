using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Synoro.Products.TourPlanner.MapVisualization.GIS;
using Synoro.Products.TourPlanner.MapVisualization.UI.Tasks;

namespace Synoro.Products.TourPlanner.MapVisualization.UI
{
    /// <summary>
    /// The distances pane. It keeps the matrix of the workbook's addresses: the geocoded location of
    /// each address and the route between each ordered pair, filled by a DistanceComputationTask on a
    /// worker thread. A BulkLoadingTask retries failed entries once a minute.
    /// </summary>
    public partial class DistanceMatrixCtrl : UserControl
    {
        /// <summary>
        /// Extra attempts for a failed lookup.
        /// </summary>
        private const int NrRetriesOnError = 2;

        /// <summary>
        /// One address of the matrix. Done is set once it is geocoded or has failed.
        /// </summary>
        internal class LocationEntry
        {
            public bool Done;
            public string ErrorMessage = "";
            public GISLocation Location;
        }

        internal class RouteRequest
        {
            public string From;
            public string To;
        }

        internal Dictionary<string, LocationEntry> Locations = new Dictionary<string, LocationEntry>();
        internal Queue<RouteRequest> RouteRequests = new Queue<RouteRequest>();
        internal Dictionary<Tuple<string, string>, RouteResult> mRoutes = new Dictionary<Tuple<string, string>, RouteResult>();
        private Dictionary<string, string> mLocationErrors = new Dictionary<string, string>();
        private Dictionary<Tuple<string, string>, string> mRouteErrors = new Dictionary<Tuple<string, string>, string>();
        /// <summary>Address and name of each location, as last handed in.</summary>
        private List<Tuple<string, string>> mCurrentAddresses = new List<Tuple<string, string>>();
        /// <summary>Addresses waiting for the running computation to stop.</summary>
        private List<Tuple<string, string>> mNextAddresses;
        private DistanceComputationTask mComputationTask;
        private BulkLoadingTask mBulkLoadingTask;

        public DistanceMatrixCtrl()
        {
            InitializeComponent();
            mComputationTask = new DistanceComputationTask(this);
            mBulkLoadingTask = new BulkLoadingTask(this);
            new Thread(mBulkLoadingTask.Run) { IsBackground = true }.Start();
        }

        /// <summary>
        /// With true, cached routes are requested again from the provider.
        /// </summary>
        public bool OverrideDistances { get; set; }

        public int TotalCalls { get; private set; }
        public int FinishedCalls { get; private set; }

        /// <summary>
        /// True from the start of a computation until it has worked through all requests.
        /// </summary>
        public bool IsProcessing()
        {
            return mComputationTask.IsRunning() || mComputationTask.RequiresFurtherGISAction();
        }

        /// <summary>
        /// Hands in the (address, name) pairs of the locations table. A running computation is
        /// stopped first; it starts on the new addresses when it has ended.
        /// </summary>
        public void SetCurrentAddresses(List<Tuple<string, string>> addresses)
        {
            mNextAddresses = addresses;
            if (IsProcessing())
                mComputationTask.RequestStop();
            else
                StartWithNextAddresses();
        }

        /// <summary>
        /// Takes the waiting addresses, queues every address and route not yet known and starts
        /// the computation.
        /// </summary>
        internal void StartWithNextAddresses()
        {
            if (mNextAddresses == null)
                return;
            mCurrentAddresses = mNextAddresses;
            mNextAddresses = null;
            var addresses = mCurrentAddresses.Select(x => x.Item1).Distinct().ToList();
            lock (Locations)
            {
                foreach (var gone in Locations.Keys.Except(addresses).ToList())
                {
                    Locations.Remove(gone);
                    mLocationErrors.Remove(gone);
                }
                foreach (var address in addresses.Where(a => !Locations.ContainsKey(a)))
                    Locations[address] = new LocationEntry();
            }
            lock (RouteRequests)
            {
                RouteRequests.Clear();
                foreach (var from in addresses)
                    foreach (var to in addresses)
                    {
                        var pair = Tuple.Create(from, to);
                        if (from != to && (!mRoutes.ContainsKey(pair) || !mRoutes[pair].Result.Success))
                            RouteRequests.Enqueue(new RouteRequest { From = from, To = to });
                    }
                TotalCalls = Locations.Values.Count(x => !x.Done) + RouteRequests.Count;
            }
            FinishedCalls = 0;
            RefreshEntries();
            SPComputing.Visibility = Visibility.Visible;
            TBComputationFinished.Visibility = Visibility.Collapsed;
            CbErrorsOnly.IsEnabled = false;
            BtReload.IsEnabled = false;
            mComputationTask.ActivateGISActionRequirement();
            Task.Run(() => mComputationTask.Run(NrRetriesOnError));
        }

        /// <summary>
        /// True when nothing is computed and some address or route has failed.
        /// </summary>
        internal bool RequiresNewLoadStart()
        {
            return !IsProcessing() && (mLocationErrors.Count > 0 || mRouteErrors.Count > 0);
        }

        /// <summary>
        /// Computes the failed entries again, or with errorsOnly false every entry.
        /// </summary>
        internal void StartReload(bool errorsOnly)
        {
            if (IsProcessing())
                return;
            lock (Locations)
            {
                foreach (var kvp in Locations.ToList())
                {
                    if (!errorsOnly || kvp.Value.ErrorMessage != "")
                        Locations[kvp.Key] = new LocationEntry();
                }
            }
            foreach (var pair in errorsOnly ? mRouteErrors.Keys.ToList() : mRoutes.Keys.ToList())
                mRoutes.Remove(pair);
            mLocationErrors.Clear();
            mRouteErrors.Clear();
            mNextAddresses = mCurrentAddresses;
            StartWithNextAddresses();
        }

        internal void AddLocationError(string address, string errorMessage)
        {
            // Called while the worker holds the Locations lock, so it must not take it.
            LocationEntry entry;
            if (!Locations.TryGetValue(address, out entry))
                return;
            if (!entry.Done)
                FinishedCalls++;
            entry.Done = true;
            entry.ErrorMessage = errorMessage;
            mLocationErrors[address] = errorMessage;
            RefreshEntries();
        }

        internal void AddAddressToMatrix(string address, GISLocation location)
        {
            var entry = Locations[address];
            entry.Location = location;
            entry.ErrorMessage = "";
            entry.Done = true;
            mLocationErrors.Remove(address);
            FinishedCalls++;
            RefreshEntries();
        }

        internal void AddRouteError(string from, string to, string errorMessage)
        {
            mRouteErrors[Tuple.Create(from, to)] = errorMessage;
        }

        internal void UpdateDistance(Tuple<string, string> pair, GISResult<GISRoute> result)
        {
            mRoutes[pair] = new RouteResult { Pair = pair, Result = result };
            if (result.Success)
                mRouteErrors.Remove(pair);
            FinishedCalls++;
            RefreshEntries();
        }

        internal void DecrementTotalCalls()
        {
            TotalCalls--;
        }

        /// <summary>
        /// The addresses that could not be geocoded, with their error message. An address that was
        /// never handed in counts as not found.
        /// </summary>
        public Dictionary<string, string> GetLocationErrors(List<string> addresses)
        {
            var res = new Dictionary<string, string>();
            lock (Locations)
            {
                foreach (var address in addresses.Distinct())
                {
                    LocationEntry entry;
                    if (!Locations.TryGetValue(address, out entry))
                        res[address] = Properties.Resources.GISCore_Error_SearchstringNotFound;
                    else if (entry.Location == null)
                        res[address] = entry.ErrorMessage;
                }
            }
            return res;
        }

        /// <summary>
        /// The ordered pairs of different addresses without a route.
        /// </summary>
        public List<Tuple<string, string>> GetRouteErrors(List<string> addresses)
        {
            var res = new List<Tuple<string, string>>();
            foreach (var from in addresses.Distinct())
                foreach (var to in addresses.Distinct())
                {
                    RouteResult route;
                    var pair = Tuple.Create(from, to);
                    if (from != to && (!mRoutes.TryGetValue(pair, out route) || !route.Result.Success))
                        res.Add(pair);
                }
            return res;
        }

        /// <summary>
        /// The id of the address's location in the route cache.
        /// </summary>
        public int GetMapId(string address)
        {
            lock (Locations)
            {
                LocationEntry entry;
                return Locations.TryGetValue(address, out entry) && entry.Location != null ? entry.Location.Id : -1;
            }
        }

        /// <summary>
        /// Route distances [m] between the addresses, row from and column to; 0 where an address
        /// meets itself or no route is known.
        /// </summary>
        public int[][] GetDistanceMatrix(List<string> addresses)
        {
            var matrix = new int[addresses.Count][];
            for (int i = 0; i < addresses.Count; i++)
            {
                matrix[i] = new int[addresses.Count];
                for (int j = 0; j < addresses.Count; j++)
                {
                    RouteResult route;
                    if (addresses[i] != addresses[j] && mRoutes.TryGetValue(Tuple.Create(addresses[i], addresses[j]), out route) && route.Result.Success)
                        matrix[i][j] = route.Result.Result.Distance;
                }
            }
            return matrix;
        }

        /// <summary>
        /// Lists each location error and each route, by location name, or only the errors.
        /// </summary>
        private void RefreshEntries()
        {
            var names = new Dictionary<string, string>();
            foreach (var a in mCurrentAddresses)
                names[a.Item1] = a.Item2;
            Func<string, string> name = a => names.ContainsKey(a) ? names[a] : a;
            bool errorsOnly = CbErrorsOnly.IsChecked == true;
            var entries = mLocationErrors.Select(x => Tuple.Create(name(x.Key), "", x.Value)).ToList();
            foreach (var route in mRoutes.Values)
            {
                if (route.Result.Success && !errorsOnly)
                    entries.Add(Tuple.Create(name(route.Pair.Item1), name(route.Pair.Item2), (route.Result.Result.Distance / 1000.0).ToString("0.0", CultureInfo.CurrentCulture)));
                else if (!route.Result.Success)
                    entries.Add(Tuple.Create(name(route.Pair.Item1), name(route.Pair.Item2), route.Result.ErrorMessage));
            }
            LVEntries.ItemsSource = entries;
        }

        private void BtReload_Click(object sender, RoutedEventArgs e)
        {
            StartReload(false);
        }

        private void CbErrorsOnly_Click(object sender, RoutedEventArgs e)
        {
            RefreshEntries();
        }
    }
}
