/*
 * Exercises the QR payment path. This covers SDK360PayViewModel's order polling,
 * PayYesOrderDetailSever's reading of order replies, and SDK360_PayServer's orders, QR image and
 * status events. The order host is redirected to a LocalHttpServer or to the closed port. Pages
 * are built with FormatterServices.GetUninitializedObject, so no constructor runs, and only the
 * fields a test needs are set, either by reflection or through InitPayPageData. Tests wait for
 * PropertyChanged or status events through ManualResetEventSlim, and each stops its polling loop
 * with DestroyTimerResource so no loop outlives its test.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using global::IxdeNia.Models;
using global::IxdeNia.Services;
using global::IxdeNia.ViewModels;
using TS.Base;
using Xunit;

namespace Security.Tests.IxdeNia
{
    /// <summary>
    /// The QR pay page's order polling (SDK360PayViewModel) against order replies answered locally.
    /// The page is made without its constructor, which reads the window texts.
    /// </summary>
    public class QrPaymentTests
    {
        public QrPaymentTests()
        {
            IxdeNiaTestHost.ServeFrom(null);
        }

        /// <summary>
        /// Sets only _orderToken, attaches a PropertyChanged check that signals the returned event
        /// once until holds, and then starts polling; the check is attached first so the earliest
        /// change is not missed.
        /// </summary>
        private static SDK360PayViewModel PollingPage(out ManualResetEventSlim changed, Func<SDK360PayViewModel, bool> until)
        {
            SDK360PayViewModel page = (SDK360PayViewModel)FormatterServices.GetUninitializedObject(typeof(SDK360PayViewModel));
            typeof(SDK360PayViewModel).GetField("_orderToken", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, "token-1");
            ManualResetEventSlim reached = new ManualResetEventSlim();
            page.PropertyChanged += (s, e) => { if (until(page)) reached.Set(); };
            changed = reached;
            page.PollingOrderInformation();
            return page;
        }

        [Fact]
        public void OrderFailsOnlyAfterTwoFailedReplies()
        {
            int requests = 0;
            using (LocalHttpServer server = new LocalHttpServer(r => { requests++; return "{\"status\":1004}"; }))
            {
                IxdeNiaTestHost.ServeFrom(server.BaseUrl);
                ManualResetEventSlim failed;
                PollingPage(out failed, p => p.CurrentModeType == ToastType.OrderFailedFeedBack);

                Assert.True(failed.Wait(10000));
                // Exactly two requests: the first 1004 reply does not end the order, and the
                // second brings the failed toast.
                Assert.Equal(2, requests);
            }
        }

        [Fact]
        public void OrderCountsAsPaidOnlyOnceTheReplyCarriesItsDetails()
        {
            string request = null;
            string reply = "{\"status\":200,\"data\":[]}";
            using (LocalHttpServer server = new LocalHttpServer(r => { request = r.Url.PathAndQuery + " " + r.Headers["token"]; return reply; }))
            {
                IxdeNiaTestHost.ServeFrom(server.BaseUrl);

                // The page's rule: status 200 and order details (SDK360PayViewModel.HandleOrderSuccess).
                Assert.Equal("200", PayYesOrderDetailSever.GetInstance("token-1").StatusCode);
                // Status 200 with an empty data array leaves OrderInformation null, so by the
                // page's rule the order is not yet paid.
                Assert.Null(PayYesOrderDetailSever.OrderInformation);
                // The token travels both in the query and in a "token" header.
                Assert.Equal("/v1/cart/order?token=token-1 token-1", request);

                reply = "{\"status\":200,\"data\":{\"custom_oid\":\"A1\",\"platform_type\":1,\"items\":[{\"reg_code\":\"R1\"}]}}";
                Assert.Equal("200", PayYesOrderDetailSever.GetInstance("token-1").StatusCode);
                Assert.Equal("R1", PayYesOrderDetailSever.OrderInformation.Items[0].RegCode);
                // platform_type 1 in the reply becomes PlatformType 1.
                Assert.Equal(1, PayYesOrderDetailSever.OrderInformation.PlatformType);
            }
        }

        [Fact]
        public void AfterAPaidOrderAStatusChangeOfTheNextOrderPollsNoMoreForTheOldToken()
        {
            int requests = 0;
            ManualResetEventSlim secondRequest = new ManualResetEventSlim();
            string paid = "{\"status\":200,\"data\":{\"custom_oid\":\"A1\",\"platform_type\":1,\"items\":[{\"reg_code\":\"R1\"}]}}";
            // Counts requests; any request after the first means token-A is still being polled.
            using (LocalHttpServer orders = new LocalHttpServer(r => { if (Interlocked.Increment(ref requests) > 1) secondRequest.Set(); return paid; }))
            {
                IxdeNiaTestHost.ServeFrom(orders.BaseUrl);
                SDK360PayViewModel page = (SDK360PayViewModel)FormatterServices.GetUninitializedObject(typeof(SDK360PayViewModel));
                ManualResetEventSlim handled = new ManualResetEventSlim();
                // Mono cannot compile ProcessSuccessfulOrder (its WindowsBase has no awaitable
                // DispatcherOperation): the loop shows its error toast instead, and the test stops
                // the loop as that method's DestroyTimerResource would.
                page.PropertyChanged += (s, e) => { if (page.CurrentModeType == ToastType.InternetError) handled.Set(); };
                page.InitPayPageData("99.00", "A", "", "token-A");
                page.PollingOrderInformation();
                Assert.True(handled.Wait(10000));
                page.DestroyTimerResource();

                SDK360_PayServer server = SDK360_PayServer.Instance;
                PayOrderInfo orderInfo;
                // The ticket from SDK360Pay.CreateOrder is written into the server's private
                // _ticket, so WaitAsyncPaymentResult follows this order.
                uint ticket = SDK360Pay.CreateOrder("{\"order_no\":\"B1\",\"amount\":9900}", out orderInfo);
                typeof(SDK360_PayServer).GetField("_ticket", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(server, ticket);
                // Failed is the status change the page hears; after the paid order it must not
                // restart polling, so no second request may arrive within 3 s.
                SDK360Pay.SetPayStatus(ticket, PayStatus.Failed);
                server.WaitAsyncPaymentResult();

                Assert.False(secondRequest.Wait(3000));
            }
        }

        [Fact]
        public void EachStatusChangeRestartsTheOnePollingLoopInsteadOfAddingOne()
        {
            int requests = 0;
            ManualResetEventSlim first = new ManualResetEventSlim(), second = new ManualResetEventSlim(), third = new ManualResetEventSlim();
            using (LocalHttpServer orders = new LocalHttpServer(r =>
            {
                // Each request number sets its own event: the first, the second, then the third
                // and any later ones.
                int n = Interlocked.Increment(ref requests);
                (n == 1 ? first : n == 2 ? second : third).Set();
                // Status 100 neither pays nor fails the order, so each loop keeps polling.
                return "{\"status\":100}";
            }))
            {
                IxdeNiaTestHost.ServeFrom(orders.BaseUrl);
                SDK360PayViewModel page = (SDK360PayViewModel)FormatterServices.GetUninitializedObject(typeof(SDK360PayViewModel));
                page.InitPayPageData("99.00", "A", "", "token-A");
                SDK360_PayServer server = SDK360_PayServer.Instance;
                PayOrderInfo orderInfo;
                uint ticket = SDK360Pay.CreateOrder("{\"order_no\":\"C1\",\"amount\":9900}", out orderInfo);
                typeof(SDK360_PayServer).GetField("_ticket", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(server, ticket);
                try
                {
                    // WaitPay starts a loop; two seconds into it, Failed starts the next one.
                    Task wait = Task.Run(() => server.WaitAsyncPaymentResult());
                    Assert.True(first.Wait(10000));
                    // Starting the second loop two seconds into the first puts the first loop's
                    // next poll two seconds ahead of the second's.
                    Thread.Sleep(2000);
                    SDK360Pay.SetPayStatus(ticket, PayStatus.Failed);
                    Assert.True(second.Wait(10000));
                    // The wait returns once the status leaves WaitPay.
                    Assert.True(wait.Wait(5000));

                    // The first loop's next poll falls due within these four seconds; the second's does not.
                    Assert.False(third.Wait(4000));
                }
                finally
                {
                    page.DestroyTimerResource();
                    // A delegate built for the same page and the same method compares equal to the
                    // one the page added, so this removes the page's handler from the singleton
                    // server before later tests change its status.
                    server.PaymentStatusChanged -= (SDK360_PayServer.PaymentStatusChangedHandler)Delegate.CreateDelegate(typeof(SDK360_PayServer.PaymentStatusChangedHandler),
                        page, typeof(SDK360PayViewModel).GetMethod("Instance_PaymentStatusChanged", BindingFlags.NonPublic | BindingFlags.Instance));
                }
            }
        }

        [Fact]
        public void NoReplyFromTheOrderServerShowsTheNetworkToast()
        {
            ManualResetEventSlim toast;
            // The constructor's ServeFrom(null) sends the first poll to the closed port, so the
            // connection fails.
            SDK360PayViewModel page = PollingPage(out toast, p => p.CurrentModeType == ToastType.InternetError);
            try
            {
                Assert.True(toast.Wait(10000));
            }
            finally
            {
                page.DestroyTimerResource();
            }
        }

        [Fact]
        public void AnOrderRequestWithNoReplyFailsTheSubmitButOnlyReturnsFalseOnRefresh()
        {
            // The constructor sends the order host to a closed port. PriceAndOrderCreationViewModel's
            // 360 case shows its submit message from the catch that the exception reaches.
            SDK360_PayServer server = SDK360_PayServer.Instance;
            server.InitData(1, 2, "13800138000", "123456", 3, "");

            // Without the refresh flag the WebException escapes; with true, the same failure
            // returns false.
            Assert.ThrowsAny<WebException>(() => server.ProcessSyncPayment());
            Assert.False(server.ProcessSyncPayment(true));
        }

        [Fact]
        public void QrImageIsADataUriThatThePayPageDecodesToPng()
        {
            string qrcode = SDK360_PayServer.Instance.GetBase64QRCode("sdk360pay://order?order_no=A1&amount=9900");
            // SDK360PayViewModel keeps what follows "64,".
            byte[] png = Convert.FromBase64String(qrcode.Substring(qrcode.IndexOf("64,") + 3));

            // The image is returned as a data URI.
            Assert.StartsWith("data:image/png;base64,", qrcode);
            // These four bytes begin the PNG file signature.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, new[] { png[0], png[1], png[2], png[3] });
        }

        [Fact]
        public void PaymentWaitReportsTheOrderUnpaidAndEndsWhenThePageCancelsIt()
        {
            SDK360_PayServer server = SDK360_PayServer.Instance;
            PayOrderInfo orderInfo;
            uint ticket = SDK360Pay.CreateOrder("{\"order_no\":\"A1\",\"amount\":9900}", out orderInfo);
            typeof(SDK360_PayServer).GetField("_ticket", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(server, ticket);
            List<PayStatus> statuses = new List<PayStatus>();
            // Filters on the ticket because the singleton server may report other orders.
            SDK360_PayServer.PaymentStatusChangedHandler handler = (t, status) => { if (t == ticket) statuses.Add(status); };
            server.PaymentStatusChanged += handler;
            try
            {
                Task wait = Task.Run(() => server.WaitAsyncPaymentResult());
                // The 1.5 s gives the wait time to report WaitPay before the cancel.
                Thread.Sleep(1500);
                server.CancelOrder();

                Assert.True(wait.Wait(5000));
                // WaitPay is reported first, then Cancelled from CancelOrder, and the wait ends
                // after that.
                Assert.Equal("WaitPay,Cancelled", string.Join(",", statuses));
            }
            finally
            {
                server.PaymentStatusChanged -= handler;
            }
        }
    }
}
