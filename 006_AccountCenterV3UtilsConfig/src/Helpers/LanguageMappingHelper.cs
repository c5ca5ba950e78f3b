/*
 * Looks up values keyed by culture name and maps any culture onto the two cultures the project
 * ships. The lookups share TryFind, which walks the dictionary and returns the first key that
 * passes a match test and the optional value filter. TryGetByCultureOrPrefix runs it twice, first
 * on the exact name and then on the language part. NormalizeProjectCulture passes it the supported
 * names and falls back to en-US.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AccountCenterV3.Utils.Helpers
{
    /// <summary>
    /// 语言映射工具：按语言代码查找字典（先完整匹配，再按语言前缀匹配，均忽略大小写），
    /// 以及项目支持语言、语言资源文件名和从右到左语言的判断。
    /// </summary>
    public static class LanguageMappingHelper
    {
        private const string DefaultCultureName = "en-US";

        /// <summary>
        /// 项目支持的语言；Languages/{name}.xaml 按这些名称提供
        /// </summary>
        private static readonly string[] ProjectCultureNames = { "en-US", "zh-CN" };

        /// <summary>
        /// Compared against the language part only, ignoring case, so ar-SA counts as right to
        /// left.
        /// </summary>
        private static readonly string[] RtlLanguages = { "ar", "he", "fa", "ur" };

        /// <summary>
        /// Unlike TryCreateCulture, an unknown name throws CultureNotFoundException here, and the
        /// name is not trimmed.
        /// </summary>
        public static CultureInfo CreateCulture(string cultureName)
        {
            return new CultureInfo(cultureName);
        }

        /// <summary>
        /// 空白或无效的语言代码返回 false
        /// </summary>
        public static bool TryCreateCulture(string cultureName, out CultureInfo cultureInfo)
        {
            cultureInfo = null;
            if (string.IsNullOrWhiteSpace(cultureName))
                return false;

            try
            {
                // The trimmed name is used, so " zh-CN " succeeds.
                cultureInfo = new CultureInfo(cultureName.Trim());
                return true;
            }
            catch (CultureNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// 只按完整语言代码查找（忽略大小写）
        /// </summary>
        public static bool TryGetByCulture<T>(IDictionary<string, T> values, CultureInfo cultureInfo, out string matchedCultureName, out T value)
        {
            return TryFind(values, cultureInfo, key => string.Equals(key, cultureInfo.Name, StringComparison.OrdinalIgnoreCase), null, out matchedCultureName, out value);
        }

        /// <summary>
        /// 先按完整语言代码查找，再按语言前缀（zh-CN 的 zh）查找；filter 不通过的值视为不存在
        /// </summary>
        public static bool TryGetByCultureOrPrefix<T>(IDictionary<string, T> values, CultureInfo cultureInfo, out string matchedCultureName, out T value, Func<T, bool> filter = null)
        {
            if (TryFind(values, cultureInfo, key => string.Equals(key, cultureInfo.Name, StringComparison.OrdinalIgnoreCase), filter, out matchedCultureName, out value))
                return true;

            // Example: looking up zh-TW in the keys {en-US, zh-CN} finds no exact key, then
            // matches zh-CN on the language part zh. When several keys share the language, the
            // first in enumeration order wins, and the filter applies in both passes.
            return TryFind(values, cultureInfo, key => string.Equals(GetLanguage(key), GetLanguage(cultureInfo.Name), StringComparison.OrdinalIgnoreCase), filter, out matchedCultureName, out value);
        }

        /// <summary>
        /// 映射到项目支持的语言：完整匹配，再按语言前缀，否则 en-US
        /// </summary>
        public static CultureInfo NormalizeProjectCulture(CultureInfo cultureInfo)
        {
            // The supported names are rebuilt as a name-to-name dictionary on each call, so the
            // matched key is itself the culture to create; fr-FR matches nothing and becomes
            // en-US.
            var supported = ProjectCultureNames.ToDictionary(name => name, name => name);
            return TryGetByCultureOrPrefix(supported, cultureInfo, out var matched, out _)
                ? CreateCulture(matched)
                : CreateCulture(DefaultCultureName);
        }

        /// <summary>
        /// 语言资源文件名（不含扩展名），如 zh-CN
        /// </summary>
        public static string GetResourceFileName(CultureInfo cultureInfo)
        {
            return NormalizeProjectCulture(cultureInfo).Name;
        }

        public static bool IsRtlLanguage(CultureInfo cultureInfo)
        {
            // A null culture is never right to left.
            return cultureInfo != null && RtlLanguages.Contains(GetLanguage(cultureInfo.Name), StringComparer.OrdinalIgnoreCase);
        }

        private static string GetLanguage(string cultureName)
        {
            // Takes the text before the first hyphen; null gives an empty language.
            return (cultureName ?? string.Empty).Split('-')[0];
        }

        private static bool TryFind<T>(IDictionary<string, T> values, CultureInfo cultureInfo, Func<string, bool> keyMatches, Func<T, bool> filter, out string matchedCultureName, out T value)
        {
            matchedCultureName = string.Empty;
            value = default(T);
            // The invariant culture has an empty Name, so it matches nothing, and
            // NormalizeProjectCulture returns en-US for it.
            if (values == null || cultureInfo == null || string.IsNullOrEmpty(cultureInfo.Name))
                return false;

            foreach (var pair in values)
            {
                // Null keys are skipped instead of being passed to the match test.
                if (pair.Key != null && keyMatches(pair.Key) && (filter == null || filter(pair.Value)))
                {
                    matchedCultureName = pair.Key;
                    value = pair.Value;
                    return true;
                }
            }

            return false;
        }
    }
}
