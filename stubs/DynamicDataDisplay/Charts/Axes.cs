// Stand-in for DynamicDataDisplay (Microsoft.Research.DynamicDataDisplay): chart axes. They convert
// values; they are not drawn.
using System;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public class AxisBase
    {
        public AxisBase()
        {
            AxisControl = new FrameworkElement();
        }

        public bool ShowMinorTicks { get; set; }

        public FrameworkElement AxisControl { get; private set; }
    }

    public class NumericAxis : AxisBase
    {
    }

    /// <summary>An axis of dates; a date's coordinate is its number of days since 1 January of year 1.</summary>
    public class DateTimeAxis : AxisBase
    {
        public double ConvertToDouble(DateTime dt)
        {
            return (double)dt.Ticks / TimeSpan.TicksPerDay;
        }

        public DateTime ConvertFromDouble(double d)
        {
            return new DateTime((long)Math.Round(d * TimeSpan.TicksPerDay));
        }
    }
}
