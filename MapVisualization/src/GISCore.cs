/*
 * Turns addresses and coordinates into stored locations, and pairs of locations into stored road
 * routes, using GMap.NET providers for geocoding and routing and a database reached through
 * MapGlobals as a cache. Each public geocoding or routing lookup first queries the Locations,
 * Routes or WayPoints tables and calls a provider only on a miss, then writes the new result back
 * so later calls can be answered from the database. Coordinates are stored as whole numbers of
 * degrees times 10,000,000 and converted to and from doubles where they cross into provider calls.
 * Routing falls back from the primary provider to a secondary one, then to alternative start and
 * end points taken from stored routes or from a grid around each point. The search radius and
 * point selection rule come from the registry through UpdateConfig, and each database method opens
 * and closes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data.Common;
using GMap;
using GMap.NET.MapProviders;
using GMap.NET.CacheProviders;
using GMap.NET.WindowsPresentation;
using GMap.NET;
using Synoro.Products.TourPlanner.MapVisualization.GIS;
using Microsoft.Win32;
using Synoro.Products.Common;
using Synoro.Products.TourPlanner.MapVisualization.Data;
using Synoro.Products.TourPlanner.MapVisualization;
using Synoro.Products.TourPlanner.MapVisualization.Properties;

namespace Synoro.Products.TourPlanner.MapVisualization
{
    /// <summary>
    /// This class provides methods for GIS operations
    /// </summary>
    public class GISCore
    {
        /// <summary>
        /// Used for both directions of geocoding: address to point in GetLocation(string), point to
        /// placemark in the coordinate overloads.
        /// </summary>
        private GeocodingProvider GeoProvider;
        /// <summary>
        /// Primary router, consulted only when the local route provider in MapGlobals is disabled.
        /// </summary>
        private RoutingProvider RouteProvider;
        /// <summary>
        /// Fallback router, used when the primary one times out or returns a route that
        /// HasInconsistentWayppoints rejects.
        /// </summary>
        private RoutingProvider SecondaryRouteProvider;

        /// <summary>
        /// Maximum number of routing requests to use per hour, as allowed per license by providers.
        /// </summary>
        public const int MaxRouteRequestsPerHour = 400;
        /// <summary>
        /// Names the per-application registry subkey that all registry reads and writes in this
        /// class use.
        /// </summary>
        private string mApplicationName;
        /// <summary>
        /// Takes a location id through string.Format. For every stored route ending at that
        /// location, the inner query finds the highest RoutePos, and the outer query returns the
        /// coordinates of those last waypoints, grouped so each coordinate pair appears once.
        /// </summary>
        private const string AllExistingLastWayPointsBeforeQuery = "SELECT wp.Latitude, wp.Longitude FROM WayPoints wp, (SELECT w.RouteId rid, max(w.RoutePos) rpos FROM Routes r, WayPoints w WHERE r.EndId = {0} AND r.Id = w.RouteId GROUP BY w.RouteId) iq WHERE wp.RouteId = iq.rid AND wp.RoutePos = iq.rpos GROUP BY wp.Latitude, wp.Longitude";
        
        /// <summary>
        /// Search radius [m].
        /// </summary>
        public int PointSearchRadius { get; private set; }
        /// <summary>
        /// Whether it is needed to find route with minimum normal distance of start or end to route points.
        /// </summary>
        public bool FindMinDeviationPoints { get; private set; }
        /// <summary>
        /// Read from the registry, with a built-in fallback when it is empty, and handed to all
        /// three providers in the constructor.
        /// </summary>
        public string Referer{ get ; private set;}
        /// <summary>
        /// The providers receive Referer only here, so UpdateConfig must run first. A later call to
        /// UpdateConfig changes the property and the registry but does not reassign the providers'
        /// referer.
        /// </summary>
        public GISCore(string applicationName)
        {
            mApplicationName = applicationName;

            UpdateConfig();

            // One SQLite tile cache in the application's base directory serves as both primary and
            // secondary cache. GMaps.Instance is process-wide, so this setting applies to every
            // GMap use in the process, not only to this instance.
            SQLitePureImageCache sqlitemapcache = new SQLitePureImageCache();
            sqlitemapcache.CacheLocation = AppDomain.CurrentDomain.BaseDirectory;
            GMaps.Instance.PrimaryCache = sqlitemapcache;
            GMaps.Instance.SecondaryCache = sqlitemapcache;

            // Routing and geocoding both use the OpenStreetMap provider. The cast is needed
            // because RefererUrl belongs to GMapProvider, not to the routing and geocoding
            // interfaces.
            RouteProvider = GMapProviders.OpenStreetMap;
            (RouteProvider as GMapProvider).RefererUrl = Referer;
            GeoProvider = GMapProviders.OpenStreetMap;
            (GeoProvider as GMapProvider).RefererUrl = Referer;
            SecondaryRouteProvider = CustomOSMProvider.Instance;
            (SecondaryRouteProvider as GMapProvider).RefererUrl = Referer;
        }
        /// <summary>
        /// Reloads the settings from the registry. A missing value reads as 0, so PointSearchRadius
        /// 0 turns off the alternative-point search in GetRouteFromProvider, and
        /// FindMinDeviationPoints is true only for a stored non-zero number.
        /// </summary>
        public void UpdateConfig()
        {
            Referer = GetFromRegistry<string>("Referer");
            if (string.IsNullOrEmpty(Referer))
            {
                Referer = "http://www.synoro.example";
            }
            PointSearchRadius = GetFromRegistry<int>("PointSearchRadius");
            FindMinDeviationPoints = GetFromRegistry<int>("FindMinDeviationPoints") != 0;
        }

        /// <summary>
        /// Sets the properties in memory and persists them, storing the boolean as DWORD 1 or 0 so
        /// the parameterless UpdateConfig reads it back through its != 0 test.
        /// </summary>
        public void UpdateConfig(string referer, int searchRadius, bool findMinDeviationPoints)
        {
            Referer = referer;
            PointSearchRadius = searchRadius;
            FindMinDeviationPoints = findMinDeviationPoints;

            SetToRegistry("Referer", referer);
            SetToRegistry("PointSearchRadius", searchRadius);
            SetToRegistry("FindMinDeviationPoints", findMinDeviationPoints ? 1 : 0);
        }


        /// <summary>
        /// Returns default(T) when neither key lookup yields a key, when the value is missing, or
        /// when any exception occurs, since the empty catch swallows everything. The key is first
        /// requested with the flag false, then with true if that gives null.
        /// </summary>
        private T GetFromRegistry<T>(string element)
        {
            var appkey = string.Format(@"Software\synoro\{0}", mApplicationName);
            T result = default(T);
            try
            {
                RegistryKey key = RegistryExtensions.GetKey(false, appkey, true);
                if (key != null)
                {
                    result = key.GetValue<T>(element, default(T));
                }
                else
                {
                    key = RegistryExtensions.GetKey(true, appkey, true);
                    if (key != null)
                    {
                        result = key.GetValue<T>(element, default(T));
                    }
                }
            }catch{}
            return result;
        }

        /// <summary>
        /// Writes a string value, trying the key with the flag false and then true, like
        /// GetFromRegistry. Failures are swallowed, so the caller gets no sign that the value was
        /// not stored.
        /// </summary>
        private void SetToRegistry(string element, string value)
        {
            var appkey = string.Format(@"Software\synoro\{0}", mApplicationName);
            try
            {
                RegistryKey key = RegistryExtensions.GetKey(false, appkey, true);
                if (key != null)
                {
                    key.SetValue<string>(element, value,RegistryValueKind.String);
                }
                else
                {
                    key = RegistryExtensions.GetKey(true, appkey, true);
                    if (key != null)
                    {
                        key.SetValue<string>(element, value, RegistryValueKind.String);
                    }
                }
            }catch
            {}
        }

        /// <summary>
        /// Same lookup order as the string overload, but stores the value as a DWORD so it can be
        /// read back with GetFromRegistry&lt;int&gt;.
        /// </summary>
        private void SetToRegistry(string element, int value)
        {
            var appkey = string.Format(@"Software\synoro\{0}", mApplicationName);
            try
            {
                RegistryKey key = RegistryExtensions.GetKey(false, appkey, true);
                if (key != null)
                {
                    key.SetValue<int>(element, value, RegistryValueKind.DWord);
                }
                else
                {
                    key = RegistryExtensions.GetKey(true, appkey, true);
                    if (key != null)
                    {
                        key.SetValue<int>(element, value, RegistryValueKind.DWord);
                    }
                }
            }
            catch
            { }
        }

        #region geocoding

        /// <summary>
        /// Get the address of a coordinate using geo coder.
        /// </summary>
        /// <param name="longitude"></param>
        /// <param name="latitude"></param>
        /// <returns></returns>
        public GISResult<GISLocation> GetLocation(double longitude, double latitude, bool save = true)
        {


            // Converts degrees to the stored fixed-point form by scaling by 10^7 and rounding. For
            // example, 48.12345678 becomes 481234568. Note that longitude is passed first to the
            // private overload.
            long latDbl = (long)Math.Round(latitude * 10000000);
            long lngDbl = (long)Math.Round(longitude * 10000000);

            return GetLocation(lngDbl, latDbl, save);
        }
        public GISResult<GISLocation> GetLocation(PointLatLng point, bool save = true)
        {
            // Same scaling as the double overload, so both public coordinate entry points reach
            // the database with identical keys for the same point.
            long latDbl = (long)Math.Round(point.Lat * 10000000);
            long lngDbl = (long)Math.Round(point.Lng * 10000000);

            return GetLocation(lngDbl, latDbl, save);
        }

        /// <summary>
        /// Get present location info from its id.
        /// </summary>
        /// <param name="locationId"></param>
        /// <returns></returns>
        internal GISResult<GISLocation> GetLocation(int locationId)
        {
            // Only reads the database. It never geocodes, and Success stays false when no row has
            // that id.
            var res = new GISResult<GISLocation>() { Success = false };
            GISLocation loc = FindLocationInDB(locationId);
            if (loc != null)
            {
                res.Result = loc;
                res.Success = true;
            }
            return res;
        }
        /// <summary>
        /// Takes fixed-point coordinates. A database row with exactly these integers is returned as
        /// is. Otherwise the point is rebuilt in degrees, reverse-geocoded, snapped to the nearest
        /// street, and the snapped point, not the queried one, becomes the result's coordinates
        /// before it is saved.
        /// </summary>
        private GISResult<GISLocation> GetLocation(long longitude, long latitude, bool save = true)
        {
            var res = new GISResult<GISLocation>() { Success = false };

            GISLocation loc = FindLocationInDB(longitude, latitude);
            if (loc != null)
            {
                res.Result = loc;
                res.Success = true;
                return res;
            }
            GeoCoderStatusCode status;

            // Undoes the 10^7 scaling. Dividing by the double literal keeps the fraction:
            // 481234568 / 10000000.0 gives 48.1234568.
            PointLatLng p = new PointLatLng(latitude / 10000000.0, longitude / 10000000.0);
            var results = GeoProvider.GetPlacemark(p, out status);
            // CheckGeoCoderStatus fills ErrorMessage on any non-success status, so only the
            // null-placemark case needs its own message here.
            if (CheckGeoCoderStatus(res, status))
            {
                if (results != null)
                {
                    res.Success = true;
                    PointLatLng realP = CustomOSMProvider.Instance.GetNearestStreet(p);
                    // Prefers the placemark's own Address text and builds one with ToAddress only
                    // when that is null.
                    res.Result = new GISLocation(realP) { Address = results.Value.Address ?? results.Value.ToAddress() };
                }
                else
                {
                    res.ErrorMessage = Resources.GISCore_Error_AddressNotFound;
                }
            }
            // SaveLocation's return value is ignored, so a failed insert still yields a successful
            // result, just with an Id that was not set by the insert.
            if (res.Success && save)
                SaveLocation(res.Result);

            return res;
        }

        /// <summary>
        /// Maps a geocoder status to a localized message on res and returns true only for
        /// G_GEO_SUCCESS. Any status not listed, including Unknow, falls to the
        /// search-string-not-found message.
        /// </summary>
        private static bool CheckGeoCoderStatus(GISResult<GISLocation> res, GeoCoderStatusCode status)
        {
            switch (status)
            {
                case GeoCoderStatusCode.G_GEO_SUCCESS:
                    return true;
                case GeoCoderStatusCode.G_GEO_SERVER_ERROR:
                    res.ErrorMessage = Resources.GISCore_Error_GeoServer;
                    break;
                case GeoCoderStatusCode.G_GEO_TOO_MANY_QUERIES:
                    res.ErrorMessage = Resources.GISCore_Error_TooManyQueries;
                    break;
                case GeoCoderStatusCode.G_GEO_UNAVAILABLE_ADDRESS:
                    res.ErrorMessage = Resources.GISCore_Error_UnavailableAddress;
                    break;
                case GeoCoderStatusCode.G_GEO_UNKNOWN_ADDRESS:
                    res.ErrorMessage = Resources.GISCore_Error_UnknownAddress;
                    break;
                case GeoCoderStatusCode.G_GEO_BAD_KEY:
                    res.ErrorMessage = Resources.GISCore_Error_BadKey;
                    break;
                default:
                    res.ErrorMessage = Resources.GISCore_Error_SearchstringNotFound;
                    break;
            }
            return false;
        }
        /// <summary>
        /// Get the Location of an given address, enter real address with as much information as available, or a coordinate address ("Lat: ... | Lng: ...")
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public GISResult<GISLocation> GetLocation(string address)
        {
            // An input matching IsCoordinateAddress is treated as coordinates and goes through the
            // reverse-geocoding path. Any other text is looked up by its exact Address in the
            // database, then forward-geocoded. On success the point is snapped to the nearest
            // street and saved under the caller's original text, so the same text later hits the
            // database.
            var res = new GISResult<GISLocation>() { Success = false };
            if (string.IsNullOrWhiteSpace(address))
            {
                res.ErrorMessage = Resources.GISCore_Error_AddressEmpty;
                return res;
            }
            decimal lat, lng;
            if (IsCoordinateAddress(address, out lat, out lng))
            {
                // Scales to the 10^7 fixed-point form while still in decimal, so rounding happens
                // before the cast to long.
                lat = Math.Round(lat * 10000000);
                lng = Math.Round(lng * 10000000);
                return GetLocation((long)lng, (long)lat);
            }


            GISLocation loc = FindLocationInDB(address);
            if (loc != null)
            {
                res.Result = loc;
                res.Success = true;
                return res;
            }
            GeoCoderStatusCode status;
            var point = GeoProvider.GetPoint(address, out status);

            if (CheckGeoCoderStatus(res, status))
            {
                CheckPoint(res, point);
            }
            else if (status == GeoCoderStatusCode.Unknow)
            {
                RephrasePostalCodeGetLocation(address, ref res, ref point);
            }
            if (res.Success)
            {
                // point.Value is safe here because Success is set only by CheckPoint on a
                // non-null, non-empty point, either here or inside RephrasePostalCodeGetLocation.
                PointLatLng realP = CustomOSMProvider.Instance.GetNearestStreet(point.Value);
                res.Result = new GISLocation(realP) { Address = address };

                SaveLocation( res.Result);
            }


            return res;
        }

        /// <summary>
        /// Splits the address at the first run of 4 to 6 digits. HD is the lazy text before it, PLZ
        /// is the digits, and TL is the rest. For "Main St 12 80331 Town", "12" is too short, so HD
        /// is "Main St 12 ", PLZ is "80331" and TL is " Town". The method first retries with a
        /// comma after the digits, then without the digits at all. res and point change only if the
        /// retry succeeds.
        /// </summary>
        private void RephrasePostalCodeGetLocation(string address, ref GISResult<GISLocation> res, ref PointLatLng? point)
        {
            string regex = "(?<HD>.*?)(?<PLZ>\\d{4,6})(?<TL>.*)";
            var matches = Regex.Matches(address, regex);
            if (matches.Count > 0)
            {
                var hd = matches[0].Groups["HD"].Value;
                var plz = matches[0].Groups["PLZ"].Value;
                var tl = matches[0].Groups["TL"].Value;
                GeoCoderStatusCode status;
                var newPoint = GeoProvider.GetPoint(hd + plz + ", " + tl, out status);
                // The attempts report into a separate result so that a failed retry leaves the
                // caller's res and error message untouched.
                GISResult<GISLocation> res1 = new GISResult<GISLocation>() { Success = false };
                if (!CheckGeoCoderStatus(res1, status))
                {
                    newPoint = GeoProvider.GetPoint(hd + tl, out status);
                    CheckGeoCoderStatus(res1, status);
                }
                // Success depends only on the returned point being non-null and non-empty, checked
                // after whichever attempt ran last.
                CheckPoint(res1, newPoint);
                if (res1.Success)
                {
                    res = res1;
                    point = newPoint;
                }
            }
        }

        /// <summary>
        /// Sets Success only for a non-null, non-empty point and otherwise sets the
        /// invalid-location message. It never resets Success to false, so it relies on being given
        /// a fresh result.
        /// </summary>
        private static bool CheckPoint(GISResult<GISLocation> res, PointLatLng? point)
        {
            if (point != null)
            {
                if (!point.Value.IsEmpty)
                {
                    res.Success = true;
                }
                else
                {
                    res.ErrorMessage = Resources.GISCore_Error_GeoLocationInvalid;
                }
            }
            else
            {
                res.ErrorMessage = Resources.GISCore_Error_GeoLocationInvalid;
            }
            return res.Success;
        }

        /// <summary>
        /// Produces the text form that IsCoordinateAddress accepts, rounded to seven decimals and
        /// written with the invariant culture's dot. For example, 48.123456789 and 11.5 give "Lat:
        /// 48.1234568 | Lng: 11.5".
        /// </summary>
        public static string ToCoordinateString(double latitude, double longitude)
        {
            decimal latDbl = (decimal)Math.Round(latitude * 10000000) / 10000000;
            decimal lngDbl = (decimal)Math.Round(longitude * 10000000) / 10000000;

            return String.Format("Lat: {0} | Lng: {1}", latDbl.ToString(CultureInfo.InvariantCulture), lngDbl.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Accepts "Lat: x | Lng: y" or "Lng: y | Lat: x", ignoring case. Each number is parsed
        /// first with the current UI culture and reparsed with the invariant culture if either
        /// value lands outside ±90 or ±180. With a culture whose group separator is a dot,
        /// NumberStyles.Any reads "48.1" as 481, which is out of range, so the invariant reparse
        /// gives 48.1. The reparsed values are not range-checked again.
        /// </summary>
        public static bool IsCoordinateAddress(string address, out decimal lat, out decimal lng)
        {
            const string regex = @"^Lat:\s?(?<LAT>.*\d)\s?\|\s*Lng:\s?(?<LNG>.*\d)$";


            var matches = Regex.Matches(address, regex, RegexOptions.IgnoreCase);
            // The out parameters are reset before each pattern, so a false return leaves both at 0
            // unless a parse inside a matched branch has already written one of them.
            lat = 0;
            lng = 0;
            if (matches.Count == 1)
            {
                string latStr = matches[0].Groups["LAT"].Value;
                string lngStr = matches[0].Groups["LNG"].Value;
                bool b = decimal.TryParse(latStr, NumberStyles.Any, CultureInfo.CurrentUICulture, out lat) && decimal.TryParse(lngStr, NumberStyles.Any, CultureInfo.CurrentUICulture, out lng);
                if (b)
                {
                    if (Math.Abs(lat) > 90 || Math.Abs(lng) > 180)
                    {
                        b = decimal.TryParse(latStr, NumberStyles.Any, CultureInfo.InvariantCulture, out lat) && decimal.TryParse(lngStr, NumberStyles.Any, CultureInfo.InvariantCulture, out lng);
                    }
                }
                return b;
            }

            const string regex2 = @"^Lng:\s?(?<LNG>.*\d)\s?\|\s*Lat:\s?(?<LAT>.*\d)$";
            matches = Regex.Matches(address, regex2, RegexOptions.IgnoreCase);
            lat = 0;
            lng = 0;
            if (matches.Count == 1)
            {
                string latStr = matches[0].Groups["LAT"].Value;
                string lngStr = matches[0].Groups["LNG"].Value;
                bool b = decimal.TryParse(latStr, NumberStyles.Any, CultureInfo.CurrentUICulture, out lat) && decimal.TryParse(lngStr, NumberStyles.Any, CultureInfo.CurrentUICulture, out lng);
                if (b)
                {
                    if (Math.Abs(lat) > 90 || Math.Abs(lng) > 180)
                    {
                        b = decimal.TryParse(latStr, NumberStyles.Any, CultureInfo.InvariantCulture, out lat) && decimal.TryParse(lngStr, NumberStyles.Any, CultureInfo.InvariantCulture, out lng);
                    }
                }
                return b;
            }

            return false;
        }

        #endregion

        #region routing

        /// <summary>
        /// Returns a stored route for the same start and end location ids unless overrideData is
        /// set, in which case the stored route is deleted and a fresh one fetched. Identical points
        /// give a two-point route that is not saved. Otherwise a provider is asked only when the
        /// local provider is enabled or the request-rate check passes, and any accepted route is
        /// saved.
        /// </summary>
        public GISResult<GISRoute> GetRoute(GISLocation start, GISLocation end, bool overrideData = false)
        {
            var res = new GISResult<GISRoute>() { Success = false };
            GISRoute route = FindRouteInDB(start, end);
            if (route != null)
            {

                if (overrideData)
                {
                    RemoveRoute(route);
                }
                else
                {
                    res.Result = route;
                    res.Success = true;
                    return res;
                }
            }
            try
            {
                // Compares the two positions with PointLatLng equality. The synthetic route has
                // only the two end points and the name "same".
                if (start.GetPoint() == end.GetPoint())
                {
                    res.Result = new GISRoute(start, end, new MapRoute(new PointLatLng[] { start.GetPoint(), end.GetPoint() }, "same"));
                    res.Success = true;
                }
                else
                {
                    // The hourly limit is checked against stored route requests through DBHelper,
                    // using the moment one hour back. The local provider skips this check
                    // entirely.
                    DateTime lastHour = DateTime.Now.AddHours(-1);
                    if (MapGlobals.Instance.IsLocalRouteProviderEnabled || DBHelper.IsNLatestRouteRequestBefore(MaxRouteRequestsPerHour, lastHour))
                    {
                        MapRoute mapRoute = GetRouteFromProvider(start, end);
                        // provider returns empty routes as distance of 0
                        var normalDistance = GetNormalDistance(start.GetPoint(), end.GetPoint());
                        // Accepts a route with positive length, or a zero-length route when the
                        // end points are under 0.1 apart in plain degree units. GetNormalDistance
                        // takes no account of the earth's curvature, so 0.1 is about 11 km of
                        // latitude.
                        if (mapRoute != null && (mapRoute.Distance > 0 || (mapRoute.Distance == 0 && normalDistance < 0.1)))
                        {
                            res.Result = new GISRoute(start, end, mapRoute);
                            res.Success = true;
                            SaveRoute(res.Result);
                        }
                        else
                        {
                            res.ErrorMessage = Resources.GISCore_Error_NoRouteFound;
                        }
                    }
                    else
                    {
                        // The suggested time to retry is the N-th latest request time plus one
                        // hour, shown as a time of day. When DBHelper returns no such time, a
                        // generic try-later text is appended instead.
                        DateTime? nthLatestRequest = DBHelper.GetNLatestRouteRequest(MaxRouteRequestsPerHour);
                        res.ErrorMessage = string.Format(Resources.GISCore_Error_TooManyRouteQueries, MaxRouteRequestsPerHour);
                        if (nthLatestRequest.HasValue)
                            res.ErrorMessage += string.Format(Resources.GISCore_Error_RouteRequestMinutesToWait, nthLatestRequest.Value.AddHours(1).ToString("HH:mm:ss"));
                        else
                            res.ErrorMessage += Resources.GISCore_Error_RouteRequestTryLater;
                    }
                }
            }
            catch (Exception)
            {
                res.ErrorMessage = Resources.GISCore_Error_RoutingUnexpectedError;
            }

            return res;
        }

        /// <summary>
        /// Collects the distinct first stored waypoints (RoutePos 0) of every route that starts at
        /// this location, converted back to degrees. These are points the router has accepted
        /// before. Errors are swallowed, so the list may be empty or partial.
        /// </summary>
        private List<PointLatLng> GetAlternativeStartPoints(GISLocation point)
        {
            var list = new List<PointLatLng>();

            DbConnection con = null;
            try
            {
                con = MapGlobals.GetConnection();
                con.Open();
                var cmd = con.CreateCommand();
                cmd.CommandText = string.Format("select distinct WayPoints.Latitude, WayPoints.Longitude from WayPoints where WayPoints.RouteId in (select Id from Routes where Routes.StartId = {0}) and WayPoints.RoutePos = 0", point.Id);
                var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    var values = new Object[2];
                    r.GetValues(values);
                    double latitude = DBHelper.GetInt64(values[0]) / 10000000.0;
                    double longitude = DBHelper.GetInt64(values[1]) / 10000000.0;
                    list.Add(new PointLatLng(latitude, longitude));
                }
            }
            catch
            { }
            finally
            {
                if (con != null)
                    con.Close();
            }
            return list;
        }

        /// <summary>
        /// Tries the direct route first. Only when that gives null and PointSearchRadius is
        /// positive does it widen the search: first over start and end points of stored routes for
        /// these locations, then over six grid points around each location in random order.
        /// </summary>
        private MapRoute GetRouteFromProvider(GISLocation start, GISLocation end)
        {
            MapRoute route = GetRouteFromProvider(start.GetPoint(), end.GetPoint());
            if (route == null && PointSearchRadius > 0)
            { // [3] searching for alternative starting and end points
                // Converts the radius in metres to degrees, using 0.0001° as about 11 m. A radius
                // of 110 gives 110 / 11 × 0.0001 = 0.001°. The longitude offset uses the same
                // value, uncorrected for latitude.
                double latDiff = PointSearchRadius / 11.0 * 0.0001;
                double lngDiff = PointSearchRadius / 11.0 * 0.0001;


                DebugPrint("No route found from " + start.Address + " to " + end.Address + ", that is ", start.GetPoint(), end.GetPoint());

                var startPoints = new List<PointLatLng>();
                var endPoints = new List<PointLatLng>();
                startPoints = GetAlternativeStartPoints(start);

                endPoints = GetAlternativeEndPoints(end);
                // When only one side has stored alternatives, the other side falls back to its
                // original point, so TryRoute always gets at least one point on each side.
                if (startPoints.Count > 0 || endPoints.Count > 0)
                {
                    if (startPoints.Count == 0)
                        startPoints.Add(start.GetPoint());
                    if (endPoints.Count == 0)
                        endPoints.Add(end.GetPoint());
                    route = TryRoute(start, end, startPoints, endPoints);
                }
                if (route == null)
                {
                    // Shuffling the six grid points changes which pair is tried first, which
                    // decides the result when FindMinDeviationPoints is false and the first route
                    // found is returned.
                    Random rnd = new Random();
                    startPoints = GetPointsAround(start.GetPoint().Lat, start.GetPoint().Lng, latDiff, lngDiff)
                        .OrderBy(x => rnd.Next()).ToList();
                    endPoints = GetPointsAround(end.GetPoint().Lat, end.GetPoint().Lng, latDiff, lngDiff)
                        .OrderBy(x => rnd.Next()).ToList();
                    route = TryRoute(start, end, startPoints, endPoints);
                }

            }
            return route;
        }

        /// <summary>
        /// Tries every start and end pairing after snapping both points to the nearest street. Six
        /// by six grid points means up to 36 provider requests, none counted by the hourly check in
        /// GetRoute. With FindMinDeviationPoints it keeps the route whose snapped ends lie closest
        /// to the real start and end. Without it, it returns the first route found.
        /// </summary>
        private MapRoute TryRoute(GISLocation start, GISLocation end, IEnumerable<PointLatLng> salts, IEnumerable<PointLatLng> ealts)
        {
            // searching return start-endroute with minimal normal distance from either route point to start or endpoint
            MapRoute route = null;
            double minNorDist = double.MaxValue;
            double normDist = 0;
            foreach (var sAlt in salts)
                foreach (var eAlt in ealts)
                {
                    var altSt = CustomOSMProvider.Instance.GetNearestStreet(sAlt);
                    var altEd = CustomOSMProvider.Instance.GetNearestStreet(eAlt);
                    DebugPrint("Trying route ", altSt, altEd);
                    var altRoute = GetRouteFromProvider(altSt, altEd);
                    if (altRoute != null)
                    {
                        DebugPrint("FOUND a route (" + altRoute.Distance + ") ", altSt, altEd);
                        if (FindMinDeviationPoints)
                        {
                            // The deviation is the sum of the two plain degree distances between
                            // each real end point and its snapped substitute.
                            normDist = GetNormalDistance(start.GetPoint(), altSt) + GetNormalDistance(end.GetPoint(), altEd);
                            if (route == null || normDist < minNorDist)
                            {
                                DebugPrint("\tNew min. deviation route is ", altSt, altEd);
                                minNorDist = normDist;
                                route = altRoute;
                            }
                        }
                        else
                        {
                            return altRoute;
                        }

                    }
                }
            return route;
        }

        private static void DebugPrint(string prefix, PointLatLng sAlt, PointLatLng eAlt)
        {
        }

        /// <summary>
        /// Builds a 3 × 2 grid: latitude offsets +d, 0 and −d, each with longitude +d and −d,
        /// giving six points. No point is on the original longitude, and none equals the original
        /// point.
        /// </summary>
        private static List<PointLatLng> GetPointsAround(double sLat, double sLon, double dLat, double dLon)
        {
            var lats = new List<double> { dLat, 0, -dLat };
            var lngs = new List<double> { dLon, -dLon };
            var points = new List<PointLatLng>();
            foreach (var lt in lats)
                foreach (var lg in lngs)
                    points.Add(new PointLatLng(sLat + lt, sLon + lg));
            return points;
        }

        /// <summary>
        /// Gets a route from the route provider , enables offline implementation
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        private MapRoute GetRouteFromProvider(PointLatLng start, PointLatLng end)
        {
            // Uses the local provider when it is enabled. Otherwise it asks the primary router,
            // avoiding neither highways nor using walking mode, at zoom 15, and falls back to the
            // secondary router when the call takes at least GMapProvider.TimeoutMs or the route
            // fails HasInconsistentWayppoints. Exceptions are swallowed, so a throwing secondary
            // router leaves the primary's result in place.
            MapRoute route = null;
            if (MapGlobals.Instance.IsLocalRouteProviderEnabled)
            {
                route = MapGlobals.Instance.LocalRouteProvider.GetRoute(start, end, false, false, 15);
            }
            else
            {
                try
                {
                    Stopwatch timer = new Stopwatch();
                    timer.Start();
                    route = RouteProvider.GetRoute(start, end, false, false, 15);
                    timer.Stop();
                    // would be better is the router could come with a 'I' don't know statement!
                    bool wrongRouteReceived = route != null && HasInconsistentWayppoints(route, start, end);
                    bool timedOut = timer.ElapsedMilliseconds >= GMapProvider.TimeoutMs;
                    if (wrongRouteReceived || timedOut)
                    {
                        DebugPrint((timedOut ? "No route received withing timeout." : "Got a route, but it is inconsistent.") + " Trying alternate route provider.", start, end);
                        route = SecondaryRouteProvider.GetRoute(start, end, false, false, 15);
                    }
                } catch { }
            }
            return route;
        }

        // if the route is shorter than the direct distance or does not start and end near the given points, the provider could not find a valid route ( bike? private nonroutable ways?)
        private bool HasInconsistentWayppoints(MapRoute route, PointLatLng start, PointLatLng end)
        {
            // Treats a route as unusable when it has no points for distinct end points, or when it
            // is shorter than the straight-line projection distance between start and end. It is
            // also rejected when its first or last point lies more than 0.5 distance units from
            // the requested start or end. An empty route for identical points is accepted.
            if (route == null)
                return false;


            if (route.Points.Count == 0)
                if (start == end)
                    return false;
                else
                    return true;

            if (route.Distance < GMapProviders.EmptyProvider.Projection.GetDistance(start, end))
                return true;

            if (GMapProviders.EmptyProvider.Projection.GetDistance(start, route.Points[0]) > .5)
                return true;

            if (GMapProviders.EmptyProvider.Projection.GetDistance(end, route.Points[route.Points.Count - 1]) > .5)
                return true;

            return false;
        }
        /// <summary>
        /// Plain Euclidean distance in degrees, treating latitude and longitude as flat axes. It is
        /// used for relative comparisons and the 0.1 threshold, not as a distance in metres.
        /// </summary>
        private double GetNormalDistance(PointLatLng p1, PointLatLng p2)
        {
            return Math.Sqrt((p1.Lat - p2.Lat) * (p1.Lat - p2.Lat) + (p1.Lng - p2.Lng) * (p1.Lng - p2.Lng));
        }

        #endregion

        #region Database methods

        /// <summary>
        /// Find Route in DataBase
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        private GISRoute FindRouteInDB(GISLocation start, GISLocation end)
        {
            // Loads the first Routes row for the two location ids, counts its waypoints to size an
            // array, reads them ordered by RoutePos, and builds the point list as start,
            // waypoints, end. A route with three stored waypoints yields five points. Any database
            // error is swallowed and yields null, which GetRoute treats as a miss.
            GISRoute res = null;

            DbConnection con = null;
            try
            {
                con = MapGlobals.GetConnection();
                con.Open();
                var cmd = con.CreateCommand();
                cmd.CommandText = string.Format("SELECT Id, Distance FROM Routes WHERE StartId = {0} AND EndId = {1}", start.Id, end.Id);
                var r = cmd.ExecuteReader();
                if (r.Read())
                {
                    res = new GISRoute() { Id = r.GetInt32(0), Distance = r.GetInt32(1), Start = start, End = end, StartId = start.Id, EndId = end.Id };
                    var getCount = con.CreateCommand();
                    getCount.CommandText = string.Format("SELECT count(1) FROM WayPoints WHERE RouteId = {0}", res.Id);
                    int count = DBHelper.GetScalarValueInt32(getCount);

                    var getWayPoints = con.CreateCommand();
                    getWayPoints.CommandText = string.Format("SELECT Latitude, Longitude FROM WayPoints WHERE RouteId = {0} ORDER BY RoutePos", res.Id);
                    var wr = getWayPoints.ExecuteReader();
                    // PointLatLng is a struct, so writing Lat and Lng through the array index
                    // updates the elements in place. The array is sized from the count query run
                    // just before.
                    PointLatLng[] wayPoints = new PointLatLng[count];
                    var routePoints = new List<PointLatLng>(count + 2);
                    routePoints.Add(start.GetPoint());
                    int index = 0;
                    while (wr.Read())
                    {
                        wayPoints[index].Lat = DBHelper.GetInt64(wr.GetValue(0)) / 10000000.0;
                        wayPoints[index++].Lng = DBHelper.GetInt64(wr.GetValue(1)) / 10000000.0;
                    }
                    routePoints.AddRange(wayPoints);
                    routePoints.Add(end.GetPoint());

                    res.SetPoints(routePoints);
                }
            }
            catch
            {
            }
            finally
            {
                if (con != null)
                    con.Close();
            }
            return res;
        }

        /// <summary>
        /// Find a location in the database or returns null
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        private GISLocation FindLocationInDB(string address)
        {
            // Matches the address text exactly through a parameter and reads the lowest Id. Only
            // the first row read is used, whatever DBHelper.AppendNEntries adds to the query.
            // Errors give null, so callers fall through to geocoding.
            GISLocation loc = null;
            DbConnection con = null;
            try
            {
                con = MapGlobals.GetConnection();
                con.Open();
                var cmd = con.CreateCommand();
                string command = DBHelper.AppendNEntries("SELECT Id, Latitude, Longitude, Address FROM Locations WHERE Address = @address ORDER BY Id", 1);
                cmd.CommandText = command;
                var addressParam = cmd.CreateParameter();
                addressParam.ParameterName = "@address";
                addressParam.Value = address;
                cmd.Parameters.Add(addressParam);
                loc = GetLocationFromDB(cmd);
            }
            catch
            {
            }
            finally
            {
                if (con != null)
                    con.Close();
            }
            return loc;
        }

        /// <summary>
        /// Looks up a location by the exact fixed-point integers, so a point that differs by one
        /// unit in the seventh decimal misses.
        /// </summary>
        private GISLocation FindLocationInDB(long longitude, long latitude)
        {
            GISLocation loc = null;
            
            DbConnection con = null;
            try
            {
                            
                            con = MapGlobals.GetConnection();
                            con.Open();
                            var cmd = con.CreateCommand();
                            cmd.CommandText = DBHelper.AppendNEntries(string.Format("SELECT Id, Latitude, Longitude, Address FROM Locations WHERE Longitude = {0} AND Latitude = {1} ORDER BY Id", longitude, latitude),1);
                            loc = GetLocationFromDB(cmd);
            }
            catch
            {
            }
            finally{
                if (con != null)
                    con.Close();
            }
            return loc;
        }
        /// <summary>
        /// Returns null both when no row has this id and when the query fails.
        /// </summary>
        private GISLocation FindLocationInDB(int locationId)
        {
            GISLocation loc = null;
            DbConnection con = null;
            try
            {
                con = MapGlobals.GetConnection();
                con.Open();
                var cmd = con.CreateCommand();
                cmd.CommandText = DBHelper.AppendNEntries(string.Format("SELECT Id, Latitude, Longitude, Address FROM Locations WHERE Id = {0}", locationId), 1);
                loc = GetLocationFromDB(cmd);                            
            }
            catch
            {
            }
            finally
            {
                if (con != null)
                    con.Close();
            }
            return loc;
        }
        /// <summary>
        /// Reads only the first row. Coordinates stay in the stored fixed-point form, and
        /// GISLocation is expected to convert them when GetPoint is called.
        /// </summary>
        private GISLocation GetLocationFromDB(DbCommand cmd)
        {
            GISLocation loc = null;
            var r = cmd.ExecuteReader();
            if (r.Read())
            {
                loc = new GISLocation()
                {
                    Id = r.GetInt32(0),
                    Latitude = DBHelper.GetInt64(r.GetValue(1)),
                    Longitude = DBHelper.GetInt64(r.GetValue(2)),
                    Address = r.GetString(3)
                };
            }
            return loc;
        }

        /// <summary>
        /// Save the location to the database
        /// </summary>
        /// <param name="loc"></param>
        /// <returns></returns>
        private bool SaveLocation(GISLocation loc)
        {
            // Inserts the location and then reads its Id back by exact coordinates within the same
            // transaction, assigning it to loc.Id before commit. The address is bound as a
            // parameter, with null stored as an empty string. Any failure returns false without
            // throwing.
            DbConnection con = null;
            try
            {
                con = MapGlobals.GetConnection();
                con.Open();
                DbTransaction t = con.BeginTransaction();
                DbCommand cmd = con.CreateCommand();
                string query = string.Format("INSERT INTO Locations (Latitude,Longitude,Address) VALUES({0},{1},@address)", loc.Latitude, loc.Longitude);
                cmd.CommandText = query;
                var addressParam = cmd.CreateParameter();
                addressParam.ParameterName = "@address";
                addressParam.Value = loc.Address ?? string.Empty;
                cmd.Parameters.Add(addressParam);
                cmd.Transaction = t;

                //if no exception is thrown, we can assume that the query has been executed
                cmd.ExecuteNonQuery();

                // The Id is found by coordinates rather than by a last-insert function. If several
                // rows share these coordinates, the row returned depends on DBHelper.
                var getId = con.CreateCommand();
                string scalarCmd = DBHelper.AppendNEntries(string.Format("SELECT Id FROM Locations WHERE Latitude= {0} and Longitude = {1}", loc.Latitude, loc.Longitude),1);
                getId.CommandText = scalarCmd;             
                getId.Transaction = t;
                loc.Id = DBHelper.GetScalarValueInt32(getId);

                t.Commit();
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (con != null)
                    con.Close();
            }
            return true;
        }

        /// <summary>
        /// Save the route to the database.
        /// </summary>
        /// <param name="route"></param>
        /// <returns></returns>
        private bool SaveRoute(GISRoute route)
        {
            // Inserts the route row with the current local time as insertiondate, reads its Id
            // back by StartId and EndId, and inserts one WayPoints row per waypoint with that Id.
            // All of this happens in one transaction, so a failure leaves none of it committed and
            // returns false.
            DbConnection con = null;
            try
            {
                con = MapGlobals.GetConnection();
                con.Open();
                DbTransaction t = con.BeginTransaction();
                DbCommand cmd = con.CreateCommand();
                string query = string.Format("INSERT INTO Routes (startid,endid,distance,insertiondate) VALUES({0},{1},{2},'{3}')", route.StartId, route.EndId, route.Distance,DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                cmd.CommandText = query;
                cmd.Transaction = t;

                //if no exception is thrown, we can assume that the query has been executed
                cmd.ExecuteNonQuery();

                var getId = con.CreateCommand();
                string scalarCmd = DBHelper.AppendNEntries(string.Format("SELECT Id FROM Routes WHERE StartId = {0} and EndId = {1}", route.StartId, route.EndId),1);
                getId.CommandText = scalarCmd;
                
                getId.Transaction = t;
                route.Id = DBHelper.GetScalarValueInt32(getId);

                foreach (GISWayPoint p in route.WayPoints)
                {
                    var insertWayPoint = con.CreateCommand();
                    insertWayPoint.Transaction = t;
                    insertWayPoint.CommandText = string.Format("INSERT INTO WayPoints (RoutePos,Latitude,Longitude,RouteId) VALUES ({0},{1},{2},{3})", p.RoutePos, p.Latitude, p.Longitude, route.Id);
                    insertWayPoint.ExecuteNonQuery();
                }

                t.Commit();
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (con != null)
                    con.Close();
            }
            return true;
        }
        /// <summary>
        /// Remove a route from the Database
        /// </summary>
        /// <param name="route"></param>
        /// <returns></returns>
        private bool RemoveRoute(GISRoute route)
        {
            // Deletes the waypoints before the route row, inside one transaction, so a failure
            // commits neither delete. GetRoute ignores the boolean result and fetches a new route
            // either way.
            DbConnection con = null;
            try
            {
                con = MapGlobals.GetConnection();
                con.Open();
                DbTransaction t = con.BeginTransaction();

                DbCommand cmd = con.CreateCommand();
                cmd.CommandText = string.Format("DELETE FROM WayPoints WHERE RouteId = {0}", route.Id);
                cmd.Transaction = t;
                
                cmd.ExecuteNonQuery();

                DbCommand cmd2 = con.CreateCommand();
                cmd2.CommandText = string.Format("DELETE FROM Routes WHERE Id = {0}", route.Id);
                cmd2.Transaction = t;
                //if no exception is thrown, we can assume that the queries have been executed
                cmd2.ExecuteNonQuery();

                t.Commit();
            }
            catch (Exception)
            {
                
                return false;
            }
            finally
            {
                if (con != null)
                    con.Close();
            }
            return true;
        }
        /// <summary>
        /// Returns the distinct last stored waypoints of routes ending at this location, in
        /// degrees. Unlike GetAlternativeStartPoints, a database error returns null rather than an
        /// empty list.
        /// </summary>
        private List<PointLatLng> GetAlternativeEndPoints(GISLocation loc)
        {
            var list = new List<PointLatLng>();
            string cmdString = String.Format(AllExistingLastWayPointsBeforeQuery, loc.Id);
            DbConnection con = null;
            try
            {
                con = MapGlobals.GetConnection();
                con.Open();
                var cmd = con.CreateCommand();
                cmd.CommandText = cmdString;
                var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    var values = new Object[2];
                    r.GetValues(values);
                    double latitude = DBHelper.GetInt64(values[0]) / 10000000.0;
                    double longitude = DBHelper.GetInt64(values[1]) / 10000000.0;
                    list.Add(new PointLatLng(latitude, longitude));
                }
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (con != null)
                    con.Close();
            }
            return list;
        }
        #endregion

    }
}
