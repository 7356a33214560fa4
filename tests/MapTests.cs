/*
 * Checks two parts of the map code: how a Tour turns its shipments into segments to draw, and how
 * GISCore geocodes addresses and fetches routes, keeping both in a SQLite database. The segment
 * tests build tours in memory with the Stop helper and compare endpoints, amounts and the added
 * return shipment with resource strings. The GIS tests reach the database connection through
 * reflection on the MapGlobals type, empty the WayPoints, Routes and Locations tables in each
 * test's constructor, and count rows with plain SQL to see what GISCore stored. A static
 * constructor writes the route service address to the current user's registry before the first GIS
 * test runs.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using GMap.NET;
using Microsoft.Win32;
using Synoro.Products.TourPlanner.MapVisualization;
using Synoro.Products.TourPlanner.MapVisualization.Data;
using Synoro.Products.TourPlanner.MapVisualization.GIS;
using Xunit;
using MapResources = Synoro.Products.TourPlanner.MapVisualization.Properties.Resources;

namespace Synoro.Tests
{
    /// <summary>
    /// The tour data the map draws.
    /// </summary>
    public class MapTourTests
    {
        /// <summary>
        /// Arrival is 600 s before completion, so completion 1200 gives arrival 600; the distance
        /// is fixed at 10 km.
        /// </summary>
        private static Shipment Stop(string id, ShipmentType type, int amount, int locationId, string name, double completion)
        {
            return new Shipment { Id = id, Type = type, Amount = amount, LocationId = locationId, LocationName = name, RelativeArrivalDate = completion - 600, RelativeCompletionDate = completion, DistanceKM = 10m };
        }

        [Fact]
        public void Segments_RunFromDepotOverEachStopAndReturnThePickedUpGoods()
        {
            // The return leg starts at relative time 3000 s, so the last segment must start at
            // ReferenceDate plus 3000 s.
            var tour = new Tour(new DateTime(2026, 12, 14)) { StartLocationId = 1, StartLocationName = "Depot", EndLocationId = 1, EndLocationName = "Depot", ReturnDistanceKM = 12.5m, RelativeRetourStartingDate = 3000, RelativeArrivalDate = 4000, RelativeCompletionDate = 4500 };
            tour.Shipments.Add(Stop("S1", ShipmentType.Delivery, 5, 2, "Wels", 1200));
            tour.Shipments.Add(Stop("S2", ShipmentType.Pickup, 3, 3, "Steyr", 2400));

            // Expected shape: one segment per stop plus a return to the end location. The 3 units
            // picked up at Steyr come back as a delivery of 3 to the depot, and InitialWeight 5 is
            // the delivered amount loaded at the start, without the pickup.
            var segments = tour.Segments;

            Assert.Equal(new[] { "Depot", "Wels", "Steyr" }, segments.Select(s => s.From));
            Assert.Equal(new[] { "Wels", "Steyr", "Depot" }, segments.Select(s => s.To));
            Assert.Equal(new[] { 2, 3, 1 }, segments.Select(s => s.ToId));
            Assert.Equal(5, segments[0].DeliveryAmount);
            Assert.Equal(3, segments[1].PickupAmount);
            var ret = segments[2].Shipments.Single();
            // The return shipment's Id is the resource text formatted with the id of the pickup it
            // carries.
            Assert.Equal(string.Format(MapResources.ReturnTour_Text, "S2"), ret.Id);
            Assert.Equal(ShipmentType.Delivery, ret.Type);
            Assert.Equal(3, segments[2].DeliveryAmount);
            Assert.Equal(12.5m, segments[2].DistanceKM);
            Assert.Equal(tour.ReferenceDate.AddSeconds(3000), segments[2].StartingDate);
            Assert.Equal(5, tour.InitialWeight);
        }

        [Fact]
        public void Segments_GroupShipmentsOfOneStopAndReturnEmptyWithoutPickups()
        {
            // Two deliveries complete at 1200 and one at 1800, all at Wels; the expected counts 2,
            // 1, 1 group shipments that share a stop time, so the third makes a Wels to Wels
            // segment. With no pickups the return carries one shipment of amount 0.
            var tour = new Tour(new DateTime(2026, 12, 14)) { StartLocationId = 1, StartLocationName = "Depot", EndLocationId = 1, EndLocationName = "Depot" };
            tour.Shipments.Add(Stop("S1", ShipmentType.Delivery, 5, 2, "Wels", 1200));
            tour.Shipments.Add(Stop("S2", ShipmentType.Delivery, 2, 2, "Wels", 1200));
            tour.Shipments.Add(Stop("S3", ShipmentType.Delivery, 1, 2, "Wels", 1800));

            var segments = tour.Segments;

            Assert.Equal(new[] { 2, 1, 1 }, segments.Select(s => s.Shipments.Count));
            Assert.Equal(7, segments[0].DeliveryAmount);
            Assert.Equal("Wels", segments[1].From);
            var ret = segments[2].Shipments.Single();
            Assert.Equal(MapResources.EmptyReturn_Text, ret.Id);
            Assert.Equal(0, ret.Amount);
        }
    }

    /// <summary>
    /// Geocoding, routing and the route cache on the SQLite database beside the assembly, with the
    /// place list of the GMap stand-in. Each test starts on empty tables.
    /// </summary>
    public class MapGisTests
    {
        private const string Linz = "Hauptplatz 1, 4020 Linz";
        private const string Wels = "Stadtplatz 1, 4600 Wels";

        static MapGisTests()
        {
            // The local route server is looked for on this machine only.
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\synoro\Tour Planner"))
                key.SetValue("RouteServiceUrl", "http://127.0.0.1:10700/Routing/Routing.svc/");
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so each test begins on emptied tables.
        /// </summary>
        public MapGisTests()
        {
            Execute("DELETE FROM WayPoints; DELETE FROM Routes; DELETE FROM Locations");
        }

        /// <summary>
        /// Finds MapGlobals by name and invokes its static GetConnection with no arguments, then
        /// opens the connection; callers dispose it.
        /// </summary>
        private static DbConnection Connect()
        {
            var globals = typeof(GISCore).Assembly.GetType("Synoro.Products.TourPlanner.MapVisualization.MapGlobals");
            var con = (DbConnection)globals.GetMethod("GetConnection").Invoke(null, null);
            con.Open();
            return con;
        }

        /// <summary>
        /// Runs one command, which may hold several statements, with named parameters taken from
        /// the tuples; the connection is disposed afterwards.
        /// </summary>
        private static void Execute(string sql, params Tuple<string, object>[] values)
        {
            using (var con = Connect())
            {
                var cmd = con.CreateCommand();
                cmd.CommandText = sql;
                foreach (var value in values)
                {
                    var p = cmd.CreateParameter();
                    p.ParameterName = value.Item1;
                    p.Value = value.Item2;
                    cmd.Parameters.Add(p);
                }
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first column of the first row as a long.
        /// </summary>
        private static long Count(string sql)
        {
            using (var con = Connect())
            {
                var cmd = con.CreateCommand();
                cmd.CommandText = sql;
                return Convert.ToInt64(cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void GetLocation_GeocodesListedAddressesStoresThemAndFindsThemAgain()
        {
            var core = new GISCore("Tour Planner");

            // Two geocoded addresses give two Locations rows; looking up Linz again returns the
            // same Id and adds no row.
            var linz = core.GetLocation(Linz);
            var wels = core.GetLocation(Wels);

            Assert.True(linz.Success && wels.Success);
            Assert.Equal(2L, Count("SELECT COUNT(*) FROM Locations"));
            var again = core.GetLocation(Linz);
            Assert.Equal(linz.Result.Id, again.Result.Id);
            Assert.Equal(2L, Count("SELECT COUNT(*) FROM Locations"));
        }

        [Fact]
        public void GetLocation_ReportsEmptyAndUnknownAddressesAndRetriesWithoutPostalCode()
        {
            var core = new GISCore("Tour Planner");

            // An address of only whitespace is expected to fail with the empty-address message.
            Assert.Equal(MapResources.GISCore_Error_AddressEmpty, core.GetLocation("  ").ErrorMessage);
            var unknown = core.GetLocation("Nirgendwo 7, 9999 Atlantis");
            Assert.False(unknown.Success);
            Assert.Equal(MapResources.GISCore_Error_SearchstringNotFound, unknown.ErrorMessage);
            // A wrong postal code is dropped on the second try.
            var rephrased = core.GetLocation("Hauptplatz 1 4000 Linz");
            Assert.True(rephrased.Success);
            Assert.Equal(core.GetLocation(Linz).Result.GetPoint(), rephrased.Result.GetPoint());
        }

        [Fact]
        public void GetLocation_OfCoordinatesTakesNearestStreetAndItsAddress()
        {
            var core = new GISCore("Tour Planner");
            var linz = core.GetLocation(Linz).Result;

            // A point slightly off the Linz location is expected to snap back to it and take its
            // address. The row count is taken before the far lookup, so an unchanged count shows
            // that lookup stored nothing.
            var near = core.GetLocation(GISCore.ToCoordinateString(linz.DLatitude + 0.0006, linz.DLongitude + 0.0008));
            long saved = Count("SELECT COUNT(*) FROM Locations");
            var far = core.GetLocation(14.6, 48.4, false);

            Assert.True(near.Success);
            Assert.Equal(linz.GetPoint(), near.Result.GetPoint());
            Assert.StartsWith(Linz, near.Result.Address);
            // No street within reach: the point stays where it is, not saved.
            Assert.Equal(48.4, far.Result.DLatitude, 7);
            Assert.Equal(saved, Count("SELECT COUNT(*) FROM Locations"));
        }

        [Fact]
        public void GetRoute_IsStoredAndFoundAgain()
        {
            var core = new GISCore("Tour Planner");
            var linz = core.GetLocation(Linz).Result;
            var wels = core.GetLocation(Wels).Result;

            var first = core.GetRoute(linz, wels);
            // The second call is expected to come from the Routes table: same Id, distance and
            // point count, endpoints at the two locations, and one stored row.
            var cached = core.GetRoute(linz, wels);

            Assert.True(first.Success);
            Assert.True(cached.Success);
            Assert.Equal(first.Result.Id, cached.Result.Id);
            Assert.Equal(first.Result.Distance, cached.Result.Distance);
            Assert.Equal(first.Result.GetPoints().Count, cached.Result.GetPoints().Count);
            Assert.Equal(linz.GetPoint(), cached.Result.GetPoints().First());
            Assert.Equal(wels.GetPoint(), cached.Result.GetPoints().Last());
            Assert.Equal(1L, Count("SELECT COUNT(*) FROM Routes"));
        }

        [Fact]
        public void GetRoute_RefusesRequestsPastTheHourlyLimit()
        {
            var core = new GISCore("Tour Planner");
            var linz = core.GetLocation(Linz).Result;
            var wels = core.GetLocation(Wels).Result;
            // The time is taken before the rows are inserted, so the expected wait message can be
            // built from it.
            var time = DateTime.Now;
            string now = time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // The recursive query makes one fewer row than the hourly limit, all stamped now; the
            // next request fills the limit and the one after it is refused.
            Execute("WITH RECURSIVE n(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM n WHERE x < @count) " +
                    "INSERT INTO Routes (StartId, EndId, Distance, InsertionDate) SELECT 0, 0, 0, @now FROM n",
                    Tuple.Create<string, object>("@count", GISCore.MaxRouteRequestsPerHour - 1), Tuple.Create<string, object>("@now", now));

            var last = core.GetRoute(linz, wels);
            var refused = core.GetRoute(wels, linz);

            Assert.True(last.Success);
            Assert.False(refused.Success);
            Assert.StartsWith(string.Format(MapResources.GISCore_Error_TooManyRouteQueries, GISCore.MaxRouteRequestsPerHour), refused.ErrorMessage);
            // The oldest of the last 400 requests, one hour on.
            Assert.EndsWith(string.Format(MapResources.GISCore_Error_RouteRequestMinutesToWait, time.AddHours(1).ToString("HH:mm:ss")), refused.ErrorMessage);
        }

        [Fact]
        public void GetRoute_WithoutRouteTriesAlternativePointsAndReportsNoRoute()
        {
            var core = new GISCore("Tour Planner");
            var linz = core.GetLocation(Linz).Result;
            var wels = core.GetLocation(Wels).Result;
            var steyr = core.GetLocation("Stadtplatz 27, 4400 Steyr").Result;
            // Stored routes leaving Linz and reaching Wels give the alternative points.
            Assert.True(core.GetRoute(linz, steyr).Success && core.GetRoute(steyr, wels).Success);
            var globals = typeof(GISCore).Assembly.GetType("Synoro.Products.TourPlanner.MapVisualization.MapGlobals");
            var instance = globals.GetProperty("Instance").GetValue(null);
            var localProvider = globals.GetProperty("IsLocalRouteProviderEnabled");
            // The configuration change and the local provider switch, set through reflection, are
            // undone in finally so later tests see the earlier settings.
            core.UpdateConfig(core.Referer, 550, false);
            localProvider.SetValue(instance, true);
            try
            {
                // The local route server is not running, so no point pair gives a route.
                var res = core.GetRoute(linz, wels);

                Assert.False(res.Success);
                Assert.Equal(MapResources.GISCore_Error_NoRouteFound, res.ErrorMessage);
            }
            finally
            {
                localProvider.SetValue(instance, false);
                core.UpdateConfig(core.Referer, 0, false);
            }
        }

        [Fact]
        public void RunPendingMigrations_AddsInsertionDateToAnOldDatabase()
        {
            Execute("DROP TABLE Routes; CREATE TABLE Routes (id INTEGER PRIMARY KEY AUTOINCREMENT, StartId INTEGER, EndId INTEGER, Distance INTEGER)");

            MigrationExecutor.RunPendingMigrations();

            Assert.Equal(1L, Count("SELECT COUNT(*) FROM pragma_table_info('Routes') WHERE name = 'InsertionDate'"));
        }
    }
}
