/*
 * Resolves product display text: the configured product name, and a localized value picked from a
 * culture-keyed dictionary through a chain of fallbacks.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AccountCenterV3.Utils.Helpers;

namespace AccountCenterV3.Utils.Config
{
    /// <summary>
    /// 产品显示解析器 - 解析产品名称及按语言本地化的显示值
    /// </summary>
    public static class ProductDisplayResolver
    {
        public static string ResolveProductName(ProductConfigSection product, CultureInfo cultureInfo)
        {
            if (product == null)
            {
                return string.Empty;
            }

            // A missing name gives an empty string, so callers always get a non-null result.
            return product.ProductName ?? string.Empty;
        }

        public static string ResolveLocalizedValue(
            Dictionary<string, string> values,
            CultureInfo cultureInfo)
        {
            if (values == null || values.Count == 0)
            {
                return null;
            }

            string matchedCultureName;
            string matchedValue;
            // Lookup order is the requested culture, then en-US, then the first non-blank entry;
            // blank values are skipped at every step.
            if (LanguageMappingHelper.TryGetByCultureOrPrefix(
                    values,
                    cultureInfo,
                    out matchedCultureName,
                    out matchedValue,
                    value => !string.IsNullOrWhiteSpace(value)))
            {
                return matchedValue;
            }

            // Example: for {"en-US": "A", "zh-CN": " "} and a zh-CN culture, the blank zh-CN value
            // is skipped and this step returns A.
            if (LanguageMappingHelper.TryGetByCultureOrPrefix(
                    values,
                    LanguageMappingHelper.CreateCulture("en-US"),
                    out matchedCultureName,
                    out matchedValue,
                    value => !string.IsNullOrWhiteSpace(value)))
            {
                return matchedValue;
            }

            // Uses dictionary enumeration order; if every value is blank, FirstOrDefault yields
            // the default pair, whose Value is null.
            return values.FirstOrDefault(item => !string.IsNullOrWhiteSpace(item.Value)).Value;
        }
    }
}
