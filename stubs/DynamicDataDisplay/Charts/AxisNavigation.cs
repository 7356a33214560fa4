// Stand-in for DynamicDataDisplay (Microsoft.Research.DynamicDataDisplay): dragging along an axis.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Microsoft.Research.DynamicDataDisplay.Charts.Navigation
{
    /// <summary>
    /// Records a left-button drag over the chart for subclasses: whether the button is held, where it
    /// went down (screen) and that point in data coordinates.
    /// </summary>
    public class AxisNavigation : FrameworkElement
    {
        protected bool lmbPressed;
        protected Point dragStart;

        public AxisNavigation()
        {
        }

        public AxisNavigation(Orientation orientation)
        {
            Orientation = orientation;
        }

        public Orientation Orientation { get; set; }

        protected Point LmbInitialPosition { get; private set; }

        protected ChartPlotter Plotter2D { get { return ChartPlotter.Of(this); } }

        protected CoordinateTransform Transform { get { return Plotter2D.Transform; } }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            LmbInitialPosition = e.GetPosition(this);
            dragStart = LmbInitialPosition.ScreenToViewport(Transform);
            lmbPressed = true;
            CaptureMouse();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            lmbPressed = false;
            ReleaseMouseCapture();
            Cursor = Cursors.Arrow;
        }
    }
}
