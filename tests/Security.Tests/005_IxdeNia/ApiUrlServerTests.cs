/*
 * Checks the URL that ApiUrlServer gives for each ApiType under each mix of the "actest" marker
 * file and Evritra_PayServer.IsEnvInitialized. Urls sets those two inputs and reruns the class's
 * static initializer so the hosts are chosen again. It then joins six URLs with spaces. Afterwards
 * it deletes the marker and resets the payment type, so the next case starts from the default
 * path. The constructor sends every redirected host to a closed port, since no request is made
 * here.
 */
using System.IO;
using System.Linq;
using global::IxdeNia.Services;
using Xunit;

namespace Security.Tests.IxdeNia
{
    public class ApiUrlServerTests
    {
        public ApiUrlServerTests()
        {
            IxdeNiaTestHost.ServeFrom(null);
        }

        /// <summary>The hosts are chosen when ApiUrlServer is first used; each case runs that choice again.</summary>
        private static string Urls(bool testEnv, bool evritra)
        {
            // The marker sits beside the product's assembly, and writing it with empty content is
            // enough to select the test hosts.
            string actest = Path.Combine(Path.GetDirectoryName(typeof(ApiUrlServer).Assembly.Location), "actest");
            if (testEnv) File.WriteAllText(actest, "");
            Evritra_PayServer.IsEnvInitialized = evritra;
            try
            {
                // Invoking TypeInitializer reruns the static constructor, which is where the host
                // choice is made; without it, the first case's hosts would stay for all four
                // cases.
                typeof(ApiUrlServer).TypeInitializer.Invoke(null, null);
                return string.Join(" ", new[] { ApiType.POST_GOODS, ApiType.GET_SMSCODE, ApiType.GET_ORDER, ApiType.POST_QRCODE, ApiType.GET_ORDERPOLLING, ApiType.GET_APPCONFIG }
                    .Select(ApiUrlServer.GetApiUrl));
            }
            finally
            {
                File.Delete(actest);
                IxdeNiaTestHost.ResetPaymentType();
            }
        }

        [Fact]
        public void HostsAndPathsFollowTheEnvironmentAndThePaymentType()
        {
            try
            {
                Assert.Equal("https://data-service.vendor.example/api/v1/goods https://apis.shop.example/v1/sms-code https://apis.shop.example/v1/cart " +
                    "https://apis.shop.example/v1/sanliuling/qrcode https://apis.shop.example/v1/cart/order https://apis.shop.example/api/v1/external/app/config",
                    Urls(false, false));
                Assert.Equal("https://data-service.vendor.example/api/v1/goods https://order.shop.example/api/v1/external/sms-code https://order.shop.example/api/v1/external/cart " +
                    "https://order.shop.example/api/v1/external/trade/pay https://order.shop.example/api/v1/external/cart/order https://order.shop.example/api/v1/external/app/config",
                    Urls(false, true));
                Assert.Equal("http://data-service-test.vendor.example/api/v1/goods https://apis-test.vendor.example/v1/sms-code https://apis-test.vendor.example/v1/cart " +
                    "https://apis-test.vendor.example/v1/sanliuling/qrcode https://apis-test.vendor.example/v1/cart/order https://apis-test.vendor.example/api/v1/external/app/config",
                    Urls(true, false));
                // With both inputs set, only the first two URLs are pinned.
                Assert.StartsWith("http://data-service-test.vendor.example/api/v1/goods https://order-test.vendor.example/api/v1/external/sms-code", Urls(true, true));
            }
            finally
            {
                // Reruns the choice with neither input, so later tests in the run see the
                // production hosts on the default path.
                Urls(false, false);
            }
        }
    }
}
