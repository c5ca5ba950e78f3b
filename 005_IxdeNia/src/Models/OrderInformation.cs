using System.Collections.Generic;
using Newtonsoft.Json;

namespace IxdeNia.Models
{
    /// <summary>
    /// 支付完成的订单详情（订单轮询接口的 data）
    /// </summary>
    public class OrderInformation
    {
        [JsonProperty("custom_oid")]
        public string CustomOid { get; set; }

        [JsonProperty("platform_type")]
        public int PlatformType { get; set; }

        [JsonProperty("goods_name")]
        public string GoodsName { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("items")]
        public List<OrderItem> Items { get; set; }
    }

    /// <summary>
    /// 订单商品项，带注册码
    /// </summary>
    public class OrderItem
    {
        [JsonProperty("reg_code")]
        public string RegCode { get; set; }
    }
}
