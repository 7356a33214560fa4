// Stand-in for DynamicDataDisplay (Microsoft.Research.DynamicDataDisplay): the chart control. A plain
// panel that lays its children over the whole chart; axes and their labels are not drawn.
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Charts.Navigation;
using Microsoft.Research.DynamicDataDisplay.Common;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class ChartPlotter : Border
    {
        private readonly PlotterPanel mPanel = new PlotterPanel();

        public ChartPlotter()
        {
            Viewport = new Viewport2D();
            Viewport.Changed += (s, e) => Redraw();
            Child = mPanel;
            mPanel.SizeChanged += (s, e) => Redraw();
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
        public CoordinateTransform Transform
        {
            get { return new CoordinateTransform(Visible, mPanel.RenderSize); }
        }

        /// <summary>The plotter an element has been added to, or null.</summary>
        internal static ChartPlotter Of(FrameworkElement element)
        {
            var panel = element.Parent as FrameworkElement;
            return panel == null ? null : panel.Parent as ChartPlotter;
        }

        private void Redraw()
        {
            foreach (UIElement child in mPanel.Children)
            {
                child.InvalidateMeasure();
                child.InvalidateVisual();
            }
        }

        /// <summary>Gives every child the plotter's whole area.</summary>
        private class PlotterPanel : Panel
        {
            protected override Size MeasureOverride(Size availableSize)
            {
                foreach (UIElement child in InternalChildren)
                    child.Measure(availableSize);
                return new Size(0, 0);
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                foreach (UIElement child in InternalChildren)
                    child.Arrange(new Rect(finalSize));
                return finalSize;
            }
        }
    }
}
