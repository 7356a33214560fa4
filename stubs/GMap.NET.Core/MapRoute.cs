// Stand-in for GMap.NET.Core: routes, placemarks, provider interfaces and the distance on the sphere.
using System;
using System.Collections.Generic;

namespace GMap.NET
{
    /// <summary>
    /// A route as a polyline. Distance is its length in km, summed over the legs between its points.
    /// </summary>
    public class MapRoute
    {
        public MapRoute(IEnumerable<PointLatLng> points, string name)
        {
            Points = new List<PointLatLng>(points);
        }

        public List<PointLatLng> Points { get; private set; }

        public double Distance
        {
            get
            {
                double distance = 0;
                for (int i = 1; i < Points.Count; i++)
                {
                    distance += PureProjection.Sphere.GetDistance(Points[i - 1], Points[i]);
                }
                return distance;
            }
        }
    }

    /// <summary>
    /// The address parts a geocoder reports for a point. Address holds a full text when the source has one.
    /// </summary>
    public struct Placemark
    {
        public string Address { get; set; }
        public string ThoroughfareName { get; set; }
        public string PostalCodeNumber { get; set; }
        public string LocalityName { get; set; }
        public string CountryName { get; set; }
    }

    public enum GeoCoderStatusCode
    {
        Unknow,
        G_GEO_SUCCESS,
        G_GEO_SERVER_ERROR,
        G_GEO_UNKNOWN_ADDRESS,
        G_GEO_UNAVAILABLE_ADDRESS,
        G_GEO_BAD_KEY,
        G_GEO_TOO_MANY_QUERIES
    }

    public interface RoutingProvider
    {
        MapRoute GetRoute(PointLatLng start, PointLatLng end, bool avoidHighways, bool walkingMode, int Zoom);
    }

    public interface GeocodingProvider
    {
        PointLatLng? GetPoint(string keywords, out GeoCoderStatusCode status);
        Placemark? GetPlacemark(PointLatLng location, out GeoCoderStatusCode status);
    }

    /// <summary>
    /// Distances on a sphere of the earth's mean radius.
    /// </summary>
    public class PureProjection
    {
        internal static readonly PureProjection Sphere = new PureProjection();

        /// <summary>Mean earth radius in km.</summary>
        internal const double EarthRadiusKm = 6371.0;

        /// <summary>
        /// Great-circle distance in km (haversine formula).
        /// </summary>
        public double GetDistance(PointLatLng p1, PointLatLng p2)
        {
            double lat1 = ToRad(p1.Lat), lat2 = ToRad(p2.Lat);
            double dLat = lat2 - lat1, dLng = ToRad(p2.Lng - p1.Lng);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        internal static double ToRad(double deg)
        {
            return deg * Math.PI / 180.0;
        }
    }
}
