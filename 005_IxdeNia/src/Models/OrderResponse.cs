using Newtonsoft.Json;

namespace IxdeNia.Models
{
    /// <summary>
    /// 360支付下单（官网购物车 /v1/cart）的回复
    /// </summary>
    public class OrderResponse
    {
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }

        [JsonProperty("data")]
        public OrderResponseData Data { get; set; }
    }

    public class OrderResponseData
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("goods_name")]
        public string GoodsName { get; set; }

        /// <summary>
        /// 交给360支付SDK的订单内容
        /// </summary>
        [JsonProperty("body")]
        public OrderBody Body { get; set; }
    }

    public class OrderBody
    {
        [JsonProperty("order_no")]
        public string OrderNo { get; set; }

        /// <summary>
        /// 金额，单位分
        /// </summary>
        [JsonProperty("amount")]
        public long Amount { get; set; }

        [JsonProperty("sign")]
        public string Sign { get; set; }
    }
}
