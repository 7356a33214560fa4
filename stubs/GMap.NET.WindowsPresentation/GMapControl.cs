// Stand-in for GMap.NET.WindowsPresentation: the map control. A plain control that keeps the values
// the code sets on it; it draws no tiles, markers or routes, and does not zoom to fit.
using System;
using System.Collections.ObjectModel;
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
            new PropertyMetadata(12.0, (d, e) => ((GMapControl)d).OnMapZoomChanged?.Invoke()));

        private GMapProvider mMapProvider;

        public GMapControl()
        {
            Markers = new ObservableCollection<GMapMarker>();
            MinZoom = 2;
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
        public bool ShowCenter { get; set; }
        public string CacheLocation { get; set; }
        public Pen SelectionPen { get; set; }
        public RectLatLng SelectedArea { get; set; }
        public PointLatLng Position { get; set; }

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

        /// <summary>
        /// The point under a pixel of the control: degrees grow evenly from Position at its centre,
        /// 256 pixels spanning the world at zoom 0.
        /// </summary>
        public PointLatLng FromLocalToLatLng(int x, int y)
        {
            double degreesPerPixel = 360 / (256 * Math.Pow(2, Zoom));
            return new PointLatLng(Position.Lat - (y - ActualHeight / 2) * degreesPerPixel, Position.Lng + (x - ActualWidth / 2) * degreesPerPixel);
        }

        /// <summary>The view is not changed here: false.</summary>
        public bool SetZoomToFitRect(RectLatLng rect)
        {
            return false;
        }

        /// <summary>The view is not changed here: false.</summary>
        public bool ZoomAndCenterMarkers(int? zIndex)
        {
            return false;
        }
    }
}
