using System.Windows;

namespace AccountCenterV3.Views.Helpers
{
    /// <summary>
    /// Helper class for button-related attached properties
    /// </summary>
    public static class ButtonHelper
    {
        #region IsLoading Attached Property
        
        /// <summary>
        /// IsLoading attached property for button styling
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.RegisterAttached(
                "IsLoading", 
                typeof(bool), 
                typeof(ButtonHelper), 
                new PropertyMetadata(false));

        /// <summary>
        /// Sets the IsLoading attached property value
        /// </summary>
        public static void SetIsLoading(DependencyObject element, bool value)
        {
            // Default is false; the value is read by button styles.
            element.SetValue(IsLoadingProperty, value);
        }

        /// <summary>
        /// Gets the IsLoading attached property value
        /// </summary>
        public static bool GetIsLoading(DependencyObject element)
        {
            return (bool)element.GetValue(IsLoadingProperty);
        }

        #endregion
    }
}
