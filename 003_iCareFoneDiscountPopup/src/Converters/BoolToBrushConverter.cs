/*
 * Maps a hover flag to a border brush: true gives the orange hover colour (255, 87, 34), while
 * false, null or any non-bool value gives the grey (200, 200, 200).
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace iCareFone.DiscountPopup.Converters
{
    /// <summary>
    /// 布尔值转画刷转换器
    /// 用于根据按钮的悬停状态改变按钮边框颜色
    /// </summary>
    public class BoolToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool isHovered)
            {
                if (!isHovered)
                    return new SolidColorBrush(Color.FromRgb(200, 200, 200));
                else
                    return new SolidColorBrush(Color.FromRgb(255, 87, 34));
            }
            return new SolidColorBrush(Color.FromRgb(200, 200, 200));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack gives true only for a SolidColorBrush whose colour exactly equals the
            // hover colour, full alpha included; grey, any other colour or a non-solid brush gives
            // false.
            if (value is SolidColorBrush brush)
            {
                var targetColor = Color.FromRgb(255, 87, 34);
                return brush.Color.Equals(targetColor);
            }
            return false;
        }
    }
}
