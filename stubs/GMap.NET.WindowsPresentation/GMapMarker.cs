// Stand-in for GMap.NET.WindowsPresentation: markers and routes of the map control. They keep their
// position, shape and points; nothing is drawn.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;

namespace GMap.NET.WindowsPresentation
{
    /// <summary>
    /// A shape placed at a geographic position; Offset shifts the shape from that position in pixels.
    /// </summary>
    public class GMapMarker : INotifyPropertyChanged
    {
        private PointLatLng mPosition;

        public GMapMarker(PointLatLng pos)
        {
            mPosition = pos;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public PointLatLng Position
        {
            get { return mPosition; }
            set { mPosition = value; OnPropertyChanged("Position"); }
        }

        public UIElement Shape { get; set; }

        public Point Offset { get; set; }

        public int ZIndex { get; set; }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// A polyline through Points; RegenerateShape gives it an empty Path, as its geometry is not drawn here.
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
            Shape = new Path();
        }
    }
}
