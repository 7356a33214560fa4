// Stand-in for GMap.NET.WindowsPresentation: the map control. A plain canvas that places its markers by
// the Web Mercator projection around Position at the current Zoom; it draws no map tiles.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GMap.NET.MapProviders;

namespace GMap.NET.WindowsPresentation
{
    public enum ScaleModes
    {
        Integer,
        ScaleDown,
        Dynamic
    }

    public delegate void MapTypeChanged(GMapProvider type);

    public delegate void MapZoomChanged();

    public class GMapControl : Canvas
    {
        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom", typeof(double), typeof(GMapControl),
            new PropertyMetadata(12.0, (d, e) => ((GMapControl)d).OnZoomChanged()));

        private PointLatLng mPosition;
        private GMapProvider mMapProvider;

        public GMapControl()
        {
            Markers = new ObservableCollection<GMapMarker>();
            Markers.CollectionChanged += (s, e) => Arrange();
            MinZoom = 2;
            MaxZoom = 19;
            ClipToBounds = true;
            SizeChanged += (s, e) => Arrange();
        }

        public event MapTypeChanged OnMapTypeChanged;
        public event MapZoomChanged OnMapZoomChanged;

        public GMaps Manager
        {
            get { return GMaps.Instance; }
        }

        public ObservableCollection<GMapMarker> Markers { get; private set; }
        public ScaleModes ScaleMode { get; set; }
        public int MinZoom { get; set; }
        public int MaxZoom { get; set; }
        public bool ShowCenter { get; set; }
        public string CacheLocation { get; set; }
        public Pen SelectionPen { get; set; }
        public RectLatLng SelectedArea { get; set; }

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public GMapProvider MapProvider
        {
            get { return mMapProvider; }
            set
            {
                mMapProvider = value;
                OnMapTypeChanged?.Invoke(value);
            }
        }

        public PointLatLng Position
        {
            get { return mPosition; }
            set { mPosition = value; Arrange(); }
        }

        private double WorldSize
        {
            get { return 256 * Math.Pow(2, Zoom); }
        }

        public Point FromLatLngToLocal(PointLatLng p)
        {
            return new Point(ProjectX(p.Lng) - ProjectX(Position.Lng) + ActualWidth / 2, ProjectY(p.Lat) - ProjectY(Position.Lat) + ActualHeight / 2);
        }

        public PointLatLng FromLocalToLatLng(int x, int y)
        {
            double wx = x - ActualWidth / 2 + ProjectX(Position.Lng);
            double wy = y - ActualHeight / 2 + ProjectY(Position.Lat);
            double lng = wx / WorldSize * 360 - 180;
            double lat = Math.Atan(Math.Sinh(Math.PI * (1 - 2 * wy / WorldSize))) * 180 / Math.PI;
            return new PointLatLng(lat, lng);
        }

        /// <summary>
        /// Centres the rectangle and takes the largest zoom at which it fits.
        /// </summary>
        public bool SetZoomToFitRect(RectLatLng rect)
        {
            mPosition = rect.LocationMiddle;
            double zoom = MaxZoom;
            while (zoom > MinZoom && ActualWidth > 0 && ActualHeight > 0 &&
                   (Span(rect.Lng, rect.Lng + rect.WidthLng, zoom, true) > ActualWidth || Span(rect.Lat - rect.HeightLat, rect.Lat, zoom, false) > ActualHeight))
                zoom--;
            Zoom = zoom;
            Arrange();
            return true;
        }

        /// <summary>
        /// Fits all markers with a position into the view; false when there are none.
        /// </summary>
        public bool ZoomAndCenterMarkers(int? zIndex)
        {
            var points = Markers.Where(m => !zIndex.HasValue || m.ZIndex == zIndex.Value).Select(m => m.Position).Where(p => !p.IsEmpty).ToList();
            if (points.Count == 0)
                return false;
            double top = points.Max(p => p.Lat), left = points.Min(p => p.Lng);
            return SetZoomToFitRect(new RectLatLng(top, left, points.Max(p => p.Lng) - left, top - points.Min(p => p.Lat)));
        }

        internal void Arrange()
        {
            Children.Clear();
            foreach (var marker in Markers.OrderBy(m => m.ZIndex))
            {
                marker.Map = this;
                if (marker.Shape == null || marker.Shape is FrameworkElement && ((FrameworkElement)marker.Shape).Parent != null)
                    continue;
                var local = FromLatLngToLocal(marker.Position);
                SetLeft(marker.Shape, local.X + marker.Offset.X);
                SetTop(marker.Shape, local.Y + marker.Offset.Y);
                Children.Add(marker.Shape);
            }
        }

        private void OnZoomChanged()
        {
            OnMapZoomChanged?.Invoke();
            Arrange();
        }

        private double ProjectX(double lng)
        {
            return (lng + 180) / 360 * WorldSize;
        }

        private double ProjectY(double lat)
        {
            double sin = Math.Sin(Math.Max(-85.05, Math.Min(85.05, lat)) * Math.PI / 180);
            return (0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * WorldSize;
        }

        private double Span(double from, double to, double zoom, bool isLng)
        {
            double size = 256 * Math.Pow(2, zoom);
            if (isLng)
                return (to - from) / 360 * size;
            Func<double, double> y = lat => { double s = Math.Sin(lat * Math.PI / 180); return Math.Log((1 + s) / (1 - s)) / (4 * Math.PI) * size; };
            return y(to) - y(from);
        }
    }
}
