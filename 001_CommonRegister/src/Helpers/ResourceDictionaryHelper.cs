/*
 * Static settings that the host fills in, plus window-look values looked up in the application's
 * resources. Init merges one language dictionary chosen by CurrentCulture and logs failures
 * instead of throwing them. The look properties read resources on each access, so they reflect
 * whatever dictionaries are loaded at that moment and fall back to defaults when a key is absent.
 */
using CommonRegister.Models;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace CommonRegister.Helpers
{
    /// <summary>
    /// Settings of the module's look and texts. Init merges the language dictionary
    /// src/Languages/&lt;CurrentCulture&gt;.xaml (English when that culture has none) into the
    /// application's resources; the host may override any key there.
    /// </summary>
    public static class ResourceDictionaryHelper
    {
        public static string CurrentCulture { get; set; } = "en-US";
        public static bool IsArabel { get; set; }
        public static bool IsShowDefaultViewAtLogonSuccess { get; set; } = true;
        public static bool IsShowDeviceLimit { get; set; } = true;
        public static Action LogonSuccessAction { get; set; }
        public static ProductInfo ProductInfo { get; set; } = new ProductInfo();

        public static object LogonBanner => FindResource("ComRg_LogonBanner");
        public static Brush WindowBorderBrush => FindResource("ComRg_WindowBorderBrush") as Brush ?? Brushes.LightGray;
        /// <summary>
        /// An absent key, or a value that is not a CornerRadius, gives a radius of 8 on every
        /// corner.
        /// </summary>
        public static CornerRadius WindowCorner => FindResource("ComRg_WindowCorner") is CornerRadius corner ? corner : new CornerRadius(8);
        public static Effect WindowShadow => FindResource("ComRg_WindowShadow") as Effect;

        public static void Init()
        {
            try
            {
                LoadLanguage();
            }
            catch (Exception e)
            {
                LogHelper.WriteExceptionLog("ResourceDictionaryHelper.Init", e);
            }
        }

        private static void LoadLanguage()
        {
            if (Application.Current == null)
            {
                return;
            }
            ResourceDictionary dictionary;
            // Setting Source loads the XAML at once, so a culture without its own file throws here
            // and English is used instead. If the English dictionary also fails, Init catches and
            // logs the error.
            try
            {
                dictionary = new ResourceDictionary { Source = new Uri($"pack://application:,,,/CommonRegister;component/src/Languages/{CurrentCulture}.xaml") };
            }
            catch (Exception)
            {
                dictionary = new ResourceDictionary { Source = new Uri("pack://application:,,,/CommonRegister;component/src/Languages/en-US.xaml") };
            }
            // Inserted at index 0, so dictionaries merged after it, such as the host's, win on
            // duplicate keys.
            Application.Current.Resources.MergedDictionaries.Insert(0, dictionary);
        }

        private static object FindResource(string key)
        {
            return Application.Current?.TryFindResource(key);
        }
    }
}
