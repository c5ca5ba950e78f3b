/*
 * Keeps the WPF application's shared resource dictionary filled for the repair window. The static
 * constructor writes default brushes, corner radii and title bar height once, and ResetResource
 * replaces single keys later on. InitXamlLanguageResource sets Culture and copies the strings of
 * the matching language XAML into application resources. Until Culture is set,
 * GetCurrentLanguageFlag gives "en". It also has visual-tree helpers for finding an ancestor and
 * pushing FlowDirection down a subtree, and it picks installer file names and a download address
 * from the OS version and bitness.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Media;
using TS.Common.Helper;

namespace iTunesRepairCommon.Helpers
{
    internal class ResourceHelper
    {
        private const string RK_ProductKey = "iTunesFix_ProductName";
        internal const string RK_ButtonBackground = "iTunesFix_Btn_Background";
        internal const string RK_ButtonForeground = "iTunesFix_Btn_Foreground";
        internal const string RK_iTunesCheckedState_AbNormal_Foreground = "iTunesFix_iTunesState_AbNormal_Foreground";
        internal const string RK_iTunesCheckState_Normal_Foreground = "iTunesFix_iTunesState_Normal_Foreground";
        internal const string RK_ButtonCornerRadius = "iTunesFix_ButtonCornerRadius";
        internal const string RK_WindowCornerRadius = "iTunesFix_WindowCornerRadius";
        internal const string RK_TitleBarHeight = "iTunesFix_TitleBarHeight";

        internal const string PK_CloseMinForeground = "iTunesFix_CloseMinForeground";


        /// <summary>
        /// Returns default(T) when no Application is running; otherwise the TryFindResource result
        /// is cast straight to T.
        /// </summary>
        internal static T GetReousrce<T>(string key)
        {
            if (Application.Current != null)
            {
                return (T)Application.Current.TryFindResource(key);
            }
            return default;
        }

        /// <summary>
        /// Runs on first use of any ResourceHelper member, so the default styling keys exist before
        /// any key is read or reset; Application.Current must already exist by then.
        /// </summary>
        static ResourceHelper()
        {
            InitCustomizedResource();
        }

        /// <summary>
        /// Guards InitCustomizedResource so the defaults are written only once and a later call
        /// cannot overwrite values set through ResetResource.
        /// </summary>
        private static bool _isHasInit = false;

        internal static void SetProductName(string productName)
        {
            Application.Current.Resources[RK_ProductKey] = productName;
        }

        /// <summary>
        /// Set only by InitXamlLanguageResource and null until then.
        /// </summary>
        public static CultureInfo Culture { get; private set; }


        /// <summary>
        /// Compares three-letter Windows language names, so any culture that shares zh-Hans's name
        /// gives "zhcn" and any culture that shares zh-TW's gives "zhtw"; any other culture, e.g.
        /// fr-FR, gives its two-letter ISO name "fr".
        /// </summary>
        internal static string GetCurrentLanguageFlag()
        {
            if (ResourceHelper.Culture == null)
            {
                return "en";
            }
            CultureInfo simplifiedChinese = new CultureInfo("zh-Hans");
            CultureInfo traditionalChinese = new CultureInfo("zh-TW");
            if (simplifiedChinese.ThreeLetterWindowsLanguageName == ResourceHelper.Culture.ThreeLetterWindowsLanguageName)
            {
                return "zhcn";
            }
            if (traditionalChinese.ThreeLetterWindowsLanguageName == ResourceHelper.Culture.ThreeLetterWindowsLanguageName)
            {
                return "zhtw";
            }
            return ResourceHelper.Culture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// Returns the nearest visual ancestor of type T, starting above obj itself, or default
        /// when obj is null or the root is reached; the while loop runs at most once, and the climb
        /// happens by recursion, one call per level.
        /// </summary>
        internal static T GetParentObject<T>(DependencyObject obj) where T : DependencyObject
        {
            T parent = default;
            while (parent == null)
            {
                if (obj == null) { break; }
                DependencyObject parentObject = System.Windows.Media.VisualTreeHelper.GetParent(obj);
                if (parentObject == null) { break; }
                if (parentObject is T t)
                {
                    parent = t;
                    break;
                }
                else
                {
                    parent = GetParentObject<T>(parentObject);
                    break;
                }
            }
            return parent;
        }

        /// <summary>
        /// 调整语言文本排列方向，递归
        /// 对已经在控件设置了FlowDirection的进行跳过，使用控件的tag来控制
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="value"></param>
        internal static void SetFlowDirection(DependencyObject parent, FlowDirection value)
        {
            if (parent is FrameworkElement element)
            {
                var tag = element.Tag == null ? string.Empty : element.Tag.ToString();
                // Elements tagged with one of these names stay left-to-right even in a
                // right-to-left language; every other FrameworkElement takes value, and nodes that
                // are not FrameworkElements are left as they are but their children are still
                // visited.
                if(tag.Equals("grid_Success") || tag.Equals("grid_Warn") ||
                    tag.Equals("PathWarn1") || tag.Equals("PathWarn2") || tag.Equals("PathWarn3") || tag.Equals("PathWarn4"))
                {
                    element.FlowDirection = FlowDirection.LeftToRight;
                }
                else
                {
                    element.FlowDirection = value;
                }
            }
            // Recursion follows the visual tree only, so elements not yet in it are not reached.
            var count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                SetFlowDirection(child, value);
            }
        }

        internal static void InitXamlLanguageResource(CultureInfo culture)
        {
            ResourceHelper.Culture = culture;
            ResourceDictionary dict = new ResourceDictionary();
            // The flag picks Language/<flag>.xaml inside the iTunesRepairCommon assembly, so
            // Culture has to be set on the line above first; e.g. a null culture leads to
            // Language/en.xaml.
            dict.Source = new Uri("pack://application:,,,/iTunesRepairCommon;component/Language/" + GetCurrentLanguageFlag() + ".xaml");
            // Each entry overwrites any application resource with the same key, so switching
            // culture replaces strings key by key; a failing entry is skipped and the rest are
            // still copied.
            foreach (var entry in dict)
            {
                try
                {
                    if (entry is System.Collections.DictionaryEntry keyValue)
                    {
                        var key = keyValue.Key.ToString();
                        var value = keyValue.Value;
                        Application.Current.Resources[key] = value;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Writes a default for every styling key that the public setters in iTunesFixHelper can
        /// change; the title bar height is stored as a double.
        /// </summary>
        internal static void InitCustomizedResource()
        {
            if (_isHasInit) { return; }
            BrushConverter converter = new BrushConverter();
            Application.Current.Resources[RK_ButtonBackground] = (SolidColorBrush)converter.ConvertFromString("#0B6CDE");
            Application.Current.Resources[RK_ButtonForeground] = (SolidColorBrush)converter.ConvertFromString("#FFFFFF");
            Application.Current.Resources[PK_CloseMinForeground] = (SolidColorBrush)converter.ConvertFromString("#1F334D");
            Application.Current.Resources[RK_iTunesCheckedState_AbNormal_Foreground] = (SolidColorBrush)converter.ConvertFromString("#EE4848");
            Application.Current.Resources[RK_iTunesCheckState_Normal_Foreground] = (SolidColorBrush)converter.ConvertFromString("#00B268");
            Application.Current.Resources[RK_WindowCornerRadius] = new CornerRadius(7);
            Application.Current.Resources[RK_ButtonCornerRadius] = new CornerRadius(2);
            Application.Current.Resources[RK_TitleBarHeight] = 30.0;
            _isHasInit = true;
        }

        internal static void ResetResource(string resourceKey, object resourceValue)
        {
            var resource = Application.Current.Resources;
            // Removing an existing key before adding it makes the value a new entry instead of an
            // in-place replacement; BeginInit and EndInit bracket both changes.
            resource.BeginInit();
            if (resource.Contains(resourceKey))
            {
                resource.Remove(resourceKey);
            }
            resource[resourceKey] = resourceValue;
            resource.EndInit();
        }

        /// <summary>
        /// Reads Version from WMI Win32_OperatingSystem. For 10.0 or higher the address comes from
        /// iTunesPackageHelper; below that, a fixed 64-bit or 32-bit installer address is chosen by
        /// Environment.Is64BitOperatingSystem. For example, "6.1.7601" is below 10.0, so a 64-bit
        /// system gets the fixed 64-bit address. Any exception, including one from an empty WMI
        /// result, is logged and gives an empty string.
        /// </summary>
        internal static string GetiTunesDownLoadUrl()
        {
            try
            {
                using var osDataSet = new ManagementObjectSearcher(new SelectQuery("select * from win32_OperatingSystem"));
                using var osObjects = osDataSet.Get();

                var version = Version.Parse(osObjects.Cast<ManagementObject>().FirstOrDefault()["Version"].ToString());

                if (version >= new Version(10, 0))  //Win10及以上版本
                {
                    return iTunesPackageHelper.GetDownloadURL();
                }
                if (Environment.Is64BitOperatingSystem)
                {
                    return "https://secure-appldnld.apple.com/itunes12/001-50023-20201019-A1CA6082-1239-11EB-990E-FA5946985FC9/iTunes64Setup.exe";
                }
                return "https://secure-appldnld.apple.com/itunes12/001-50021-20201019-A1CAB6C2-1239-11EB-AE89-F95946985FC9/iTunesSetup.exe";
            }
            catch (Exception ex)
            {
                iTunesFixHelper.WriteLog("GetiTunesDownLoadUrl Exception" + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// The name follows OS bitness, not process bitness, as do the two MSI name methods below,
        /// which return the same values.
        /// </summary>
        internal static string GetiTunesSaveFileName()
        {
            if (Environment.Is64BitOperatingSystem)
            {
                return "iTunes64Setup.exe";
            }
            return "iTunesSetup.exe";
        }

        internal static string GetiTunesMsiFileName()
        {
            if (Environment.Is64BitOperatingSystem)
            {
                return "iTunes64.msi";
            }
            return "iTunes.msi";
        }

        internal static string GetFulliTunesName()
        {
            if (Environment.Is64BitOperatingSystem)
            {
                return "iTunes64.msi";
            }
            return "iTunes.msi";

        }
    }
}
