// Stand-in for DynamicDataDisplay (Microsoft.Research.DynamicDataDisplay): a rectangle in data coordinates.
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// A rectangle in data coordinates. Setting XMin or YMin moves that edge only; the opposite edge stays.
    /// </summary>
    public struct DataRect
    {
        /// <summary>The empty rectangle: all edges are NaN.</summary>
        public static readonly DataRect Empty = new DataRect { XMin = double.NaN, YMin = double.NaN, XMax = double.NaN, YMax = double.NaN };

        public DataRect(Point point1, Point point2) : this()
        {
            XMin = System.Math.Min(point1.X, point2.X);
            XMax = System.Math.Max(point1.X, point2.X);
            YMin = System.Math.Min(point1.Y, point2.Y);
            YMax = System.Math.Max(point1.Y, point2.Y);
        }

        public double XMin { get; set; }
        public double YMin { get; set; }
        public double XMax { get; set; }
        public double YMax { get; set; }
        internal double Width { get { return XMax - XMin; } }
        internal double Height { get { return YMax - YMin; } }

        public static bool operator ==(DataRect a, DataRect b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(DataRect a, DataRect b)
        {
            return !a.Equals(b);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DataRect))
                return false;
            var o = (DataRect)obj;
            return XMin.Equals(o.XMin) && YMin.Equals(o.YMin) && XMax.Equals(o.XMax) && YMax.Equals(o.YMax);
        }

        public override int GetHashCode()
        {
            return XMin.GetHashCode() ^ YMin.GetHashCode() ^ XMax.GetHashCode() ^ YMax.GetHashCode();
        }
    }
}
