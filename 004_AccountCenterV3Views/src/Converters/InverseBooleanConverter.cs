/*
 * Negates a bound boolean in both directions, so two-way bindings round-trip.
 */
using System;
using System.Windows.Data;

namespace AccountCenterV3.Views.Converters
{
    /// <summary>
    /// Inverse Boolean value converter
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        /// <summary>
        /// convert
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The pattern fails for null or non-bool input, so such input converts to true.
            return !(value is bool cur && cur);
        }

        /// <summary>
        /// re-convert
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This uses the same logic as Convert, so a two-way binding stays symmetric.
            return !(value is bool cur && cur);
        }
    }
}
