// Stand-in for DynamicDataDisplay (Microsoft.Research.DynamicDataDisplay): shapes placed in data
// coordinates on a ChartPlotter.
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    /// <summary>A horizontal line across the chart at a data y value.</summary>
    public class HorizontalLine : Shape
    {
        private readonly double mValue;

        public HorizontalLine(double value)
        {
            mValue = value;
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                var plotter = ChartPlotter.Of(this);
                if (plotter == null)
                    return Geometry.Empty;
                var t = plotter.Transform;
                double y = new Point(0, mValue).ViewportToScreen(t).Y;
                return new LineGeometry(new Point(0, y), new Point(t.Screen.Width, y));
            }
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Shapes
{
    /// <summary>A polygon whose points are in data coordinates.</summary>
    public class ViewportPolygon : Shape
    {
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register("Points", typeof(PointCollection),
            typeof(ViewportPolygon), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        public PointCollection Points
        {
            get { return (PointCollection)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        /// <summary>Redraws the shape, e.g. after the data it shows has moved.</summary>
        protected void UpdateUIRepresentation()
        {
            InvalidateMeasure();
            InvalidateVisual();
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                var plotter = ChartPlotter.Of(this);
                if (plotter == null || Points == null || Points.Count == 0)
                    return Geometry.Empty;
                var t = plotter.Transform;
                var screen = Points.Select(p => p.ViewportToScreen(t)).ToList();
                var figure = new PathFigure(screen[0], screen.Skip(1).Select(p => (PathSegment)new LineSegment(p, true)), true);
                return new PathGeometry(new[] { figure });
            }
        }
    }
}
