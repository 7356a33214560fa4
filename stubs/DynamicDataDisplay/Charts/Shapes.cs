// Stand-in for DynamicDataDisplay (Microsoft.Research.DynamicDataDisplay): shapes placed in data
// coordinates on a ChartPlotter. They are not drawn: their geometry is empty.
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    /// <summary>A horizontal line across the chart at a data y value.</summary>
    public class HorizontalLine : Shape
    {
        public HorizontalLine(double value)
        {
        }

        protected override Geometry DefiningGeometry
        {
            get { return Geometry.Empty; }
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Shapes
{
    /// <summary>A polygon whose points are in data coordinates.</summary>
    public class ViewportPolygon : Shape
    {
        public PointCollection Points { get; set; }

        /// <summary>Nothing is drawn, so there is nothing to redraw.</summary>
        protected void UpdateUIRepresentation()
        {
        }

        protected override Geometry DefiningGeometry
        {
            get { return Geometry.Empty; }
        }
    }
}
