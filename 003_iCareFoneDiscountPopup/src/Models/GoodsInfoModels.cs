/*
 * Defines the JSON shapes for a goods-info exchange. The request lists goods by id, activity id
 * and pid. The response is an envelope with a code, a message and a data object that holds price
 * details for each item. JsonProperty attributes map the snake_case wire names to C# names when
 * Newtonsoft.Json reads or writes these types.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace iCareFone.DiscountPopup.Models
{
    /// <summary>
    /// 商品信息请求
    /// </summary>
    public class GoodsInfoRequest
    {
        [JsonProperty("goods")]
        public List<GoodsItem> Goods { get; set; }
    }

    public class GoodsItem
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("act_id")]
        public long ActId { get; set; }

        [JsonProperty("pid")]
        public long Pid { get; set; }
    }

    /// <summary>
    /// 商品信息响应
    /// </summary>
    public class GoodsInfoResponse
    {
        [JsonProperty("code")]
        public long Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public GoodsInfoData Data { get; set; }
    }

    public class GoodsInfoData
    {
        [JsonProperty("goods_info")]
        public List<GoodsDetail> GoodsInfo { get; set; }
    }

    public class GoodsDetail
    {
        [JsonProperty("goods_id")]
        public long GoodsId { get; set; }

        [JsonProperty("pid")]
        public long Pid { get; set; }

        /// <summary>
        /// Decimal keeps JSON amounts exact to the cent. InitUnitPrice/InitCurrency sit beside
        /// UnitPrice/Currency, so one item carries two price and currency pairs.
        /// </summary>
        [JsonProperty("init_unit_price")]
        public decimal InitUnitPrice { get; set; }

        [JsonProperty("init_currency")]
        public string InitCurrency { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("unit_price")]
        public decimal UnitPrice { get; set; }

        [JsonProperty("renewal_price")]
        public decimal RenewalPrice { get; set; }

        [JsonProperty("total_price")]
        public decimal TotalPrice { get; set; }

        [JsonProperty("total_discount")]
        public decimal TotalDiscount { get; set; }

        [JsonProperty("capacity")]
        public int Capacity { get; set; }

        [JsonProperty("auth_field")]
        public string AuthField { get; set; }

        /// <summary>
        /// Typed as object, so Json.NET gives a JSON object back as a JToken and null as null;
        /// callers must check the runtime type before use.
        /// </summary>
        [JsonProperty("price_region")]
        public object PriceRegion { get; set; } // 可以是对象或null

        [JsonProperty("buy_link")]
        public string BuyLink { get; set; }

        /// <summary>
        /// An integer rather than a bool, so the numeric JSON value is taken as-is.
        /// </summary>
        [JsonProperty("is_recommended")]
        public int IsRecommended { get; set; }

        /// <summary>
        /// Each entry maps only a country string; Json.NET ignores other members of the JSON by
        /// default.
        /// </summary>
        [JsonProperty("discount")]
        public List<DiscountInfo> Discount { get; set; }
    }

    public class DiscountInfo
    {
        [JsonProperty("country")]
        public string Country { get; set; }
    }
}
