using System.Collections.Generic;
using System.Linq;
using global::IxdeNia.Helpers.Context;
using global::IxdeNia.Models;
using Newtonsoft.Json;
using Xunit;

namespace Security.Tests.IxdeNia
{
    /// <summary>
    /// Replies of the goods, SMS-code and order servers as ProductComboServer, PhoneVerifyCodeServer
    /// and PayYesOrderDetailSever read them (their fixed hosts are not called: the first client is
    /// pointed at a local server).
    /// </summary>
    public class PurchaseRepliesTests
    {
        private const string GoodsReply = "{\"status\":200,\"msg\":\"ok\",\"data\":[" +
            "{\"id\":11,\"site_id\":3,\"name\":\"1 month\",\"recommend\":0,\"support_renewal\":0,\"cart\":5,\"price\":29.9,\"payment_methods\":[{\"type\":1,\"name\":\"wechat\"}]}," +
            "{\"id\":12,\"site_id\":3,\"name\":\"1 year\",\"recommend\":1,\"support_renewal\":1,\"cart\":5,\"price\":99,\"payment_methods\":[{\"type\":2,\"name\":\"alipay\"}]}]}";

        [Fact]
        public void GoodsListIsTheDataOfTheReplyAndTheRecommendedComboIsKnown()
        {
            string query = null;
            using (LocalHttpServer server = new LocalHttpServer(request => { query = request.Url.Query; return GoodsReply; }))
            {
                string param = AidedBase.GetHttpPatamenter(new Dictionary<string, object> { { "pid", "34" }, { "use_type", 1.ToString() } });
                string text = new HttpHelperBase().GetProduct(server.BaseUrl + "/api/v1/goods", param);
                List<Combo> combos = JsonConvert.DeserializeObject<List<Combo>>(text);

                Assert.Equal("?pid=34&use_type=1", query);
                Assert.Equal(new long[] { 11, 12 }, combos.Select(c => c.Id));
                Combo recommended = combos.Single(c => c.Recommend == 1);
                Assert.True(recommended.IsSupportRenewal);
                Assert.Equal(5, recommended.Cart);
                Assert.Equal(2, recommended.PaymentMethods[0].Type);
            }
        }

        [Fact]
        public void GoodsReplyWithAnErrorStatusGivesNothingSoTheDialogOffersARefresh()
        {
            using (LocalHttpServer server = new LocalHttpServer(request => "{\"status\":500,\"msg\":\"busy\",\"data\":[]}"))
            {
                Assert.Equal("", new HttpHelperBase().GetProduct(server.BaseUrl + "/api/v1/goods", "pid=34&use_type=1"));
            }
        }

        [Fact]
        public void SmsAndOrderRepliesAreReadAsTheServersExpect()
        {
            string sent = "{\"status\":200,\"msg\":\"\\\"sent\\\"\"}";
            string limited = "{\"code\":100010,\"message\":\"limit\"}";
            string unpaid = "{\"status\":200,\"data\":[]}";

            Assert.Equal("200", AidedBase.ReadJsonObjectKey(sent, "status"));
            Assert.Equal("sent", AidedBase.ReadJsonObjectKey(sent, "msg").Replace("\"", ""));
            // No "status": PhoneVerifyCodeServer falls back to "code"; a missing "msg" is "" and not null.
            Assert.Equal("", AidedBase.ReadJsonObjectKey(limited, "status"));
            Assert.Equal("100010", AidedBase.ReadJsonObjectKey(limited, "code"));
            Assert.Equal("", AidedBase.ReadJsonObjectKey(limited, "msg"));
            // An order without details is "[]", which the polling treats as not paid yet.
            Assert.Equal("[]", AidedBase.ReadJsonObjectKey(unpaid, "data"));
            Assert.Equal("", AidedBase.ReadJsonObjectKey("not json", "status"));
        }

        [Fact]
        public void OrderDetailsCarryTheRegistrationCode()
        {
            string data = "{\"custom_oid\":\"A100\",\"platform_type\":1,\"cart_id\":\"c1\",\"status\":3,\"items\":[{\"reg_code\":\"REG-1\"}]}";
            OrderInformation order = JsonConvert.DeserializeObject<OrderInformation>(data);

            Assert.Equal("A100", order.CustomOid);
            Assert.Equal(1, order.PlatformType);
            Assert.Equal("REG-1", order.Items[0].RegCode);
        }
    }
}
