/*
 * Points the product's hosts at a LocalHttpServer for each test, or at the closed port between
 * tests. It checks the request that ProductComboServer and PhoneVerifyCodeServer send and how each
 * reads its reply. Each server is reached through GetInstance, and a request is captured by the
 * time the result fields are read. The captured path and query show the request being built from
 * AidedBase.ProductMinPid or from the phone number.
 */
using System.Linq;
using global::IxdeNia.Helpers.Context;
using global::IxdeNia.Services;
using Xunit;

namespace Security.Tests.IxdeNia
{
    /// <summary>
    /// The goods and SMS-code servers read the replies of the product's hosts, here answered locally.
    /// </summary>
    public class PurchaseServerTests
    {
        public PurchaseServerTests()
        {
            IxdeNiaTestHost.ServeFrom(null);
        }

        [Fact]
        public void GoodsListIsReadFromTheReplyAndTheRecommendedComboIsKnown()
        {
            string request = null;
            string reply = "{\"status\":200,\"msg\":\"ok\",\"data\":[" +
                "{\"id\":11,\"site_id\":3,\"name\":\"1 month\",\"recommend\":0,\"support_renewal\":0,\"cart\":5,\"payment_methods\":[{\"type\":1}]}," +
                "{\"id\":12,\"site_id\":3,\"name\":\"1 year\",\"recommend\":1,\"support_renewal\":1,\"cart\":5,\"payment_methods\":[{\"type\":2}]}]}";
            using (LocalHttpServer server = new LocalHttpServer(r => { request = r.Url.PathAndQuery; return reply; }))
            {
                IxdeNiaTestHost.ServeFrom(server.BaseUrl);
                // ProductMinPid becomes the pid query value, as the 34 in the expected path shows.
                AidedBase.ProductMinPid = 34;

                var combos = ProductComboServer.GetInstance()._getCombos;

                Assert.Equal("/api/v1/goods?pid=34&use_type=1", request);
                Assert.Equal(new long[] { 11, 12 }, combos.Select(c => c.Id));
                // recommend 1 and support_renewal 1 become Recommend == 1 and IsSupportRenewal
                // true, and payment_methods[0].type 2 is kept.
                Assert.True(combos[1].Recommend == 1 && combos[1].IsSupportRenewal && combos[1].PaymentMethods[0].Type == 2);
            }
        }

        [Fact]
        public void GoodsReplyWithAnErrorStatusLeavesNoCombosSoTheDialogOffersARefresh()
        {
            int requests = 0;
            // The reply carries a data item on purpose, to show that the status alone decides.
            using (LocalHttpServer server = new LocalHttpServer(r => { requests++; return "{\"status\":500,\"msg\":\"busy\",\"data\":[{\"id\":1}]}"; }))
            {
                IxdeNiaTestHost.ServeFrom(server.BaseUrl);

                // Status 500 discards the data array even though it holds an item.
                Assert.Empty(ProductComboServer.GetInstance()._getCombos);
                // One GetInstance call makes four requests: the error reply is requested three
                // more times before the list is left empty.
                Assert.Equal(4, requests);
            }
        }

        [Fact]
        public void SmsCodeRepliesGiveTheStatusAndMessageTheDialogShows()
        {
            string request = null;
            string reply = "{\"status\":200,\"msg\":\"ok\"}";
            using (LocalHttpServer server = new LocalHttpServer(r => { request = r.Url.PathAndQuery; return reply; }))
            {
                IxdeNiaTestHost.ServeFrom(server.BaseUrl);

                // Status 200 counts as success.
                Assert.True(PhoneVerifyCodeServer.GetInstance("13800138000")._getVerifyCodeSuccess);
                Assert.Equal("/v1/sms-code?phone=13800138000", request);

                // Some replies carry the result under "code"; the message loses its quotes.
                reply = "{\"code\":100010,\"msg\":\"\\\"too many\\\"\"}";
                // The same phone asked again gets the new reply, so the result reflects this
                // request rather than the first.
                Assert.False(PhoneVerifyCodeServer.GetInstance("13800138000")._getVerifyCodeSuccess);
                // The status and message are static fields and hold the values of the most recent
                // reply.
                Assert.Equal("100010", PhoneVerifyCodeServer._serverStatusCode);
                Assert.Equal("too many", PhoneVerifyCodeServer._massage);
            }
        }
    }
}
