/*
 * Declares product configuration lookups for a main product and for sub-products addressed by
 * string key. Goods IDs, currency, name and description depend on the culture passed in, while the
 * main PID and the icon path do not.
 */
using System.Collections.Generic;
using System.Globalization;

namespace AccountCenterV3.Services.Interfaces
{
    public interface IProductInfoResolver
    {
        List<int> GetMainProductGoodsIds(CultureInfo cultureInfo);
        int GetMainProductPid();
        string GetMainProductCurrency(CultureInfo cultureInfo);

        List<int> GetSubProductGoodsIds(string subProductKey, CultureInfo cultureInfo);
        string GetSubProductCurrency(string subProductKey, CultureInfo cultureInfo);
        /// <summary>
        /// This overload takes no culture; the overload below returns the PID configured for a
        /// given language.
        /// </summary>
        int GetSubProductPid(string subProductKey);
        /// <summary>
        /// 返回当前语言/地区下配置的子产品 PID。
        /// </summary>
        int GetSubProductPid(string subProductKey, CultureInfo cultureInfo);

        /// <summary>获取子产品图标路径</summary>
        string GetSubProductIconPath(string subProductKey);
        string GetSubProductName(string subProductKey, CultureInfo cultureInfo);
        string GetSubProductDescription(string subProductKey, CultureInfo cultureInfo);
        /// <summary>
        /// Keys from this list are what the other sub-product lookups take as subProductKey.
        /// </summary>
        IReadOnlyList<string> GetSubProductKeys();
        bool HasSubProductLanguage(string subProductKey, CultureInfo cultureInfo);
    }
}
