/*
 * Maps a boolean binding value to Visible when true and to Collapsed when false, so a hidden
 * element gives up its layout space. Only the forward direction is supported, and the value is
 * cast directly, so it must be a boxed bool.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Synoro.OptimizationSuite.Visualization.Util
{
    /// <summary>
    /// Helper class for converting boolean to visibility parameter
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
