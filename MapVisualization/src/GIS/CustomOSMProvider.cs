using System;
using System.Linq;

namespace GMap.NET.MapProviders
{
    /// <summary>
    /// The product's own OpenStreetMap provider: the second router, and the snap of a point to the
    /// nearest street, which is the geocoded point of the point's reverse-geocoded address when it
    /// lies within MaxStreetDistance.
    /// </summary>
    public class CustomOSMProvider : OpenStreetMapProvider
    {
        /// <summary>
        /// Furthest distance [km] a point is moved to its street.
        /// </summary>
        public const double MaxStreetDistance = 0.5;

        public static readonly CustomOSMProvider Instance = new CustomOSMProvider();

        private CustomOSMProvider()
        {
        }

        /// <summary>
        /// Returns the point itself when no street is found near it.
        /// </summary>
        public PointLatLng GetNearestStreet(PointLatLng point)
        {
            GeoCoderStatusCode status;
            var placemark = GetPlacemark(point, out status);
            if (status == GeoCoderStatusCode.G_GEO_SUCCESS && placemark != null)
            {
                var street = GetPoint(placemark.Value.ToAddress(), out status);
                if (status == GeoCoderStatusCode.G_GEO_SUCCESS && street != null && Projection.GetDistance(point, street.Value) <= MaxStreetDistance)
                    return street.Value;
            }
            return point;
        }
    }

    /// <summary>
    /// The map provider whose tiles the map shows.
    /// </summary>
    public class CustomOSMMapProvider : OpenStreetMapProvider
    {
        public static readonly CustomOSMMapProvider Instance = new CustomOSMMapProvider();

        private CustomOSMMapProvider()
        {
        }
    }

    public static class PlacemarkExtensions
    {
        /// <summary>
        /// Joins the placemark's parts into one address line, e.g. "Hauptplatz 1, 4020 Linz,
        /// Österreich"; empty parts are left out.
        /// </summary>
        public static string ToAddress(this Placemark placemark)
        {
            var town = string.Join(" ", new[] { placemark.PostalCodeNumber, placemark.LocalityName }.Where(x => !string.IsNullOrWhiteSpace(x)));
            return string.Join(", ", new[] { placemark.ThoroughfareName, town, placemark.CountryName }.Where(x => !string.IsNullOrWhiteSpace(x)));
        }
    }
}
