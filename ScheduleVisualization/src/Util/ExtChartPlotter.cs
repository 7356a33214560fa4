/*
 * A ChartPlotter whose main horizontal axis is rebuilt as either a date-time or a numeric axis
 * whenever the date-time mode flag changes, with the domain and visible range reset each time. The
 * default context menu and the mouse and keyboard navigation are removed. Horizontal axis
 * navigation is replaced by ExtAxisNavigation, so dragging along the x axis shifts the view and
 * raises that class's routed event.
 */
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Synoro.OptimizationSuite.Visualization.Util
{
    public class ExtChartPlotter : ChartPlotter
    {
        /// <summary>
        /// Defaults to false; WPF runs the change callback only when the value actually differs, so
        /// assigning the current mode does not rebuild the axis.
        /// </summary>
        public static readonly DependencyProperty IsInDateTimeModeProperty =
                  DependencyProperty.Register("IsInDateTimeMode", typeof(bool), typeof(ExtChartPlotter),
                  new PropertyMetadata(false, (d, e) => ((ExtChartPlotter)d).ReInitialize()));

        /// <summary>
        /// Wraps IsInDateTimeModeProperty; changing it rebuilds the x axis.
        /// </summary>
        public bool IsInDateTimeMode
        {
            get { return (bool)GetValue(IsInDateTimeModeProperty); }
            set { SetValue(IsInDateTimeModeProperty, value); }
        }

        /// <summary>
        /// Each rebuild discards any previous range: the domain becomes x 0 to 1000 and y 0 to 1,
        /// and the visible window becomes x 0 to 100 within it.
        /// </summary>
        void ReInitialize()
        {
            if (IsInDateTimeMode)
            {
                var axisx = new DateTimeAxis();
                this.MainHorizontalAxis = axisx;
                axisx.ShowMinorTicks = true;
            }
            else
            {
                var axisx = new NumericAxis();
                this.MainHorizontalAxis = axisx;
                axisx.ShowMinorTicks = true;
            }

            this.Viewport.Domain = new Microsoft.Research.DynamicDataDisplay.DataRect(new Point(0, 0), new Point(1000, 1));
            this.Visible = new Microsoft.Research.DynamicDataDisplay.DataRect(new Point(0, 0), new Point(100, 1));
        }

        public ExtChartPlotter() : base()
        {
            // Setting the mode builds the axis through the property's change callback, so new
            // plotters always begin with a date-time axis.
            IsInDateTimeMode = true;

            // Remove unnecessary plugins
            Children.Remove(this.DefaultContextMenu);
            Children.Remove(this.MouseNavigation);
            Children.Remove(this.KeyboardNavigation);
            Children.Remove(this.HorizontalAxisNavigation);
            this.HorizontalAxisNavigation = new ExtAxisNavigation() { Orientation = Orientation.Horizontal };
            Children.Add(this.HorizontalAxisNavigation);
        }
    }
}
