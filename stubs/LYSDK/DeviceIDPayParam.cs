// STAND-IN: the order parameter of the native LYSDK cashier SDK, serialised to JSON for LYSDK_PayByDeviceID.
using Newtonsoft.Json;

namespace IxdeNia.Services
{
    public class DeviceIDPayParam
    {
        public DeviceIDPayParam()
        {
        }

        public DeviceIDPayParam(long appId, long mchId, string mchNo, string goodsName, string goodsCode, string deviceId, long amount, string notifyUrl, string cashierType)
        {
            AppId = appId;
            MchId = mchId;
            MchNo = mchNo;
            GoodsName = goodsName;
            GoodsCode = goodsCode;
            DeviceId = deviceId;
            Amount = amount;
            NotifyUrl = notifyUrl;
            CashierType = cashierType;
        }

        [JsonProperty("app_id")]
        public long AppId { get; set; }

        [JsonProperty("mch_id")]
        public long MchId { get; set; }

        /// <summary>商户订单号（下单接口的 cart_id）</summary>
        [JsonProperty("mch_no")]
        public string MchNo { get; set; }

        [JsonProperty("goods_name")]
        public string GoodsName { get; set; }

        [JsonProperty("goods_code")]
        public string GoodsCode { get; set; }

        [JsonProperty("goods_des")]
        public string GoodsDes { get; set; }

        [JsonProperty("device_id")]
        public string DeviceId { get; set; }

        /// <summary>金额，单位分</summary>
        [JsonProperty("amount")]
        public long Amount { get; set; }

        [JsonProperty("notify_url")]
        public string NotifyUrl { get; set; }

        [JsonProperty("cashier_type")]
        public string CashierType { get; set; }
    }
}
