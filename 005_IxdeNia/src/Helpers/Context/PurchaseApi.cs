/*
 * Holds base addresses for two HTTP services and swaps both for test addresses once, on first use
 * of the class, when running in a test environment.
 */
using IxdeNia.Helpers.Context;

namespace IxdeNia.Helpers.Context
{
    class PurchaseApi
    {
        internal static readonly string HttpUrl = "https://data-service.vendor.example";

        internal static readonly string HttpUrlCommon = "https://apis.common-service.example";

        static PurchaseApi()
        {
            // The assignment also records the test check in AidedBase.ApiIsTest, so that flag is
            // set on every first use, not just in test runs.
            if (AidedBase.ApiIsTest = ContextHelper.IsTestEnv())
            {
                HttpUrl = "http://data-service-test.vendor.example";
                HttpUrlCommon = "https://apis-test.vendor.example";
            }
        }
    }
}
