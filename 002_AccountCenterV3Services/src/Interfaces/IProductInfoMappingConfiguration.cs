/*
 * Maps products and goods by language and turns a CultureInfo into the matching entry. Main and
 * sub products share one lookup order. First the requested culture is tried against the dictionary
 * keys through LanguageMappingHelper. If that fails, or if the dictionary is empty or the culture
 * is null, the DefaultLanguage key is tried instead. PID getters build on this lookup and throw
 * when no positive Pid is found, while the name, description and goods getters fall back to empty
 * values. ResolveLanguageCode reports which code matched, or a best-effort code when nothing did.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AccountCenterV3.Utils.Config;
using AccountCenterV3.Utils.Helpers;

namespace AccountCenterV3.Services.Interfaces
{
    /// <summary>
    /// 启动时注入的产品/商品映射配置
    /// </summary>
    public class ProductInfoMappingConfiguration
    {
        public string ComboFallbackLanguage { get; set; } = "en-US";

        public MainProductInfoMapping MainProduct { get; set; } = new MainProductInfoMapping();

        /// <summary>
        /// The default dictionary compares keys case-insensitively. A dictionary assigned through
        /// the setter keeps whatever comparer it was built with.
        /// </summary>
        public Dictionary<string, SubProductInfoMapping> SubProducts { get; set; } = new Dictionary<string, SubProductInfoMapping>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// 主产品映射配置。
    /// </summary>
    public class MainProductInfoMapping
    {
        /// <summary>
        /// Keyed by language code and matched against the requested culture. The default instance
        /// ignores key case.
        /// </summary>
        public Dictionary<string, LanguageGoodsMapping> GoodsIdLists { get; set; } = new Dictionary<string, LanguageGoodsMapping>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Fallback key used when the requested culture has no entry. It must be accepted by
        /// LanguageMappingHelper.TryCreateCulture, or the fallback finds nothing.
        /// </summary>
        public string DefaultLanguage { get; set; } = "en-US";

        /// <summary>
        /// Returns the resolved entry's Pid only when it is positive. A missing entry or a Pid of 0
        /// throws, and the message names the code from ResolveLanguageCode. Example: a fr-FR
        /// culture with no fr-FR entry, and a DefaultLanguage entry whose Pid is 0, throws.
        /// </summary>
        public int GetPidForLanguage(CultureInfo cultureInfo)
        {
            var mapping = GetLanguageMapping(cultureInfo);
            if (mapping != null && mapping.Pid > 0)
            {
                return mapping.Pid;
            }

            var resolvedLanguageCode = ResolveLanguageCode(cultureInfo);
            throw new InvalidOperationException(
                $"Main product PID is not configured for language '{resolvedLanguageCode}'. Please set ProductInfoMapping.MainProduct.GoodsIdLists[{resolvedLanguageCode}].Pid or ensure DefaultLanguage points to a language entry with a valid Pid.");
        }

        /// <summary>
        /// Returns null when neither the culture nor DefaultLanguage matches an entry, so callers
        /// must null-check the result.
        /// </summary>
        public LanguageGoodsMapping GetLanguageMappingOrDefault(CultureInfo cultureInfo)
        {
            // 使用和GetLanguageMapping()一样的解析逻辑
            return GetLanguageMapping(cultureInfo);
        }

        /// <summary>
        /// Returns the code that the lookup matched. When nothing matched, it falls back to the
        /// culture's own Name. If the culture is null it uses DefaultLanguage, and if both are null
        /// it returns an empty string. So an unmatched fr-FR with no usable default still yields
        /// fr-FR.
        /// </summary>
        public string ResolveLanguageCode(CultureInfo cultureInfo)
        {
            string resolvedLanguageCode;
            if (TryResolveLanguageCode(cultureInfo, out resolvedLanguageCode))
            {
                return resolvedLanguageCode;
            }

            return cultureInfo != null ? cultureInfo.Name : DefaultLanguage ?? string.Empty;
        }

        private LanguageGoodsMapping GetLanguageMapping(CultureInfo cultureInfo)
        {
            LanguageGoodsMapping mapping;
            string resolvedLanguageCode;
            return TryGetLanguageMapping(cultureInfo, out mapping, out resolvedLanguageCode) ? mapping : null;
        }

        private bool TryGetLanguageMapping(CultureInfo cultureInfo, out LanguageGoodsMapping mapping)
        {
            string resolvedLanguageCode;
            return TryGetLanguageMapping(cultureInfo, out mapping, out resolvedLanguageCode);
        }

        private bool TryResolveLanguageCode(CultureInfo cultureInfo, out string resolvedLanguageCode)
        {
            resolvedLanguageCode = string.Empty;

            LanguageGoodsMapping mapping;
            return TryGetLanguageMapping(cultureInfo, out mapping, out resolvedLanguageCode);
        }

        /// <summary>
        /// Core lookup order: an empty or null dictionary, or a null culture, goes straight to
        /// DefaultLanguage. Otherwise the culture is tried first and DefaultLanguage second. Both
        /// out values are reset first, so a failed path leaves null and an empty string.
        /// </summary>
        private bool TryGetLanguageMapping(
            CultureInfo cultureInfo,
            out LanguageGoodsMapping mapping,
            out string resolvedLanguageCode)
        {
            mapping = null;
            resolvedLanguageCode = string.Empty;

            if ((GoodsIdLists == null || GoodsIdLists.Count == 0) || cultureInfo == null)
            {
                // A null culture cannot be matched, so only the default key is tried.
                return TryGetLanguageMappingByKey(DefaultLanguage, out mapping, out resolvedLanguageCode);
            }

            if (TryGetLanguageMappingByKeyOrPrefix(cultureInfo, out mapping, out resolvedLanguageCode))
            {
                return true;
            }

            return TryGetLanguageMappingByKey(DefaultLanguage, out mapping, out resolvedLanguageCode);
        }

        private bool TryGetLanguageMappingByKey(string languageCode, out LanguageGoodsMapping mapping, out string resolvedLanguageCode)
        {
            // DefaultLanguage is first turned into a CultureInfo. A value the helper rejects ends
            // the lookup with no mapping and an empty code.
            if (!LanguageMappingHelper.TryCreateCulture(languageCode, out var requestedCulture))
            {
                mapping = null;
                resolvedLanguageCode = string.Empty;
                return false;
            }

            return LanguageMappingHelper.TryGetByCulture(GoodsIdLists, requestedCulture, out resolvedLanguageCode, out mapping);
        }

        private bool TryGetLanguageMappingByKeyOrPrefix(CultureInfo cultureInfo, out LanguageGoodsMapping mapping, out string resolvedLanguageCode)
        {
            return LanguageMappingHelper.TryGetByCultureOrPrefix(GoodsIdLists, cultureInfo, out resolvedLanguageCode, out mapping);
        }
    }

    /// <summary>
    /// 单语言商品映射。
    /// </summary>
    public class LanguageGoodsMapping
    {
        /// <summary>
        /// GetPidForLanguage treats a Pid of 0 or less as not configured.
        /// </summary>
        public int Pid { get; set; }

        public List<int> GoodsIds { get; set; } = new List<int>();

        public string Currency { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;
    }

    /// <summary>
    /// 按语言解析后的主商品采购信息。
    /// </summary>
    public sealed class ProductLanguagePurchaseInfo
    {
        public string ResolvedLanguage { get; set; }

        public int Pid { get; set; }

        public List<int> GoodsIds { get; set; } = new List<int>();

        public string Currency { get; set; } = string.Empty;
    }

    /// <summary>
    /// 子产品映射配置
    /// </summary>
    public class SubProductInfoMapping
    {
        public string IconPath { get; set; }

        public string GlobalProductName { get; set; }

        public string EntitlementProductCode { get; set; }

        public PrivilegeDisplayConfig PrivilegeDisplay { get; set; } = new PrivilegeDisplayConfig();

        /// <summary>
        /// Uses the same lookup rules and the same default key comparer as MainProduct's
        /// GoodsIdLists.
        /// </summary>
        public Dictionary<string, LanguageInfoMapping> Languages { get; set; } = new Dictionary<string, LanguageInfoMapping>(StringComparer.OrdinalIgnoreCase);

        public string DefaultLanguage { get; set; } = "en-US";

        /// <summary>
        /// Same contract as the main product's GetPidForLanguage: it returns a positive Pid or
        /// throws InvalidOperationException.
        /// </summary>
        public int GetPidForLanguage(CultureInfo cultureInfo)
        {
            var mapping = GetLanguageMapping(cultureInfo);
            if (mapping != null && mapping.Pid > 0)
            {
                return mapping.Pid;
            }

            var resolvedLanguageCode = ResolveLanguageCode(cultureInfo);
            throw new InvalidOperationException(
                $"Sub product PID is not configured for language '{resolvedLanguageCode}'. Please set SubProductInfoMapping.Languages[{resolvedLanguageCode}].Pid or ensure DefaultLanguage points to a language entry with a valid Pid.");
        }

        public string ResolveLanguageCode(CultureInfo cultureInfo)
        {
            string resolvedLanguageCode;
            if (TryResolveLanguageCode(cultureInfo, out resolvedLanguageCode))
            {
                return resolvedLanguageCode;
            }

            return cultureInfo != null ? cultureInfo.Name : DefaultLanguage ?? string.Empty;
        }

        /// <summary>
        /// Builds a new list of the resolved entry's goods ids in first-seen order. Null entries,
        /// disabled goods, ids of 0 or less and repeated ids are skipped. Example: (5, enabled),
        /// (5, enabled), (0, enabled), (7, disabled), (9, enabled) give [5, 9]. No entry gives an
        /// empty list.
        /// </summary>
        public List<int> GetGoodsIdsForLanguage(CultureInfo cultureInfo)
        {
            var result = new List<int>();
            var mapping = GetLanguageMapping(cultureInfo);
            if (mapping == null || mapping.GoodsInfos == null)
            {
                return result;
            }

            var seen = new HashSet<int>();
            foreach (var goods in mapping.GoodsInfos)
            {
                // seen.Add is checked last, so a skipped item never marks its id as seen. A
                // disabled copy therefore does not block a later enabled copy of the same id.
                if (goods == null || !goods.IsEnabled || goods.Id <= 0 || !seen.Add(goods.Id))
                {
                    continue;
                }

                result.Add(goods.Id);
            }

            return result;
        }

        /// <summary>
        /// A per-language name that is null or whitespace falls back to GlobalProductName, and then
        /// to an empty string.
        /// </summary>
        public string GetProductNameForLanguage(CultureInfo cultureInfo)
        {
            var mapping = GetLanguageMapping(cultureInfo);
            if (mapping != null && !string.IsNullOrWhiteSpace(mapping.ProductName))
            {
                return mapping.ProductName;
            }

            return GlobalProductName ?? string.Empty;
        }

        /// <summary>
        /// Unlike the name, the description has no global fallback. No entry, or no text, gives an
        /// empty string.
        /// </summary>
        public string GetProductDescriptionForLanguage(CultureInfo cultureInfo)
        {
            var mapping = GetLanguageMapping(cultureInfo);
            return mapping?.ProductDescription ?? string.Empty;
        }

        private LanguageInfoMapping GetLanguageMapping(CultureInfo cultureInfo)
        {
            LanguageInfoMapping mapping;
            string resolvedLanguageCode;
            return TryGetLanguageMapping(cultureInfo, out mapping, out resolvedLanguageCode) ? mapping : null;
        }

        private bool TryGetLanguageMapping(
            CultureInfo cultureInfo,
            out LanguageInfoMapping mapping)
        {
            string resolvedLanguageCode;
            return TryGetLanguageMapping(cultureInfo, out mapping, out resolvedLanguageCode);
        }

        private bool TryResolveLanguageCode(
            CultureInfo cultureInfo,
            out string resolvedLanguageCode)
        {
            resolvedLanguageCode = string.Empty;

            LanguageInfoMapping mapping;
            return TryGetLanguageMapping(cultureInfo, out mapping, out resolvedLanguageCode);
        }

        /// <summary>
        /// Mirrors the main product's lookup order, but runs over Languages instead of
        /// GoodsIdLists.
        /// </summary>
        private bool TryGetLanguageMapping(
            CultureInfo cultureInfo,
            out LanguageInfoMapping mapping,
            out string resolvedLanguageCode)
        {
            mapping = null;
            resolvedLanguageCode = string.Empty;

            if ((Languages == null || Languages.Count == 0) || cultureInfo == null)
            {
                return TryGetLanguageMappingByKey(DefaultLanguage, out mapping, out resolvedLanguageCode);
            }

            if (TryGetLanguageMappingByKeyOrPrefix(cultureInfo, out mapping, out resolvedLanguageCode))
            {
                return true;
            }

            return TryGetLanguageMappingByKey(DefaultLanguage, out mapping, out resolvedLanguageCode);
        }

        private bool TryGetLanguageMappingByKey(
            string languageCode,
            out LanguageInfoMapping mapping,
            out string resolvedLanguageCode)
        {
            if (!LanguageMappingHelper.TryCreateCulture(languageCode, out var requestedCulture))
            {
                mapping = null;
                resolvedLanguageCode = string.Empty;
                return false;
            }

            return LanguageMappingHelper.TryGetByCulture(Languages, requestedCulture, out resolvedLanguageCode, out mapping);
        }

        private bool TryGetLanguageMappingByKeyOrPrefix(
            CultureInfo cultureInfo,
            out LanguageInfoMapping mapping,
            out string resolvedLanguageCode)
        {
            return LanguageMappingHelper.TryGetByCultureOrPrefix(
                Languages,
                cultureInfo,
                out resolvedLanguageCode,
                out mapping);
        }

        public class SubProductGoods
        {
            public int Id { get; set; }

            public bool IsEnabled { get; set; }
        }

        public class LanguageInfoMapping
        {
            public int Pid { get; set; }

            public string ProductName { get; set; }

            public string ProductDescription { get; set; }

            /// <summary>
            /// Entries may be null or disabled. GetGoodsIdsForLanguage filters them out.
            /// </summary>
            public List<SubProductGoods> GoodsInfos { get; set; } = new List<SubProductGoods>();

            public string Currency { get; set; } = string.Empty;
        }
    }
}
