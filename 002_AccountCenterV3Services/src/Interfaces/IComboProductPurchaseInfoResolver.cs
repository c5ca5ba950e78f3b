/*
 * Contract for per-language purchase data of the main and sub products in a combo purchase, plus
 * the fallback language to use when a culture has none.
 */
using System.Globalization;

namespace AccountCenterV3.Services.Interfaces
{
    /// <summary>
    /// 组合购买信息解析接口
    /// </summary>
    public interface IComboProductPurchaseInfoResolver
    {
        string GetComboFallbackLanguage();

        bool TryGetMainProductPurchaseInfo(CultureInfo cultureInfo, out ProductLanguagePurchaseInfo purchaseInfo);

        bool TryGetSubProductPurchaseInfo(string subProductKey, CultureInfo cultureInfo, out ProductLanguagePurchaseInfo purchaseInfo);
    }
}
