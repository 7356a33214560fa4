// Stand-in for DynamicDataDisplay (Microsoft.Research.DynamicDataDisplay): the chart control. A plain
// border over a grid holding its children; the chart, its axes and its shapes are not drawn.
using System.Windows;
using System.Windows.Controls;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Charts.Navigation;
using Microsoft.Research.DynamicDataDisplay.Common;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class ChartPlotter : Border
    {
        private readonly Grid mPanel = new Grid();

        public ChartPlotter()
        {
            Viewport = new Viewport2D();
            Child = mPanel;
            DefaultContextMenu = new FrameworkElement();
            MouseNavigation = new FrameworkElement();
            KeyboardNavigation = new FrameworkElement();
            HorizontalAxisNavigation = new AxisNavigation(Orientation.Horizontal);
            Children.Add(DefaultContextMenu);
            Children.Add(MouseNavigation);
            Children.Add(KeyboardNavigation);
            Children.Add(HorizontalAxisNavigation);
        }

        public UIElementCollection Children { get { return mPanel.Children; } }

        public Viewport2D Viewport { get; private set; }

        public DataRect Visible
        {
            get { return Viewport.Visible; }
            set { Viewport.Visible = value; }
        }

        public AxisBase MainHorizontalAxis { get; set; }

        public AxisBase MainVerticalAxis { get; set; }

        public FrameworkElement DefaultContextMenu { get; private set; }

        public FrameworkElement MouseNavigation { get; private set; }

        public FrameworkElement KeyboardNavigation { get; private set; }

        public AxisNavigation HorizontalAxisNavigation { get; set; }

        /// <summary>The mapping of the visible rectangle onto the chart's area.</summary>
        internal CoordinateTransform Transform
        {
            get { return new CoordinateTransform(Visible, mPanel.RenderSize); }
        }

        /// <summary>The plotter an element has been added to, or null.</summary>
        internal static ChartPlotter Of(FrameworkElement element)
        {
            var panel = element.Parent as FrameworkElement;
            return panel == null ? null : panel.Parent as ChartPlotter;
        }
    }
}
