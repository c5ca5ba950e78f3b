using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using global::IxdeNia.Helpers;
using global::IxdeNia.Helpers.Context;
using global::IxdeNia.Models;
using global::IxdeNia.Services;
using TS.Base;
using Xunit;

namespace Security.Tests.IxdeNia
{
    public class PaymentTests
    {
        [Fact]
        public void CashierStandInRefusesThePaymentTheServerCreated()
        {
            Evritra_PayServer server = Evritra_PayServer.GetInstance();
            FieldInfo appInfo = typeof(Evritra_PayServer).GetField("_evritraAppInfo", BindingFlags.NonPublic | BindingFlags.Instance);
            appInfo.SetValue(server, new EvritraAppInfo("1001", "2002", "private-key"));
            try
            {
                DeviceIDPayParam param = new DeviceIDPayParam(1001, 2002, "cart-1", "1 year", "g12", "device", 9900, "https://notify.example/pay", "COMMON_CASHIER");

                Assert.Equal(LYSDKError.PAYCANCEL, server.PayOrder(param));
            }
            finally
            {
                appInfo.SetValue(server, null);
            }
        }

        [Fact]
        public void CashierKeyIsOnlyUsableWhenItDecryptsWithTheHostsKey()
        {
            const string key = "0123456789abcdef";
            const string iv = "fedcba9876543210";
            string encrypted;
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(iv)))
            {
                byte[] plain = Encoding.UTF8.GetBytes("pri-key-value");
                encrypted = Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
            try
            {
                TSChinesePurchaseInitHelper.SetPayKey(null, null);
                Assert.Equal("", AesHelper.Decrypt(encrypted));
                TSChinesePurchaseInitHelper.SetPayKey("fedcba9876543210", key);
                Assert.Equal("", AesHelper.Decrypt(encrypted));
                TSChinesePurchaseInitHelper.SetPayKey(key, iv);
                Assert.Equal("pri-key-value", AesHelper.Decrypt(encrypted));
            }
            finally
            {
                TSChinesePurchaseInitHelper.SetPayKey(null, null);
            }
        }

        [Fact]
        public void QrImageIsADataUriThatThePayPageDecodesToPng()
        {
            string qrcode = SDK360_PayServer.Instance.GetBase64QRCode("sdk360pay://order?order_no=A1&amount=9900");
            // SDK360PayViewModel keeps what follows "64,".
            byte[] png = Convert.FromBase64String(qrcode.Substring(qrcode.IndexOf("64,") + 3));

            Assert.StartsWith("data:image/png;base64,", qrcode);
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, new[] { png[0], png[1], png[2], png[3] });
        }

        [Fact]
        public void QrPaymentWaitReportsTheOrderAsUnpaidAndEndsWhenThePageCancelsIt()
        {
            SDK360_PayServer server = SDK360_PayServer.Instance;
            PayOrderInfo orderInfo;
            uint ticket = SDK360Pay.CreateOrder("{\"order_no\":\"A1\",\"amount\":9900}", out orderInfo);
            typeof(SDK360_PayServer).GetField("_ticket", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(server, ticket);
            List<PayStatus> statuses = new List<PayStatus>();
            SDK360_PayServer.PaymentStatusChangedHandler handler = (t, status) => { if (t == ticket) statuses.Add(status); };
            server.PaymentStatusChanged += handler;
            try
            {
                Task wait = Task.Run(() => server.WaitAsyncPaymentResult());
                Thread.Sleep(1500);
                server.CancelOrder();

                Assert.True(wait.Wait(5000));
                Assert.Equal("WaitPay,Cancelled", string.Join(",", statuses));
            }
            finally
            {
                server.PaymentStatusChanged -= handler;
            }
        }
    }
}
