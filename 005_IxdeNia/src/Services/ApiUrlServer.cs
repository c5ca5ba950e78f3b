/*
 * Picks two API hosts once, from the test-environment check and the payment type, and builds full
 * endpoint URLs from them by API type. The static constructor also stores the test result in
 * AidedBase.ApiIsTest, so that flag is only set once this class is first touched. GetApiUrl
 * appends a path to one of the hosts; only the goods endpoint uses HttpUrl, every other type uses
 * HttpUrlCommon.
 */
using IxdeNia.Helpers;
using IxdeNia.Helpers.Context;
using IxdeNia.Models;

namespace IxdeNia.Services
{
    static class ApiUrlServer
    {
        internal static readonly string HttpUrl;
        internal static readonly string HttpUrlCommon;
        /// <summary>
        /// Runs once, before the first member access, so the hosts chosen here stay fixed for the
        /// process even if PaymentType later changes.
        /// </summary>
        static ApiUrlServer()
        {
            HttpUrl = "https://data-service.vendor.example";
            HttpUrlCommon = "https://apis.shop.example";
            AidedBase.ApiIsTest = ContextHelper.IsTestEnv();
            if (AidedBase.ApiIsTest)
            {
                HttpUrl = "http://data-service-test.vendor.example";
                HttpUrlCommon = "https://apis-test.vendor.example";
                // Evritra uses its own order host in each environment, replacing the common host
                // chosen above.
                if (TSChinesePurchaseBaseHelper.PaymentType == PaymentType.Payment_Evritra)
                {
                    HttpUrlCommon = "https://order-test.vendor.example";
                }
            }
            else
            {
                if (TSChinesePurchaseBaseHelper.PaymentType == PaymentType.Payment_Evritra)
                {
                    HttpUrlCommon = "https://order.shop.example";
                }
            }

        }

        /// <summary>
        /// PaymentType is read again on every call, so the path style follows the current type
        /// while the host stays the one picked at startup. An ApiType not listed returns an empty
        /// string rather than throwing.
        /// </summary>
        public static string GetApiUrl(ApiType apiType)
        {
            switch (apiType)
            {
                case ApiType.POST_GOODS:
                    return HttpUrl + "/api/v1/goods";
                case ApiType.GET_SMSCODE:
                    // Evritra paths are under /api/v1/external; other payment types use the
                    // shorter /v1 paths.
                    if (TSChinesePurchaseBaseHelper.PaymentType == PaymentType.Payment_Evritra) return HttpUrlCommon + "/api/v1/external/sms-code";
                    return HttpUrlCommon + "/v1/sms-code";
                case ApiType.GET_ORDER:
                    if (TSChinesePurchaseBaseHelper.PaymentType == PaymentType.Payment_Evritra) return HttpUrlCommon + "/api/v1/external/cart";
                    return HttpUrlCommon + "/v1/cart";
                case ApiType.POST_QRCODE:
                    if (TSChinesePurchaseBaseHelper.PaymentType == PaymentType.Payment_Evritra) return HttpUrlCommon + "/api/v1/external/trade/pay";
                    return HttpUrlCommon + "/v1/sanliuling/qrcode";
                case ApiType.GET_ORDERPOLLING:
                    if (TSChinesePurchaseBaseHelper.PaymentType == PaymentType.Payment_Evritra) return HttpUrlCommon + "/api/v1/external/cart/order";
                    return HttpUrlCommon + "/v1/cart/order";
                // The config path is the same for every payment type, unlike the other common
                // endpoints.
                case ApiType.GET_APPCONFIG:
                    return HttpUrlCommon + "/api/v1/external/app/config";
                default:
                    return string.Empty;
            }
        }
    }
}
