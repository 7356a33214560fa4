// Stand-in for GMap.NET.Core: geographic points and rectangles.
using System;
using System.Globalization;

namespace GMap.NET
{
    /// <summary>
    /// A point in degrees. The default value (0, 0) counts as empty.
    /// </summary>
    public struct PointLatLng
    {
        public static readonly PointLatLng Empty = new PointLatLng();

        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }

        public double Lat { get; set; }
        public double Lng { get; set; }

        public bool IsEmpty
        {
            get { return Lat == 0 && Lng == 0; }
        }

        public static bool operator ==(PointLatLng a, PointLatLng b)
        {
            return a.Lat == b.Lat && a.Lng == b.Lng;
        }

        public static bool operator !=(PointLatLng a, PointLatLng b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is PointLatLng && this == (PointLatLng)obj;
        }

        public override int GetHashCode()
        {
            return Lat.GetHashCode() ^ Lng.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{{Lat={0}, Lng={1}}}", Lat, Lng);
        }
    }

    /// <summary>
    /// A rectangle given by its top-left corner, its width in longitude and its height in latitude.
    /// It is only handed back to the map control, which does not zoom to it, so nothing of it is kept.
    /// </summary>
    public struct RectLatLng
    {
        public static readonly RectLatLng Empty = new RectLatLng();

        public RectLatLng(double lat, double lng, double widthLng, double heightLat)
        {
        }
    }
}
