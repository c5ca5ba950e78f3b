using System;
using System.Net;
using System.Reflection;

namespace Security.Tests.IxdeNia
{
    /// <summary>
    /// Lets 005's classes load under Mono and sends their fixed hosts to a local server.
    /// TSChinesePurchaseBaseHelper (read by ApiUrlServer) and the pay page name window types in their
    /// fields: WpfTypeLoad hands Mono those names.
    /// </summary>
    internal static class IxdeNiaTestHost
    {
        private static readonly string[] Hosts =
        {
            "https://data-service.vendor.example/", "http://data-service-test.vendor.example/",
            "https://apis.shop.example/", "https://apis-test.vendor.example/",
            "https://order.shop.example/", "https://order-test.vendor.example/"
        };

        private static readonly Redirect Creator = new Redirect();

        static IxdeNiaTestHost()
        {
            WpfTypeLoad.Allow();
            foreach (string host in Hosts)
            {
                WebRequest.RegisterPrefix(host, Creator);
            }
        }

        /// <summary>Requests to the product's hosts go to this base URL (null: to a closed port).</summary>
        public static void ServeFrom(string baseUrl)
        {
            Creator.BaseUrl = baseUrl ?? "http://127.0.0.1:1";
        }

        /// <summary>
        /// Back to the default payment path: TSChinesePurchaseBaseHelper.PaymentType keeps the last
        /// path it saw once no environment is set.
        /// </summary>
        public static void ResetPaymentType()
        {
            global::IxdeNia.Services.Evritra_PayServer.IsEnvInitialized = false;
            typeof(global::IxdeNia.Helpers.TSChinesePurchaseBaseHelper).GetField("_paymentType", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, global::IxdeNia.Models.PaymentType.Default);
        }

        private sealed class Redirect : IWebRequestCreate
        {
            public string BaseUrl { get; set; } = "http://127.0.0.1:1";

            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateHttp(BaseUrl + uri.PathAndQuery);
            }
        }
    }
}
