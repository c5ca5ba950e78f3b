/*
 * Turns a flag into an opacity, so an element keeps its layout space while invisible: true gives
 * 1.0 and false gives 0.0.
 */
using System;
using System.Windows.Data;

namespace iCareFone.DiscountPopup.Converters
{
    /// <summary>
    /// 布尔值转透明度转换器
    /// </summary>
    public class BoolToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool hasValidation)
            {
                return hasValidation ? 1.0 : 0.0; // 没有验证数据时完全透明
            }
            return 1.0; // 非布尔值时返回完全不透明
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The 0.5 cut-off is strict, so exactly 0.5 converts back to false, and any non-double
            // value converts back to true.
            if (value is double opacity)
            {
                return opacity > 0.5; // 如果透明度大于0.5，则认为有验证数据
            }
            return true;
        }
    }
}
