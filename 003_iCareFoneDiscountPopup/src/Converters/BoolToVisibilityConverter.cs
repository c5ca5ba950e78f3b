/*
 * Converts a flag to Visibility to show or remove an element; Collapsed, unlike Hidden, also frees
 * the element's layout space.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace iCareFone.DiscountPopup.Converters
{
    /// <summary>
    /// 布尔值转可见性转换器
    /// 用于根据验证数据存在与否控制提示文本的显示
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool visibility)
            {
                return visibility ? Visibility.Visible : Visibility.Collapsed;
            }
            // Null or any other non-bool value also collapses the element, so an unset binding
            // keeps it hidden.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Visibility vis)
            {
                // Both Hidden and Collapsed convert back to false.
                return vis == Visibility.Visible;
            }
            return false;
        }
    }
}
