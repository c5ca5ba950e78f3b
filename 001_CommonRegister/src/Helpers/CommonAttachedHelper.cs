/*
 * Declares two WPF attached properties: a bool that defaults to false and a CornerRadius that
 * defaults to zero on every side. Each has the static Get/Set pair that XAML uses to read and set
 * it on any element.
 */
using System.Windows;

namespace CommonRegister.Helpers
{
    /// <summary>
    /// Attached values read by the module's styles: BoolValue marks a text box in error,
    /// CornerRadius rounds a dialog.
    /// </summary>
    public static class CommonAttachedHelper
    {
        /// <summary>
        /// XAML finds this property through GetBoolValue and SetBoolValue, so the registered name
        /// must stay "BoolValue".
        /// </summary>
        public static readonly DependencyProperty BoolValueProperty =
            DependencyProperty.RegisterAttached("BoolValue", typeof(bool), typeof(CommonAttachedHelper), new PropertyMetadata(false));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.RegisterAttached("CornerRadius", typeof(CornerRadius), typeof(CommonAttachedHelper), new PropertyMetadata(new CornerRadius()));

        public static bool GetBoolValue(DependencyObject element) => (bool)element.GetValue(BoolValueProperty);

        /// <summary>
        /// Unlike the other three accessors, this one ignores a null element instead of throwing.
        /// </summary>
        public static void SetBoolValue(DependencyObject element, bool value) => element?.SetValue(BoolValueProperty, value);

        public static CornerRadius GetCornerRadius(DependencyObject element) => (CornerRadius)element.GetValue(CornerRadiusProperty);

        public static void SetCornerRadius(DependencyObject element, CornerRadius value) => element.SetValue(CornerRadiusProperty, value);
    }
}
