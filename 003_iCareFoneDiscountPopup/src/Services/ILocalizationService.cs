/*
 * Contract for switching the UI language at runtime and looking up translated strings by key, with
 * an event after each switch and access to the loaded dictionary.
 */
using System;
using System.Windows;

namespace iCareFone.DiscountPopup.Services
{
    /// <summary>
    /// 国际化服务接口
    /// </summary>
    public interface ILocalizationService
    {
        string CurrentLanguage { get; }
        event EventHandler LanguageChanged;
        void SetLanguage(string languageCode);
        string GetString(string key);
        string GetString(string key, params object[] args);
        ResourceDictionary GetCurrentLanguageResourceDictionary();
    }
}
