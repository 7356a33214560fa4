/*
 * Formats the gap between two times for a multi-binding as hours:minutes:seconds, with a signed
 * day count in front once the gap reaches a full day; it converts one way only.
 */
using System;
using System.Windows.Data;

namespace Synoro.Products.TourPlanner.MapVisualization.UI.Converters
{
    class RelativeTimeStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // 2 arg conversion: target and reference
            // Strings:
            DateTime target, reference;
            TimeSpan diff;

            // values[1] is the reference and values[0] the target; System.Convert.ToDateTime
            // accepts DateTime values as well as parseable strings.
            reference = System.Convert.ToDateTime(values[1]);
            target = System.Convert.ToDateTime(values[0]);
            diff = target - reference;

            // Example: a target 1 day 2 h 3 min 4 s after the reference gives "+1d 02:03:04", and
            // the same gap without the day gives "02:03:04".
            if (diff.Days > 0)
            {
                return String.Format("+{3}d {0:00}:{1:00}:{2:00}", diff.Hours, diff.Minutes, diff.Seconds, diff.Days);
            }
            else if (diff.Days < 0)
            {
                return String.Format("{3}d {0:00}:{1:00}:{2:00}", diff.Hours, diff.Minutes, diff.Seconds, diff.Days);
            }
            else
            {
                return String.Format("{0:00}:{1:00}:{2:00}", diff.Hours, diff.Minutes, diff.Seconds);
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
