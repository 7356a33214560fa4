/*
 * Hides an element when its bound value is null or its text form is empty or whitespace, and shows
 * it otherwise; only the forward conversion is supported.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Synoro.OptimizationSuite.Visualization.Util
{
    /// <summary>
    /// Helper class for converting an empty string to a visibility parameter
    /// </summary>
    class EmptyStringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any object qualifies through ToString, so a number 0 gives "0" and stays Visible,
            // while a string of spaces collapses.
            return ((value == null) || (String.IsNullOrWhiteSpace(value.ToString()))) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
