/*
 * Formats a decimal price as a dollar string with two decimals, so 41.956 becomes "$41.96";
 * ConvertBack throws, so the binding is one-way only.
 */
using System;
using System.Windows.Data;

namespace iCareFone.DiscountPopup.Converters
{
    /// <summary>
    /// 价格显示转换器
    /// </summary>
    public class PriceDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is decimal price)
            {
                return $"${price:F2}";
            }
            // Any non-decimal value, including a numeric string or a double, shows "$0.00".
            return "$0.00";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
