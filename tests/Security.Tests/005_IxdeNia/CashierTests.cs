/*
 * Drives Evritra_PayServer through Init, CreateOrder, PayOrder, PaymentOrderPolling and
 * StartPayAsync. A LocalHttpServer answers each request by path from _replies and records every
 * request body in _bodies. The constructor sets the environment flag and seeds the app-config
 * reply with a private key encrypted under Key and IV. It hands TSChinesePurchaseInitHelper the
 * same pair, so Init succeeds only when the two agree. Dispose clears the singleton's cached app
 * info through reflection, along with the key pair and the payment type, so each test's Init
 * starts fresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using global::IxdeNia.Helpers;
using global::IxdeNia.Helpers.Context;
using global::IxdeNia.Models;
using global::IxdeNia.Services;
using Xunit;

namespace Security.Tests.IxdeNia
{
    /// <summary>
    /// The cashier path (Evritra_PayServer): app config, order, the cashier stand-in and the polling,
    /// against replies answered locally.
    /// </summary>
    public class CashierTests : IDisposable
    {
        /// <summary>
        /// Key and IV are 16 UTF-8 bytes each, so Encrypt runs AES-128 with the CBC mode and PKCS7
        /// padding that Aes.Create uses by default.
        /// </summary>
        private const string Key = "0123456789abcdef";
        private const string IV = "fedcba9876543210";
        /// <summary>
        /// Keyed by request path; a test may replace an entry while running to change what the next
        /// request receives.
        /// </summary>
        private readonly Dictionary<string, string> _replies = new Dictionary<string, string>();
        /// <summary>
        /// Written on the listener thread and read on the test thread, hence the lock in Answer and
        /// in the spin-wait.
        /// </summary>
        private readonly List<string> _bodies = new List<string>();
        private readonly LocalHttpServer _server;

        public CashierTests()
        {
            IxdeNiaTestHost.ServeFrom(null);
            _server = new LocalHttpServer(Answer);
            IxdeNiaTestHost.ServeFrom(_server.BaseUrl);
            Evritra_PayServer.IsEnvInitialized = true;
            _replies["/api/v1/external/app/config"] = "{\"code\":200,\"data\":{\"app_id\":\"1001\",\"mch_id\":\"2002\",\"pri_key\":\"" + Encrypt("pri-key") + "\"}}";
            _replies["/api/v1/external/cart"] = "{\"code\":200,\"data\":{\"cart_id\":\"c1\",\"pay_notify\":\"https://notify.example\"," +
                "\"goods\":[{\"goods_name\":\"1 year\",\"goods_id\":\"g12\",\"total_price\":19.9,\"description\":\"d\"}]}}";
            TSChinesePurchaseInitHelper.SetPayKey(Key, IV);
        }

        public void Dispose()
        {
            // The field belongs to the instance that GetInstance returns; nulling it keeps this
            // test's decrypted app info from carrying into a later test's Init.
            typeof(Evritra_PayServer).GetField("_evritraAppInfo", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Evritra_PayServer.GetInstance(), null);
            TSChinesePurchaseInitHelper.SetPayKey(null, null);
            IxdeNiaTestHost.ResetPaymentType();
            _server.Dispose();
        }

        private string Answer(HttpListenerRequest request)
        {
            using (StreamReader reader = new StreamReader(request.InputStream))
            {
                lock (_bodies) _bodies.Add(reader.ReadToEnd());
            }
            string reply;
            // An unknown path gets a JSON body with code 404 under an HTTP 200 status, not an HTTP
            // error.
            return _replies.TryGetValue(request.Url.AbsolutePath, out reply) ? reply : "{\"code\":404}";
        }

        private static string Encrypt(string text)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(Encoding.UTF8.GetBytes(Key), Encoding.UTF8.GetBytes(IV)))
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        [Fact]
        public void OrderIsCreatedButTheCashierStandInReportsNoPayment()
        {
            Evritra_PayServer server = Evritra_PayServer.GetInstance();
            Assert.True(server.Init(IntPtr.Zero, 12, 34));

            DeviceIDPayParam param;
            Assert.Equal(LYPayError.ERROR_SUCCEED, server.CreateOrder(12, "13800138000", "123456", out param));
            Assert.Contains("\"phone\":\"13800138000\"", _bodies[_bodies.Count - 1]);
            Assert.Equal("c1", param.MchNo);
            // total_price 19.9 in the cart reply becomes Amount 1990, that is, the price in
            // hundredths.
            Assert.Equal(1990, param.Amount);

            // PayOrder answers PAYCANCEL even though CreateOrder succeeded.
            Assert.Equal(LYSDKError.PAYCANCEL, server.PayOrder(param));
        }

        [Fact]
        public void CashierNeedsTheKeyToDecryptAndTheServerToAcceptTheSmsCode()
        {
            Evritra_PayServer server = Evritra_PayServer.GetInstance();
            // With Key and IV swapped, the private key in the config reply does not decrypt, so
            // Init returns false.
            TSChinesePurchaseInitHelper.SetPayKey(IV, Key);
            Assert.False(server.Init(IntPtr.Zero, 12, 34));

            TSChinesePurchaseInitHelper.SetPayKey(Key, IV);
            Assert.True(server.Init(IntPtr.Zero, 12, 34));
            // Code 200001 in the cart reply maps to ERROR_SMSCODE.
            _replies["/api/v1/external/cart"] = "{\"code\":200001,\"msg\":\"sms code\"}";
            DeviceIDPayParam param;
            Assert.Equal(LYPayError.ERROR_SMSCODE, server.CreateOrder(12, "13800138000", "000000", out param));
        }

        [Fact]
        public void PollingReportsPaidOnlyForThisCartsConfirmedOrder()
        {
            // The cart_id matches the polled "c1" and status 3 counts as confirmed; reg_code
            // reaches the callback's OrderInformation.
            _replies["/api/v1/external/cart/order"] = "{\"code\":200,\"data\":{\"cart_id\":\"c1\",\"status\":3,\"custom_oid\":\"A1\",\"items\":[{\"reg_code\":\"R1\"}]}}";
            LYPayError result = LYPayError.UNKNOWN;
            OrderInformation order = null;
            ManualResetEventSlim done = new ManualResetEventSlim();

            Evritra_PayServer.GetInstance().PaymentOrderPolling("c1", (r, o) => { result = r; order = o; done.Set(); });

            // The callback runs on the polling thread, so the test waits on the event rather than
            // reading result right after the call.
            Assert.True(done.Wait(10000));
            Assert.Equal(LYPayError.ERROR_SUCCEED, result);
            Assert.Equal("R1", order.Items[0].RegCode);
        }

        [Fact]
        public void PollingThatNoReplyConfirmsEndsUnpaidAfterItsTwentyPolls()
        {
            // The status is 3, but cart_id c2 differs from the polled c1, so no reply confirms the
            // payment.
            _replies["/api/v1/external/cart/order"] = "{\"code\":200,\"data\":{\"cart_id\":\"c2\",\"status\":3}}";
            LYPayError result = LYPayError.ERROR_SUCCEED;
            ManualResetEventSlim done = new ManualResetEventSlim();

            Evritra_PayServer.GetInstance().PaymentOrderPolling("c1", (r, o) => { result = r; done.Set(); });

            // Twenty polls 5 s apart take about 100 s, so nothing may fire within the first 90 s
            // and ERROR_PAY must come within the next 30 s.
            Assert.False(done.Wait(90000));
            Assert.True(done.Wait(30000));
            Assert.Equal(LYPayError.ERROR_PAY, result);
        }

        [Fact]
        public void PollingGoesOnPastAnUnreadableReply()
        {
            _replies["/api/v1/external/cart/order"] = "<html>busy</html>";
            LYPayError result = LYPayError.UNKNOWN;
            ManualResetEventSlim done = new ManualResetEventSlim();

            Evritra_PayServer.GetInstance().PaymentOrderPolling("c1", (r, o) => { result = r; done.Set(); });
            // The first poll is answered before the reply changes; the next comes 5 s later.
            Assert.True(SpinWait.SpinUntil(() => { lock (_bodies) return _bodies.Count > 0; }, 10000));
            // The extra second lets the first poll's reply be read before the entry is swapped.
            Thread.Sleep(1000);
            // This reply has no custom_oid; the matching cart_id and the status alone make the
            // order paid.
            _replies["/api/v1/external/cart/order"] = "{\"code\":200,\"data\":{\"cart_id\":\"c1\",\"status\":3,\"items\":[{\"reg_code\":\"R1\"}]}}";

            Assert.True(done.Wait(15000));
            Assert.Equal(LYPayError.ERROR_SUCCEED, result);
        }

        [Fact]
        public void PaymentThatCannotStartCallsBack()
        {
            Evritra_PayServer server = Evritra_PayServer.GetInstance();
            Assert.True(server.Init(IntPtr.Zero, 12, 34));
            LYPayError result = LYPayError.ERROR_SUCCEED;
            ManualResetEventSlim done = new ManualResetEventSlim();

            // The cashier opens on the WPF application's thread; there is none here.
            server.StartPayAsync("13800138000", "123456", (r, o) => { result = r; done.Set(); });

            Assert.True(done.Wait(10000));
            // result starts as ERROR_SUCCEED, so only the callback can turn it into UNKNOWN.
            Assert.Equal(LYPayError.UNKNOWN, result);
        }
    }
}
