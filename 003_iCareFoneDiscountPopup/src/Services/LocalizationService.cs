/*
 * Chooses a UI language, loads the matching XAML resource dictionary from the assembly and answers
 * string lookups from it. The constructor maps the system UI culture to a supported code before
 * the first load. SetLanguage loads the new dictionary, records the code and only then raises
 * LanguageChanged, so handlers already see the new strings. Lookups fall back to the key itself,
 * so a missing translation shows the key instead of failing.
 */
using System;
using System.Globalization;
using System.Windows;

namespace iCareFone.DiscountPopup.Services
{
    /// <summary>
    /// 国际化服务实现
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        private ResourceDictionary _resources;
        private const string DefaultLanguage = "en-US";
        
        /// <summary>
        /// Holds the code exactly as passed in: SetLanguage("zh") stores "zh", and an unsupported
        /// code is stored even though English is what gets loaded.
        /// </summary>
        public string CurrentLanguage { get; private set; } = DefaultLanguage;
        
        public event EventHandler LanguageChanged;
        
        private ResourceDictionary _currentLanguageDict;
        
        public LocalizationService()
        {
            // 初始化时尝试加载系统语言
            CurrentLanguage = GetSystemLanguage();
            LoadLanguage(CurrentLanguage);
        }
        
        public void SetLanguage(string languageCode)
        {
            // Loading comes before the assignment, so an exception from LoadLanguage, such as one
            // from a null code, leaves CurrentLanguage unchanged and raises no event.
            LoadLanguage(languageCode);
            CurrentLanguage = languageCode;
            OnLanguageChanged();
        }
        
        protected virtual void OnLanguageChanged()
        {
            LanguageChanged?.Invoke(this, EventArgs.Empty);
        }
        
        public string GetString(string key)
        {
            if (_currentLanguageDict != null && _currentLanguageDict.Contains(key))
            {
                // A key whose value is not a string, such as a brush, also returns the key.
                return _currentLanguageDict[key] as string ?? key;
            }
            
            return key; // 如果找不到，返回key本身
        }
        
        public string GetString(string key, params object[] args)
        {
            var str = GetString(key);
            try
            {
                // Example: a resource "Save {0}%" with argument 30 gives "Save 30%"; for a missing
                // key the key text itself becomes the format string.
                return string.Format(str, args);
            }
            catch
            {
                return str; // 格式化失败则返回原始字符串
            }
        }
        
        /// <summary>
        /// Returns the same instance the service holds, which is replaced only on the next language
        /// load.
        /// </summary>
        public ResourceDictionary GetCurrentLanguageResourceDictionary()
        {
            return _currentLanguageDict;
        }
        
        private void LoadLanguage(string languageCode)
        {
            // The dictionary is built fresh and swapped in only at the end, so a load that throws
            // keeps the previous language.
            var newDict = new ResourceDictionary();
            
            // ToLowerInvariant keeps an uppercase I as i under any current culture.
            switch (languageCode.ToLowerInvariant())
            {
                // Each language accepts its full code and short forms, in any case: "ZH-TW" and
                // "zhtw" both load zh-TW.xaml. A null code throws at the switch.
                case "en-us":
                case "en":
                    newDict.Source = new Uri("pack://application:,,,/iCareFone.DiscountPopup;component/Resources/Languages/en-US.xaml");
                    break;
                case "zh-cn":
                case "zhcn":
                case "zh":
                    newDict.Source = new Uri("pack://application:,,,/iCareFone.DiscountPopup;component/Resources/Languages/zh-CN.xaml");
                    break;
                case "zh-tw":
                case "zhtw":
                    newDict.Source = new Uri("pack://application:,,,/iCareFone.DiscountPopup;component/Resources/Languages/zh-TW.xaml");
                    break;
                case "fr-fr":
                case "fr":
                    newDict.Source = new Uri("pack://application:,,,/iCareFone.DiscountPopup;component/Resources/Languages/fr-FR.xaml");
                    break;
                case "de-de":
                case "de":
                    newDict.Source = new Uri("pack://application:,,,/iCareFone.DiscountPopup;component/Resources/Languages/de-DE.xaml");
                    break;
                case "es-es":
                case "es":
                    newDict.Source = new Uri("pack://application:,,,/iCareFone.DiscountPopup;component/Resources/Languages/es-ES.xaml");
                    break;
                case "it-it":
                case "it":
                    newDict.Source = new Uri("pack://application:,,,/iCareFone.DiscountPopup;component/Resources/Languages/it-IT.xaml");
                    break;
                case "pt-pt":
                case "pt":
                    newDict.Source = new Uri("pack://application:,,,/iCareFone.DiscountPopup;component/Resources/Languages/pt-PT.xaml");
                    break;
                // Keys such as "ko-ko" and "ja-ja" match the codes GetSystemLanguage returns, so
                // each of its results has a case here.
                case "ko-ko":
                case "ko":
                    newDict.Source = new Uri("pack://application:,,,/iCareFone.DiscountPopup;component/Resources/Languages/ko-KO.xaml");
                    break;
                case "ja-ja":
                case "ja":
                    newDict.Source = new Uri("pack://application:,,,/iCareFone.DiscountPopup;component/Resources/Languages/ja-JA.xaml");
                    break;
                case "ru-ru":
                case "ru":
                    newDict.Source = new Uri("pack://application:,,,/iCareFone.DiscountPopup;component/Resources/Languages/ru-RU.xaml");
                    break;
                case "nl-nl":
                case "nl":
                    newDict.Source = new Uri("pack://application:,,,/iCareFone.DiscountPopup;component/Resources/Languages/nl-NL.xaml");
                    break;
                case "tr-tr":
                case "tr":
                    newDict.Source = new Uri("pack://application:,,,/iCareFone.DiscountPopup;component/Resources/Languages/tr-TR.xaml");
                    break;
                case "th-th":
                case "th":
                    newDict.Source = new Uri("pack://application:,,,/iCareFone.DiscountPopup;component/Resources/Languages/th-TH.xaml");
                    break;
                case "ar-ar":
                case "ar":
                    newDict.Source = new Uri("pack://application:,,,/iCareFone.DiscountPopup;component/Resources/Languages/ar-AR.xaml");
                    break;
                case "my-my":
                case "my":
                    newDict.Source = new Uri("pack://application:,,,/iCareFone.DiscountPopup;component/Resources/Languages/my-MY.xaml");
                    break;
                case "id-id":
                case "id":
                    newDict.Source = new Uri("pack://application:,,,/iCareFone.DiscountPopup;component/Resources/Languages/id-ID.xaml");
                    break;
                default:
                    // 默认加载英文资源作为备选
                    newDict.Source = new Uri("pack://application:,,,/iCareFone.DiscountPopup;component/Resources/Languages/en-US.xaml");
                    // Unknown codes such as "pt-br" load English here, while CurrentLanguage keeps
                    // the unknown code.
                    break;
            }
            
            // 更新当前语言资源字典
            _currentLanguageDict = newDict;
        }
        
        private string GetSystemLanguage()
        {
            // The invariant culture has an empty name, which matches nothing below and ends in
            // English.
            var cultureName = CultureInfo.CurrentUICulture.Name.ToLower();
            
            // 根据系统区域映射到支持的语言
            string[] supportedLanguages = { DefaultLanguage, "zh-CN", "zh-TW", "fr-FR", "de-DE", "es-ES", "it-IT", "pt-PT", "ko-KO", "ja-JA", "ru-RU", "nl-NL", "tr-TR", "th-TH", "ar-AR", "my-MY", "id-ID" };
            
            // 优先完整匹配区域名称
            foreach (var lang in supportedLanguages)
            {
                if (cultureName == lang.ToLower())
                {
                    return lang;
                }
            }
            
            foreach (var lang in supportedLanguages)
            {
                // The second pass compares only the first two letters: "ja-JP" gives "ja-JA" and
                // "fr-CA" gives "fr-FR", while "zh-HK" gives "zh-CN" because it is listed before
                // "zh-TW".
                if (cultureName.StartsWith(lang.Substring(0, 2)))
                {
                    return lang;
                }
            }
            
            return DefaultLanguage; // 默认返回英文
        }
    }
}
