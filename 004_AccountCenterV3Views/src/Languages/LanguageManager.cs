/*
 * Switches the application's UI language. It loads a per-culture XAML resource dictionary, swaps
 * it into the application's merged dictionaries, and then writes configured custom translations
 * and brand-name substitutions as top-level resources. Next it pushes the flow direction to
 * resources and open windows, and finally notifies listeners through a weak event and a legacy
 * static event. The static constructor subscribes to culture changes from AccountCenterManager and
 * applies the current UI culture, with en-US as the fallback. All resource access goes through
 * InvokeOnUiThread, so it runs synchronously on the dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using AccountCenterV3.Services;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Utils.Helpers;
using AccountCenterV3.Utils.Config;

namespace AccountCenterV3.Views.Languages
{
    public static class LanguageManager
    {
        /// <summary>
        /// This marker is written into every dictionary the class merges, so the removal pass can
        /// recognise that dictionary even when its Source is not set.
        /// </summary>
        private const string LanguageDictionaryMarkerKey = "__AccountCenterV3_LanguageDictionary";
        /// <summary>
        /// These tokens are replaced one after another by the configured brand name, so a later
        /// token also matches text produced by an earlier replacement.
        /// </summary>
        private static readonly string[] BrandAliasTokens = new[]
        {
            "Peldabex",
            "JalteTec",
            "lorroto",
            "solritro"
        };

        /// <summary>
        /// Only these keys get brand substitution. They are also removed from the top-level
        /// resources before each switch, so lookups fall back to the newly merged dictionary.
        /// </summary>
        private static readonly string[] BrandSensitiveResourceKeys = new[]
        {
            "Lang_Reg_CreatePeldabexID",
            "Lang_Reg_howtoregisterPeldabexproducts",
            "Lang_Login_LogintoyourPeldabexID",
            "Lang_Login_DonthaveaPeldabexID",
            "Lang_Global_UpgradePeldabexaccount",
            "Lang_Login_K_1WhatisPeldabexID",
            "Lang_Login_PeldabexIDIntro",
            "Lang_Login_K_3RegisterGuideTip",
            "Lang_Global_UpgradeCompletedTip"
        };
        /// <summary>
        /// With no application or dispatcher, the action runs on the caller's thread. On the
        /// dispatcher thread it runs directly. From any other thread it is marshalled with a
        /// blocking Invoke.
        /// </summary>
        private static void InvokeOnUiThread(Action action)
        {
            if (action == null)
            {
                return;
            }

            var app = Application.Current;
            if (app == null || app.Dispatcher == null)
            {
                action();
                return;
            }

            if (app.Dispatcher.CheckAccess())
            {
                action();
                return;
            }

            app.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// This mirrors the action overload for functions that return a value. A null func yields
        /// default(T).
        /// </summary>
        private static T InvokeOnUiThread<T>(Func<T> func)
        {
            if (func == null)
            {
                return default(T);
            }

            var app = Application.Current;
            if (app == null || app.Dispatcher == null)
            {
                return func();
            }

            if (app.Dispatcher.CheckAccess())
            {
                return func();
            }

            return app.Dispatcher.Invoke(func);
        }

        /// <summary>
        /// Subscribers to this event are held strongly. It is raised after the weak event on every
        /// successful switch.
        /// </summary>
        [Obsolete("Use AddLanguageChangedHandler/RemoveLanguageChangedHandler with WeakEventManager instead.")]
        public static event Action<CultureInfo> LanguageChanged;

        /// <summary>
        /// This initial value stays in place only when no language dictionary ever loads, because
        /// it is updated only after a successful swap.
        /// </summary>
        private static CultureInfo _currentCulture = new CultureInfo("zh-CN");
        internal static CultureInfo CurrentCultureInfo
        {
            get { return _currentCulture; }
        }

        private static FlowDirection _currentFlowDirection = FlowDirection.LeftToRight;
        internal static FlowDirection CurrentFlowDirection
        {
            get { return _currentFlowDirection; }
        }
        /// <summary>
        /// This private source object, together with the event name "LanguageChanged", is the key
        /// under which WeakEventManager tracks subscribers.
        /// </summary>
        private static readonly LanguageChangedEventSource _languageChangedEventSource = new LanguageChangedEventSource();
        /// <summary>
        /// Dictionaries are cached by resource file name, so a language that is selected again
        /// reuses the same instance instead of calling LoadComponent again.
        /// </summary>
        private static readonly Dictionary<string, ResourceDictionary> _cachedLanguageDictionaries = new Dictionary<string, ResourceDictionary>();
        /// <summary>
        /// These are the keys that ApplyCustomTranslations wrote, so the next switch removes
        /// exactly those and nothing else.
        /// </summary>
        private static readonly List<string> _appliedCustomTranslationKeys = new List<string>();

        public static void AddLanguageChangedHandler(EventHandler<LanguageChangedEventArgs> handler)
        {
            // The manager holds the handler's target weakly, so subscribers are not kept alive by
            // this static class. The name string must match the event declared on
            // LanguageChangedEventSource.
            WeakEventManager<LanguageChangedEventSource, LanguageChangedEventArgs>.AddHandler(_languageChangedEventSource, "LanguageChanged", handler);
        }

        public static void RemoveLanguageChangedHandler(EventHandler<LanguageChangedEventArgs> handler)
        {
            WeakEventManager<LanguageChangedEventSource, LanguageChangedEventArgs>.RemoveHandler(_languageChangedEventSource, "LanguageChanged", handler);
        }

        private sealed class LanguageChangedEventSource
        {
            public event EventHandler<LanguageChangedEventArgs> LanguageChanged;

            public void Raise(CultureInfo cultureInfo, FlowDirection flowDirection)
            {
                // The delegate is copied to a local before the null check, so it cannot change
                // between the check and the call.
                var handler = LanguageChanged;
                if (handler != null)
                {
                    handler(this, new LanguageChangedEventArgs(cultureInfo, flowDirection));
                }
            }
        }

        /// <summary>
        /// The static constructor runs on first access to any member. It hooks later culture
        /// changes and then applies an initial culture.
        /// </summary>
        static LanguageManager()
        {
            AccountCenterManager.Instance.OnCultureInfoChanged += (sender, e) => ApplyCulture(e.CultureInfo);

            try
            {
                ApplyCulture(CultureInfo.CurrentUICulture);
            }
            catch
            {
                // Failures from the en-US retry are swallowed, so type initialization itself does
                // not fail.
                try { ApplyCulture(new CultureInfo("en-US")); } catch { }
            }
        }
        public static FlowDirection GetFlowDirection(CultureInfo cultureInfo)
        {
            // Right-to-left status is decided by LanguageMappingHelper. Everything else is
            // left-to-right.
            if (!LanguageMappingHelper.IsRtlLanguage(cultureInfo))
            {
                return FlowDirection.LeftToRight;
            }

            return FlowDirection.RightToLeft;
        }

        /// <summary>
        /// Calling this empty method forces the static constructor to run if it has not run
        /// already.
        /// </summary>
        public static void EnsureInitialized()
        {
        }
        internal static void ApplyCulture(CultureInfo cultureInfo)
        {
            // A null culture falls back to the current UI culture and then to en-US.
            var resolved = cultureInfo ?? CultureInfo.CurrentUICulture ?? new CultureInfo("en-US");

            try
            {
                ApplyLanguage(resolved);
            }
            catch
            {
                ApplyLanguage(new CultureInfo("en-US"));
            }
        }
        private static void ApplyLanguage(CultureInfo cultureInfo)
        {
            InvokeOnUiThread(() =>
            {
                // requestedCulture is kept for the en-US fallback check. The normalized culture is
                // used to choose the resource file.
                var requestedCulture = cultureInfo ?? new CultureInfo("en-US");
                var resolvedCulture = LanguageMappingHelper.NormalizeProjectCulture(requestedCulture);
                var fileLang = LanguageMappingHelper.GetResourceFileName(resolvedCulture);
                var packUri = $"/AccountCenterV3.Views;component/Languages/{fileLang}.xaml";

                try
                {
                    // On a cache miss the dictionary is loaded. If the result is not a
                    // ResourceDictionary, the throw lands in the catch below and triggers the
                    // en-US fallback.
                    if (!_cachedLanguageDictionaries.TryGetValue(fileLang, out var newDict))
                    {
                        newDict = Application.LoadComponent(new Uri(packUri, UriKind.Relative)) as ResourceDictionary;
                        if (newDict == null)
                        {
                            throw new InvalidOperationException($"Failed to load language dictionary: {packUri}");
                        }

                        _cachedLanguageDictionaries[fileLang] = newDict;
                    }

                    // The marker is written on cached instances too, so every merged language
                    // dictionary carries it.
                    newDict[LanguageDictionaryMarkerKey] = fileLang;

                    // Old language dictionaries are recognised either by a Source path containing
                    // "/Languages/" or by the marker. The list is materialised with ToList because
                    // the collection cannot be modified while it is being enumerated.
                    var existingLangDicts = Application.Current.Resources.MergedDictionaries
                        .Where(d => d != null
                                    && ((d.Source != null && d.Source.OriginalString.Contains("/Languages/"))
                                        || d.Contains(LanguageDictionaryMarkerKey)))
                        .ToList();
                    
                    foreach (var dict in existingLangDicts)
                    {
                        Application.Current.Resources.MergedDictionaries.Remove(dict);
                    }
                    
                    // The new dictionary is appended last, and in WPF later merged dictionaries
                    // take precedence in lookups.
                    Application.Current.Resources.MergedDictionaries.Add(newDict);

                    // The culture and direction fields change only after the dictionary swap has
                    // succeeded.
                    _currentCulture = resolvedCulture;
                    _currentFlowDirection = GetFlowDirection(resolvedCulture);
                    // The order matters. Brand overrides from the previous language are cleared
                    // first. Custom translations are written next. Brand substitution runs last,
                    // so a custom text for a brand-sensitive key is also rebranded.
                    ClearBrandSensitiveTranslations();
                    ApplyCustomTranslations(resolvedCulture);
                    ApplyBrandSensitiveTranslations();
                    ApplyFlowDirectionToApplication();
                    // Handlers run on the UI thread inside this try block, so an exception thrown
                    // by a handler also triggers the en-US fallback.
                    _languageChangedEventSource.Raise(resolvedCulture, _currentFlowDirection);
                    if (LanguageChanged != null)
                    {
                        LanguageChanged(resolvedCulture);
                    }
                }
                catch (Exception)
                {
                    // en-US is retried once, unless it was the culture that failed, which prevents
                    // endless recursion. If en-US also fails, the previous state remains.
                    if (!string.Equals(requestedCulture.Name, "en-US", System.StringComparison.OrdinalIgnoreCase))
                    {
                        ApplyLanguage(new CultureInfo("en-US"));
                    }
                }
            });
        }

        /// <summary>
        /// A missing key, or the absence of an application, returns the key text itself rather than
        /// null. Null comes back only when the entry exists but is not a string.
        /// </summary>
        public static string GetString(string key)
        {
            return InvokeOnUiThread(() =>
            {
                if (Application.Current == null || !Application.Current.Resources.Contains(key))
                {
                    return key;
                }
                return Application.Current.Resources[key] as string;
            });
        }

        private static void ApplyBrandSensitiveTranslations()
        {
            var app = Application.Current;
            if (app == null)
            {
                return;
            }

            // Falls back to "Peldabex" when no brand name is configured.
            var brandName = ConfigManager.Instance != null && ConfigManager.Instance.Product != null
                            ? ConfigManager.Instance.Product.BrandName
                            : null;
            if (string.IsNullOrWhiteSpace(brandName))
            {
                brandName = "Peldabex";
            }

            // Lookups through app.Resources also search the merged dictionaries, so the text comes
            // from the newly applied language or from a custom translation.
            foreach (var key in BrandSensitiveResourceKeys)
            {
                // Keys that are missing, or whose value is blank, are skipped.
                if (!app.Resources.Contains(key))
                {
                    continue;
                }

                var text = app.Resources[key] as string;
                if (string.IsNullOrWhiteSpace(text))
                {
                    continue;
                }

                // A value is written back only when it changed, so unchanged keys do not become
                // top-level overrides.
                var replaced = ReplaceBrandAlias(text, brandName);
                if (!string.Equals(replaced, text, System.StringComparison.Ordinal))
                {
                    app.Resources[key] = replaced;
                }
            }
        }

        /// <summary>
        /// Only top-level entries are removed. The copies in the merged dictionaries are untouched,
        /// so lookups fall back to them.
        /// </summary>
        private static void ClearBrandSensitiveTranslations()
        {
            var app = Application.Current;
            if (app == null)
            {
                return;
            }

            foreach (var key in BrandSensitiveResourceKeys)
            {
                if (app.Resources.Contains(key))
                {
                    app.Resources.Remove(key);
                }
            }
        }

        /// <summary>
        /// Tokens are replaced in order, case-sensitively. For example, with brand "Acme", "Login
        /// to JalteTec" becomes "Login to Acme".
        /// </summary>
        internal static string ReplaceBrandAlias(string value, string brandName)
        {
            // A null or empty value, or a blank brand name, is returned unchanged.
            if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(brandName))
            {
                return value;
            }

            var replaced = value;
            foreach (var token in BrandAliasTokens)
            {
                // String.Replace throws on an empty search string, so empty tokens are skipped.
                if (string.IsNullOrEmpty(token))
                {
                    continue;
                }

                replaced = replaced.Replace(token, brandName);
            }

            return replaced;
        }

        private static void ApplyFlowDirectionToApplication()
        {
            if (Application.Current == null)
            {
                return;
            }

            // The direction is published as a resource for bindings and is also set directly on
            // each window that is open now.
            Application.Current.Resources["AppFlowDirection"] = _currentFlowDirection;

            foreach (Window window in Application.Current.Windows)
            {
                if (window != null)
                {
                    window.FlowDirection = _currentFlowDirection;
                }
            }
        }

        /// <summary>
        /// Removes the entries written for the previous culture, then picks the translation set for
        /// the culture or its language prefix and writes each entry as an app-level resource. These
        /// entries override the merged dictionary.
        /// </summary>
        private static void ApplyCustomTranslations(CultureInfo cultureInfo)
        {
            // The previous culture's entries are removed even when the new culture has no
            // translations, so no stale text remains.
            if (Application.Current != null)
            {
                foreach (var key in _appliedCustomTranslationKeys)
                {
                    Application.Current.Resources.Remove(key);
                }
            }
            _appliedCustomTranslationKeys.Clear();

            var custom = ConfigManager.Instance != null ? ConfigManager.Instance.CurrentUiConfig : null;
            var translations = custom != null ? custom.CustomTranslations : null;
            if (translations == null || translations.Count == 0 || Application.Current == null)
            {
                return;
            }

            Dictionary<string, string> mapped;
            string tag;
            // A value must be non-null to count as a match.
            LanguageMappingHelper.TryGetByCultureOrPrefix(translations, cultureInfo, out tag, out mapped, value => value != null);
            // When no matching translation set exists, mapped stays null and nothing is written.
            if (mapped == null)
            {
                return;
            }

            foreach (var item in mapped)
            {
                // Each key written here shadows the merged dictionary and is recorded so that the
                // next switch can remove it.
                Application.Current.Resources[item.Key] = item.Value;
                _appliedCustomTranslationKeys.Add(item.Key);
            }
        }
    }
}
