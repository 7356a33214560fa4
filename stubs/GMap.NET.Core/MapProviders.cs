// Stand-in for GMap.NET.Core: map providers. OpenStreetMap geocodes against the place list Places.csv
// and routes along the great circle, as no map server is reachable here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace GMap.NET.MapProviders
{
    /// <summary>
    /// Base of all providers.
    /// </summary>
    public abstract class GMapProvider
    {
        /// <summary>Request timeout in milliseconds.</summary>
        public static int TimeoutMs = 5000;

        public string RefererUrl { get; set; }

        public virtual PureProjection Projection
        {
            get { return PureProjection.Sphere; }
        }
    }

    public static class GMapProviders
    {
        public static readonly EmptyProvider EmptyProvider = new EmptyProvider();
        public static readonly OpenStreetMapProvider OpenStreetMap = new OpenStreetMapProvider();
    }

    /// <summary>
    /// A provider without tiles, used for its projection.
    /// </summary>
    public class EmptyProvider : GMapProvider
    {
    }

    /// <summary>
    /// Geocoder and router. A query matches a listed place when each of its words is one of the place's
    /// words (street, postal code, city, country); of several matches the one with the fewest other words
    /// wins. Nothing found reports Unknow. Reverse geocoding gives the nearest listed place. A route runs
    /// along the great circle between its two points, with a point about every 10 km.
    /// </summary>
    public class OpenStreetMapProvider : GMapProvider, RoutingProvider, GeocodingProvider
    {
        private static readonly Lazy<List<Place>> sPlaces = new Lazy<List<Place>>(LoadPlaces);

        public PointLatLng? GetPoint(string keywords, out GeoCoderStatusCode status)
        {
            var words = Words(keywords);
            status = GeoCoderStatusCode.Unknow;
            if (words.Count == 0)
                return null;
            var best = sPlaces.Value.Where(p => words.All(w => p.Words.Contains(w)))
                .OrderBy(p => p.Words.Count(w => !words.Contains(w))).FirstOrDefault();
            if (best == null)
                return null;
            status = GeoCoderStatusCode.G_GEO_SUCCESS;
            return best.Point;
        }

        public Placemark? GetPlacemark(PointLatLng location, out GeoCoderStatusCode status)
        {
            var nearest = sPlaces.Value.OrderBy(p => Projection.GetDistance(location, p.Point)).FirstOrDefault();
            if (nearest == null)
            {
                status = GeoCoderStatusCode.Unknow;
                return null;
            }
            status = GeoCoderStatusCode.G_GEO_SUCCESS;
            return new Placemark
            {
                ThoroughfareName = nearest.Street,
                PostalCodeNumber = nearest.PostalCode,
                LocalityName = nearest.City,
                CountryName = nearest.Country
            };
        }

        public MapRoute GetRoute(PointLatLng start, PointLatLng end, bool avoidHighways, bool walkingMode, int Zoom)
        {
            double lat1 = PureProjection.ToRad(start.Lat), lng1 = PureProjection.ToRad(start.Lng);
            double lat2 = PureProjection.ToRad(end.Lat), lng2 = PureProjection.ToRad(end.Lng);
            double angle = Projection.GetDistance(start, end) / PureProjection.EarthRadiusKm;
            int legs = Math.Max(1, (int)Math.Ceiling(angle * PureProjection.EarthRadiusKm / 10.0));
            var points = new List<PointLatLng> { start };
            for (int i = 1; i < legs; i++)
            {
                // Spherical interpolation between the two unit vectors.
                double f = (double)i / legs;
                double a = Math.Sin((1 - f) * angle) / Math.Sin(angle), b = Math.Sin(f * angle) / Math.Sin(angle);
                double x = a * Math.Cos(lat1) * Math.Cos(lng1) + b * Math.Cos(lat2) * Math.Cos(lng2);
                double y = a * Math.Cos(lat1) * Math.Sin(lng1) + b * Math.Cos(lat2) * Math.Sin(lng2);
                double z = a * Math.Sin(lat1) + b * Math.Sin(lat2);
                points.Add(new PointLatLng(Math.Atan2(z, Math.Sqrt(x * x + y * y)) * 180 / Math.PI, Math.Atan2(y, x) * 180 / Math.PI));
            }
            points.Add(end);
            return new MapRoute(points, "");
        }

        private static HashSet<string> Words(string text)
        {
            return new HashSet<string>(Regex.Matches(text ?? "", @"[\p{L}\p{N}]+").Cast<Match>().Select(m => m.Value.ToLowerInvariant()));
        }

        private static List<Place> LoadPlaces()
        {
            var places = new List<Place>();
            using (var stream = typeof(OpenStreetMapProvider).Assembly.GetManifestResourceStream("GMap.NET.Places.csv"))
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var f = line.Split(';');
                    if (line.StartsWith("#") || f.Length < 6)
                        continue;
                    var place = new Place
                    {
                        Street = f[0], PostalCode = f[1], City = f[2], Country = f[3],
                        Point = new PointLatLng(double.Parse(f[4], CultureInfo.InvariantCulture), double.Parse(f[5], CultureInfo.InvariantCulture))
                    };
                    place.Words = Words(string.Join(" ", f, 0, 4));
                    places.Add(place);
                }
            }
            return places;
        }

        private class Place
        {
            public string Street, PostalCode, City, Country;
            public PointLatLng Point;
            public HashSet<string> Words;
        }
    }
}
