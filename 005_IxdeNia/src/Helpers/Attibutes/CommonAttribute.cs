/*
 * Declares three attached CornerRadius properties: a general one, one for text boxes and one for
 * buttons. Each has the static Get and Set pair that XAML uses to set it. Each defaults to a zero
 * radius and is registered with Inherits, so a value set on a window flows to every descendant
 * that does not set its own.
 */
using System.Windows;

namespace IxdeNia.Helpers.Attibutes
{
    /// <summary>
    /// 窗口、输入框、按钮圆角的附加属性；值向子元素继承，样式按 RelativeSource 读取
    /// </summary>
    public static class CommonAttribute
    {
        /// <summary>
        /// XAML finds the accessors by the registered name prefixed with Get or Set, so the name
        /// string and the method names must change together.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.RegisterAttached(
            "CornerRadius", typeof(CornerRadius), typeof(CommonAttribute),
            new FrameworkPropertyMetadata(new CornerRadius(0), FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// The same name rule holds here: the registered name and GetTextboBoxCornerRadius and
        /// SetTextboBoxCornerRadius go together.
        /// </summary>
        public static readonly DependencyProperty TextboBoxCornerRadiusProperty = DependencyProperty.RegisterAttached(
            "TextboBoxCornerRadius", typeof(CornerRadius), typeof(CommonAttribute),
            new FrameworkPropertyMetadata(new CornerRadius(0), FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty BtnCornerRadiusProperty = DependencyProperty.RegisterAttached(
            "BtnCornerRadius", typeof(CornerRadius), typeof(CommonAttribute),
            new FrameworkPropertyMetadata(new CornerRadius(0), FrameworkPropertyMetadataOptions.Inherits));

        public static CornerRadius GetCornerRadius(DependencyObject element)
        {
            // The cast matches the registered type; an element with no value of its own returns
            // the inherited radius or zero.
            return (CornerRadius)element.GetValue(CornerRadiusProperty);
        }

        public static void SetCornerRadius(DependencyObject element, CornerRadius value)
        {
            element.SetValue(CornerRadiusProperty, value);
        }

        public static CornerRadius GetTextboBoxCornerRadius(DependencyObject element)
        {
            return (CornerRadius)element.GetValue(TextboBoxCornerRadiusProperty);
        }

        public static void SetTextboBoxCornerRadius(DependencyObject element, CornerRadius value)
        {
            element.SetValue(TextboBoxCornerRadiusProperty, value);
        }

        public static CornerRadius GetBtnCornerRadius(DependencyObject element)
        {
            return (CornerRadius)element.GetValue(BtnCornerRadiusProperty);
        }

        public static void SetBtnCornerRadius(DependencyObject element, CornerRadius value)
        {
            element.SetValue(BtnCornerRadiusProperty, value);
        }
    }
}
