using Newtonsoft.Json;

namespace IxdeNia.Models
{
    /// <summary>
    /// 官网购物车下单结果（/v1/cart 的 data）
    /// </summary>
    public class ShoppingCart
    {
        [JsonProperty("cart_id")]
        public string CartId { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("goods_name")]
        public string GoodsName { get; set; }

        [JsonProperty("total_price")]
        public double TotalPrice { get; set; }
    }
}
