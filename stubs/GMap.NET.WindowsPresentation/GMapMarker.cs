// Stand-in for GMap.NET.WindowsPresentation: markers and routes drawn on the map control.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GMap.NET.WindowsPresentation
{
    /// <summary>
    /// A shape placed at a geographic position; Offset shifts the shape from that position in pixels.
    /// </summary>
    public class GMapMarker : INotifyPropertyChanged
    {
        private PointLatLng mPosition;
        private UIElement mShape;

        public GMapMarker(PointLatLng pos)
        {
            mPosition = pos;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public GMapControl Map { get; internal set; }

        public PointLatLng Position
        {
            get { return mPosition; }
            set { mPosition = value; OnPropertyChanged("Position"); }
        }

        public UIElement Shape
        {
            get { return mShape; }
            set { mShape = value; OnPropertyChanged("Shape"); }
        }

        public Point Offset { get; set; }

        public int ZIndex { get; set; }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            if (Map != null && (name == "Shape" || name == "Position"))
                Map.Arrange();
        }
    }

    /// <summary>
    /// A polyline through Points; RegenerateShape draws it as a Path, relative to its first point.
    /// </summary>
    public class GMapRoute : GMapMarker
    {
        public GMapRoute(IEnumerable<PointLatLng> points)
            : base(points.FirstOrDefault())
        {
            Points = new List<PointLatLng>(points);
        }

        public List<PointLatLng> Points { get; private set; }

        public virtual void RegenerateShape(GMapControl map)
        {
            if (Points.Count > 0)
                Position = Points[0];
            var origin = map.FromLatLngToLocal(Position);
            var figure = new PathFigure { StartPoint = new Point(0, 0) };
            foreach (var p in Points.Skip(1))
            {
                var local = map.FromLatLngToLocal(p);
                figure.Segments.Add(new LineSegment(new Point(local.X - origin.X, local.Y - origin.Y), true));
            }
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            Shape = new Path { Data = geometry, StrokeThickness = 3, Stroke = Brushes.Blue };
        }
    }
}
