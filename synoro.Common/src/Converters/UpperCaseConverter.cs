using System.Windows.Data;
using System;

namespace Synoro.Products.Common.Converters
{
    /// <summary>
    /// IValueConverter that keeps the string in upper case for visualization
    /// </summary>
    public class UpperCaseConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts a string to string.ToUpper()
        /// </summary>
        /// <param name="value">the input value</param>
        /// <param name="targetType">is a ignored here</param>
        /// <param name="parameter">Unused Parameter to pass into the converter</param>
        /// <param name="culture">Used for language determination</param>
        /// <returns>ouput string in uperCase</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null is shown as blank text instead of the binding failing.
            if (value == null)
            {
                return "";
            }
            // Invariant casing ignores the culture argument, so the result is the same for every
            // user language.
            return value.ToString().ToUpperInvariant();
        }

        /// <summary>
        /// The converter does not support ConvertBack
        /// </summary>
        /// <exception cref="System.Exception">Exception thrown due to an unsupported function call</exception>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Suitable only for one-way bindings; writing back always throws.
            throw new System.Exception();
        }

        #endregion
    }
}
