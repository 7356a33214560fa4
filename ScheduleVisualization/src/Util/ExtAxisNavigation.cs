/*
 * Axis-drag navigation for a DynamicDataDisplay plotter. It shifts the visible viewport as the
 * pointer moves along the axis and announces every shift with a bubbling routed event. Mouse-wheel
 * input over the axis is swallowed rather than passed to the base navigation.
 */
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts.Navigation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Synoro.OptimizationSuite.Visualization.Util
{
    class ExtAxisNavigation : AxisNavigation
    {
        /// <summary>
        /// Raised after each drag step that updates the viewport, so ancestors can follow the new
        /// visible range.
        /// </summary>
        public static readonly RoutedEvent SelectedRangeChangedEvent = EventManager.RegisterRoutedEvent("SelectedRangeChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExtAxisNavigation));

        /// <summary>
        /// Subscribers attach to SelectedRangeChangedEvent through this accessor pair.
        /// </summary>
        public event RoutedEventHandler SelectedJobChanged
        {
            add { AddHandler(SelectedRangeChangedEvent, value); }
            remove { RemoveHandler(SelectedRangeChangedEvent, value); }
        }

        public ExtAxisNavigation()
        { }

        public ExtAxisNavigation(Orientation orientation)
            : base(orientation)
        { }

        /// <summary>
        /// Acts only while the inherited lmbPressed flag is set. The pointer is converted to
        /// viewport coordinates and compared with the inherited dragStart point; for example,
        /// dragStart.X 10 and a pointer at 12 give a delta of 2, so XMin drops by 2.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (lmbPressed)
            {
                Point p = e.GetPosition(this).ScreenToViewport(Transform);
                DataRect rect = Plotter2D.Viewport.Visible;

                double delta;

                if (Orientation == Orientation.Horizontal)
                {
                    delta = (p - dragStart).X;
                    rect.XMin -= delta;
                }
                else
                {
                    delta = (p - dragStart).Y;
                    rect.YMin -= delta;
                }

                // The scroll cursor appears only once the pointer has moved away from its initial
                // press position.
                if (e.GetPosition(this) != LmbInitialPosition)
                {
                    this.Cursor = Orientation == Orientation.Horizontal ? Cursors.ScrollWE : Cursors.ScrollNS;
                }

                Plotter2D.Viewport.Visible = rect;

                RaiseEvent(new RoutedEventArgs(SelectedRangeChangedEvent));
            }
        }

        /// <summary>
        /// The base handler is not called, and marking the event handled keeps ancestors' ordinary
        /// handlers from receiving it.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            e.Handled = true;
        }
    }
}
