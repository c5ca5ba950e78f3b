/*
 * Resolves product data (goods ids, pid, currency, names and purchase info) for one main product
 * and a set of keyed sub products, from a mapping configuration that the constructor copies once
 * into its own tables. While copying it drops blank keys and null entries, turns missing default
 * languages into en-US and keys every dictionary case-insensitively, so later edits to the
 * configuration object do not reach these tables. Each lookup picks a per-language entry for a
 * culture through LanguageMappingHelper. The main-product getters and GetSubProductCurrency then
 * fall back to the default language, while the Try methods and HasSubProductLanguage accept only
 * the requested culture. An unknown sub product key gives an empty string, empty list, 0 or false
 * rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Utils.Config;
using AccountCenterV3.Utils.Helpers;

namespace AccountCenterV3.Services.Helpers
{
    /// <summary>
    /// One instance serves three resolver interfaces from the same copied tables, so product info,
    /// entitlement codes and combo purchase info always agree.
    /// </summary>
    public sealed class ExternalProductInfoResolver : IProductInfoResolver, ISubProductEntitlementCodeResolver, IComboProductPurchaseInfoResolver
    {
        /// <summary>
        /// Null when the configuration has no main product; the main-product getters then return
        /// empty results, except GetMainProductPid, which throws.
        /// </summary>
        private readonly MainProductInfoMapping _mainProduct;
        /// <summary>
        /// Keyed with OrdinalIgnoreCase, so "Pro" and "pro" find the same sub product.
        /// </summary>
        private readonly Dictionary<string, SubProductInfoMapping> _subProducts;
        /// <summary>
        /// Keys kept in the source's enumeration order, minus skipped entries; if the source holds
        /// two keys differing only in case, this list has both while the dictionary keeps only the
        /// later value.
        /// </summary>
        private readonly IReadOnlyList<string> _subProductKeys;
        private readonly string _comboFallbackLanguage;

        public ExternalProductInfoResolver(ProductInfoMappingConfiguration configuration)
        {
            // A null configuration is treated as a freshly constructed one instead of throwing.
            configuration = configuration ?? new ProductInfoMappingConfiguration();

            _mainProduct = CloneMainProduct(configuration.MainProduct);
            _subProducts = CloneSubProducts(configuration.SubProducts, out _subProductKeys);
            // A blank fallback becomes en-US, otherwise it is trimmed, e.g. " ja-JP " is stored as
            // "ja-JP".
            _comboFallbackLanguage = string.IsNullOrWhiteSpace(configuration.ComboFallbackLanguage)
                ? "en-US"
                : configuration.ComboFallbackLanguage.Trim();
        }

        public List<int> GetMainProductGoodsIds(CultureInfo cultureInfo)
        {
            // Uses the full fallback chain in ResolveLanguageValue, so a culture with no entry of
            // its own still gets ids from the default language or, failing that, the first entry.
            return ResolveGoodsIds(_mainProduct?.GoodsIdLists, cultureInfo, _mainProduct?.DefaultLanguage);
        }

        public string GetMainProductCurrency(CultureInfo cultureInfo)
        {
            // The same fallback chain as GetMainProductGoodsIds, so for a given culture the
            // currency and goods ids come from the same language entry.
            var mapping = ResolveLanguageValue(_mainProduct?.GoodsIdLists, cultureInfo, _mainProduct?.DefaultLanguage);
            return mapping == null ? string.Empty : NormalizeCurrency(mapping.Currency);
        }

        public int GetMainProductPid()
        {
            // Unlike the other main-product getters, a missing main mapping is an error here
            // rather than an empty result.
            if (_mainProduct == null)
            {
                throw new InvalidOperationException(
                    "Main product mapping is not configured. " +
                    "Please provide ProductInfoMapping.MainProduct.GoodsIdLists with language-specific Pid values.");
            }

            // Prefers the culture reported by the AccountCenterManager singleton; if the instance
            // is null or reports none, it uses a culture built from the main product's default
            // language.
            var cultureInfo = AccountCenterManager.Instance?.GetCurrentCultureInfo() ?? LanguageMappingHelper.CreateCulture(_mainProduct.DefaultLanguage);
            return _mainProduct.GetPidForLanguage(cultureInfo);
        }

        public List<int> GetSubProductGoodsIds(string subProductKey, CultureInfo cultureInfo)
        {
            // Language choice is left to the mapping's own GetGoodsIdsForLanguage; no
            // default-language step is added here.
            var subProduct = GetSubProduct(subProductKey);
            return subProduct == null
                ? new List<int>()
                : subProduct.GetGoodsIdsForLanguage(cultureInfo);
        }

        public string GetSubProductCurrency(string subProductKey, CultureInfo cultureInfo)
        {
            var subProduct = GetSubProduct(subProductKey);
            if (subProduct == null)
            {
                return string.Empty;
            }

            SubProductInfoMapping.LanguageInfoMapping mapping;
            // First the requested culture, then the sub product's default language; a null culture
            // skips straight to the second step because TryGetSubProductLanguageMapping rejects
            // null.
            if (TryGetSubProductLanguageMapping(subProduct, cultureInfo, out mapping))
            {
                return NormalizeCurrency(mapping.Currency);
            }

            if (TryGetSubProductLanguageMapping(subProduct, TryCreateCultureOrNull(subProduct.DefaultLanguage), out mapping))
            {
                return NormalizeCurrency(mapping.Currency);
            }

            return string.Empty;
        }

        public int GetSubProductPid(string subProductKey)
        {
            var subProduct = GetSubProduct(subProductKey);
            // Uses the sub product's default language; if that code cannot become a culture, null
            // is passed on to GetPidForLanguage.
            return subProduct == null ? 0 : subProduct.GetPidForLanguage(TryCreateCultureOrNull(subProduct.DefaultLanguage));
        }

        public int GetSubProductPid(string subProductKey, CultureInfo cultureInfo)
        {
            var subProduct = GetSubProduct(subProductKey);
            return subProduct == null ? 0 : subProduct.GetPidForLanguage(cultureInfo);
        }

        public string GetSubProductIconPath(string subProductKey)
        {
            var subProduct = GetSubProduct(subProductKey);
            // Both an unknown key and a null icon path give an empty string, so callers never
            // receive null.
            return subProduct == null ? string.Empty : subProduct.IconPath ?? string.Empty;
        }

        public string GetSubProductEntitlementProductCode(string subProductKey)
        {
            var subProduct = GetSubProduct(subProductKey);
            // Same null handling as the icon path; the entitlement code is what
            // ISubProductEntitlementCodeResolver callers read per key.
            return subProduct == null ? string.Empty : subProduct.EntitlementProductCode ?? string.Empty;
        }

        public string GetSubProductName(string subProductKey, CultureInfo cultureInfo)
        {
            var subProduct = GetSubProduct(subProductKey);
            return subProduct == null ? string.Empty : subProduct.GetProductNameForLanguage(cultureInfo);
        }

        public string GetSubProductDescription(string subProductKey, CultureInfo cultureInfo)
        {
            var subProduct = GetSubProduct(subProductKey);
            return subProduct == null ? string.Empty : subProduct.GetProductDescriptionForLanguage(cultureInfo);
        }

        /// <summary>
        /// Returns the read-only list built in the constructor, the same instance on every call.
        /// </summary>
        public IReadOnlyList<string> GetSubProductKeys()
        {
            return _subProductKeys;
        }

        public bool HasSubProductLanguage(string subProductKey, CultureInfo cultureInfo)
        {
            var subProduct = GetSubProduct(subProductKey);
            // Checks only the requested culture, with no default-language fallback, so it can be
            // false even when GetSubProductCurrency finds a currency.
            if (subProduct == null || cultureInfo == null)
            {
                return false;
            }

            SubProductInfoMapping.LanguageInfoMapping _;
            return TryGetSubProductLanguageMapping(subProduct, cultureInfo, out _);
        }

        public string GetComboFallbackLanguage()
        {
            // Holds the trimmed value, or en-US when the configuration left it blank.
            return _comboFallbackLanguage;
        }

        public bool TryGetMainProductPurchaseInfo(CultureInfo cultureInfo, out ProductLanguagePurchaseInfo purchaseInfo)
        {
            purchaseInfo = null;
            if (_mainProduct?.GoodsIdLists == null || cultureInfo == null)
            {
                return false;
            }

            LanguageGoodsMapping mapping;
            string resolvedLanguage;
            // A strict lookup with no default-language or first-entry fallback, so false means
            // this culture has no entry of its own.
            if (!LanguageMappingHelper.TryGetByCultureOrPrefix(_mainProduct.GoodsIdLists, cultureInfo, out resolvedLanguage, out mapping) || mapping == null)
            {
                return false;
            }

            // ResolvedLanguage records which entry matched; goods ids are kept only if positive
            // and are de-duplicated, e.g. 5, 0, 5, 7 gives 5 and 7.
            purchaseInfo = new ProductLanguagePurchaseInfo
            {
                ResolvedLanguage = resolvedLanguage ?? string.Empty,
                Pid = mapping.Pid,
                GoodsIds = mapping.GoodsIds == null
                    ? new List<int>()
                    : mapping.GoodsIds.Where(item => item > 0).Distinct().ToList(),
                Currency = NormalizeCurrency(mapping.Currency)
            };
            return true;
        }

        public bool TryGetSubProductPurchaseInfo(string subProductKey, CultureInfo cultureInfo, out ProductLanguagePurchaseInfo purchaseInfo)
        {
            purchaseInfo = null;
            var subProduct = GetSubProduct(subProductKey);
            if (subProduct?.Languages == null || cultureInfo == null)
            {
                return false;
            }

            SubProductInfoMapping.LanguageInfoMapping mapping;
            string resolvedLanguage;
            if (!LanguageMappingHelper.TryGetByCultureOrPrefix(subProduct.Languages, cultureInfo, out resolvedLanguage, out mapping) || mapping == null)
            {
                return false;
            }

            // Only enabled goods with positive ids are listed, so a language whose goods are all
            // disabled still returns true with an empty GoodsIds.
            purchaseInfo = new ProductLanguagePurchaseInfo
            {
                ResolvedLanguage = resolvedLanguage ?? string.Empty,
                Pid = mapping.Pid,
                GoodsIds = mapping.GoodsInfos == null
                    ? new List<int>()
                    : mapping.GoodsInfos.Where(item => item != null && item.IsEnabled && item.Id > 0).Select(item => item.Id).Distinct().ToList(),
                Currency = NormalizeCurrency(mapping.Currency)
            };
            return true;
        }

        public PrivilegeDisplayConfig GetSubProductPrivilegeDisplay(string subProductKey)
        {
            var subProduct = GetSubProduct(subProductKey);
            // An unknown key or a sub product without a display gets a new PrivilegeDisplayConfig
            // instead of null.
            return subProduct != null && subProduct.PrivilegeDisplay != null
                ? subProduct.PrivilegeDisplay.Clone()
                : new PrivilegeDisplayConfig();
        }

        internal MainProductInfoMapping GetMainProductMapping()
        {
            // Hands out the stored mapping object itself, so anything changed through it affects
            // every later lookup.
            return _mainProduct;
        }

        private SubProductInfoMapping GetSubProduct(string subProductKey)
        {
            // Blank keys return null before the lookup; the dictionary comparer makes the match
            // case-insensitive.
            if (string.IsNullOrWhiteSpace(subProductKey) || _subProducts == null)
            {
                return null;
            }

            SubProductInfoMapping result;
            return _subProducts.TryGetValue(subProductKey, out result) ? result : null;
        }

        /// <summary>
        /// A null source stays null, which the getters read as "no main product". A blank default
        /// language becomes en-US, but a non-blank one is kept untrimmed.
        /// </summary>
        private static MainProductInfoMapping CloneMainProduct(MainProductInfoMapping source)
        {
            if (source == null)
            {
                return null;
            }

            return new MainProductInfoMapping
            {
                DefaultLanguage = string.IsNullOrWhiteSpace(source.DefaultLanguage) ? "en-US" : source.DefaultLanguage,
                GoodsIdLists = CloneGoodsIdLists(source.GoodsIdLists)
            };
        }

        private static Dictionary<string, SubProductInfoMapping> CloneSubProducts(
            Dictionary<string, SubProductInfoMapping> source,
            out IReadOnlyList<string> keys)
        {
            // The case-insensitive table and the key list are filled in the same loop, so the same
            // blank-key and null-value entries are skipped in both.
            var clone = new Dictionary<string, SubProductInfoMapping>(StringComparer.OrdinalIgnoreCase);
            var keyList = new List<string>();
            if (source != null)
            {
                foreach (var pair in source)
                {
                    if (string.IsNullOrWhiteSpace(pair.Key) || pair.Value == null)
                    {
                        continue;
                    }

                    clone[pair.Key] = new SubProductInfoMapping
                    {
                        IconPath = pair.Value.IconPath,
                        GlobalProductName = pair.Value.GlobalProductName,
                        EntitlementProductCode = pair.Value.EntitlementProductCode,
                        PrivilegeDisplay = pair.Value.PrivilegeDisplay == null
                            ? new PrivilegeDisplayConfig()
                            : pair.Value.PrivilegeDisplay.Clone(),
                        DefaultLanguage = string.IsNullOrWhiteSpace(pair.Value.DefaultLanguage) ? "en-US" : pair.Value.DefaultLanguage,
                        Languages = CloneSubProductLanguages(pair.Value.Languages)
                    };
                    keyList.Add(pair.Key);
                }
            }

            keys = keyList.AsReadOnly();
            return clone;
        }

        /// <summary>
        /// Non-positive goods ids are dropped first; then a whole language entry is dropped only
        /// when it has no positive id, no positive pid and no currency. E.g. ids 0 and -1, pid 0
        /// and a blank currency are dropped, but the same entry with pid 12 is kept with an empty
        /// list. Duplicate ids survive here and are removed when read.
        /// </summary>
        private static Dictionary<string, LanguageGoodsMapping> CloneGoodsIdLists(Dictionary<string, LanguageGoodsMapping> source)
        {
            var clone = new Dictionary<string, LanguageGoodsMapping>(StringComparer.OrdinalIgnoreCase);
            if (source == null)
            {
                return clone;
            }

            foreach (var pair in source)
            {
                if (string.IsNullOrWhiteSpace(pair.Key) || pair.Value == null)
                {
                    continue;
                }

                var goodsIds = new List<int>();
                // A language entry with a null list counts as one without goods ids.
                foreach (var goodsId in pair.Value.GoodsIds ?? new List<int>())
                {
                    if (goodsId > 0)
                    {
                        goodsIds.Add(goodsId);
                    }
                }

                // An entry with only a pid or only a currency still counts, so currency and pid
                // lookups can match a language that has no goods.
                if (goodsIds.Count == 0 && pair.Value.Pid <= 0 && string.IsNullOrWhiteSpace(pair.Value.Currency))
                {
                    continue;
                }

                clone[pair.Key] = new LanguageGoodsMapping
                {
                    Pid = pair.Value.Pid,
                    Currency = pair.Value.Currency ?? string.Empty,
                    Description = pair.Value.Description ?? string.Empty,
                    GoodsIds = goodsIds
                };
            }

            return clone;
        }

        /// <summary>
        /// Unlike main-product languages, a sub product language is kept even with no goods, pid or
        /// currency; only blank keys and null values are skipped.
        /// </summary>
        private static Dictionary<string, SubProductInfoMapping.LanguageInfoMapping> CloneSubProductLanguages(
            Dictionary<string, SubProductInfoMapping.LanguageInfoMapping> source)
        {
            var clone = new Dictionary<string, SubProductInfoMapping.LanguageInfoMapping>(StringComparer.OrdinalIgnoreCase);
            if (source == null)
            {
                return clone;
            }

            foreach (var pair in source)
            {
                if (string.IsNullOrWhiteSpace(pair.Key) || pair.Value == null)
                {
                    continue;
                }

                clone[pair.Key] = new SubProductInfoMapping.LanguageInfoMapping
                {
                    Pid = pair.Value.Pid,
                    GoodsInfos = CloneSubProductGoodsInfos(pair.Value.GoodsInfos),
                    ProductName = pair.Value.ProductName,
                    ProductDescription = pair.Value.ProductDescription,
                    Currency = pair.Value.Currency ?? string.Empty
                };
            }

            return clone;
        }

        /// <summary>
        /// Drops null items and non-positive ids but keeps disabled goods and duplicate ids;
        /// TryGetSubProductPurchaseInfo filters on IsEnabled and removes duplicates later.
        /// </summary>
        private static List<SubProductInfoMapping.SubProductGoods> CloneSubProductGoodsInfos(
            List<SubProductInfoMapping.SubProductGoods> source)
        {
            var clone = new List<SubProductInfoMapping.SubProductGoods>();
            if (source == null)
            {
                return clone;
            }

            foreach (var item in source)
            {
                if (item == null || item.Id <= 0)
                {
                    continue;
                }

                clone.Add(new SubProductInfoMapping.SubProductGoods
                {
                    Id = item.Id,
                    IsEnabled = item.IsEnabled
                });
            }

            return clone;
        }

        private static List<int> ResolveGoodsIds(
            Dictionary<string, LanguageGoodsMapping> mappings,
            CultureInfo cultureInfo,
            string defaultLanguage)
        {
            var mapping = ResolveLanguageValue(mappings, cultureInfo, defaultLanguage);
            // A null map or no matching entry gives an empty list, never null.
            return mapping?.GoodsIds?.Where(item => item > 0).Distinct().ToList() ?? new List<int>();
        }

        /// <summary>
        /// Three steps: requested culture, then default language, then the first entry in
        /// enumeration order. E.g. entries for de-DE and fr-FR, culture ja-JP and default en-US:
        /// neither lookup hits, so the de-DE or fr-FR entry that enumerates first is returned. A
        /// null or empty map gives null.
        /// </summary>
        private static T ResolveLanguageValue<T>(
            Dictionary<string, T> mappings,
            CultureInfo cultureInfo,
            string defaultLanguage) where T : class
        {
            if (mappings == null || mappings.Count == 0)
            {
                return default(T);
            }

            T value;
            if (TryGetLanguageValue(mappings, cultureInfo, out value))
            {
                return value;
            }

            if (TryGetLanguageValue(mappings, TryCreateCultureOrNull(defaultLanguage), out value))
            {
                return value;
            }

            foreach (var pair in mappings)
            {
                // Returns on the first pass, so only one entry is ever taken.
                return pair.Value;
            }

            return default(T);
        }

        private static bool TryGetLanguageValue<T>(
            Dictionary<string, T> mappings,
            CultureInfo cultureInfo,
            out T value) where T : class
        {
            string _;
            // Discards the resolved language name, since ResolveLanguageValue needs only the
            // mapped value.
            return LanguageMappingHelper.TryGetByCultureOrPrefix(mappings, cultureInfo, out _, out value);
        }

        private static bool TryGetSubProductLanguageMapping(
            SubProductInfoMapping mapping,
            CultureInfo cultureInfo,
            out SubProductInfoMapping.LanguageInfoMapping languageMapping)
        {
            languageMapping = null;
            // Rejects a null mapping, no languages or a null culture before the helper runs, so
            // callers can pass the result of TryCreateCultureOrNull directly.
            if (mapping?.Languages == null || mapping.Languages.Count == 0 || cultureInfo == null)
            {
                return false;
            }

            string _;
            return LanguageMappingHelper.TryGetByCultureOrPrefix(mapping.Languages, cultureInfo, out _, out languageMapping);
        }

        private static CultureInfo TryCreateCultureOrNull(string languageCode)
        {
            CultureInfo cultureInfo;
            // Null when the code cannot become a culture, which the lookups above treat as "no
            // match".
            return LanguageMappingHelper.TryCreateCulture(languageCode, out cultureInfo) ? cultureInfo : null;
        }

        private static string NormalizeCurrency(string currency)
        {
            // Null or blank gives an empty string; otherwise the value is trimmed and upper-cased,
            // e.g. " usd " becomes "USD".
            return string.IsNullOrWhiteSpace(currency) ? string.Empty : currency.Trim().ToUpperInvariant();
        }
    }
}
