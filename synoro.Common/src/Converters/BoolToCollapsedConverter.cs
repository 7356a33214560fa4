using System;
using System.Windows;
using System.Windows.Data;

namespace Synoro.Products.Common.Converters
{
    /// <summary>
    /// IValueConveter that converts bool to Visibility
    /// </summary>
    public class BoolToCollapsedConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts a bool to a System.Windows.Visibility (inverts)
        /// </summary>
        /// <param name="value">Boolean value. False is converted to Visible and True to Collapsed.</param>
        /// <param name="targetType">Should be Visibility</param>
        /// <param name="parameter">Unused Parameter to pass into the converter</param>
        /// <param name="culture">Used for language determination</param>
        /// <returns>Returns value of the type Visibility</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws for null or a non-bool value. True gives Collapsed, which frees the
            // layout space; False gives Visible.
            return (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The converter does not support ConvertBack
        /// </summary>
        /// <exception cref="System.Exception">Exception thrown due to an unsupported function call</exception>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Suitable only for one-way bindings; a two-way binding would reach this throw.
            throw new Exception();
        }

        #endregion
    }
}
