/*
 * Defines the Newtonsoft.Json shapes for two goods calls: fetching a goods list and pre-settling
 * an order. Each request class serializes under the snake_case keys in its JsonProperty
 * attributes. Each response derives from ApiResponse and adds a Data payload beside Code and
 * Message. ApiGoodsAuth is nested in both goods records, ApiPaymentMethod only in the list record,
 * and ApiDiscountInfo only in the pre-settlement item.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AccountCenterV3.Services.Models
{
    /// <summary>
    /// API响应基类
    /// </summary>
    public class ApiResponse
    {
        /// <summary>
        /// Code and Message are read from every response deriving from this class, and which Code
        /// value means success is not decided here.
        /// </summary>
        [JsonProperty("code")]
        public int Code { get; set; }
        
        [JsonProperty("message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// 获取商品列表请求
    /// </summary>
    public class ApiGoodsListRequest
    {
        /// <summary>
        /// This is a list, so one request can name several product ids, and it serializes as a JSON
        /// array under product_id.
        /// </summary>
        [JsonProperty("product_id")]
        public List<int> ProductId { get; set; }
        
        /// <summary>
        /// Pid and UseType are nullable, so an unset value stays null instead of becoming 0.
        /// </summary>
        [JsonProperty("pid")]
        public int? Pid { get; set; }
        
        [JsonProperty("use_type")]
        public int? UseType { get; set; }
        
        [JsonProperty("currency")]
        public string Currency { get; set; }
    }

    /// <summary>
    /// 获取商品列表响应
    /// </summary>
    public class ApiGoodsListResponse : ApiResponse
    {
        /// <summary>
        /// Data is null when the response has no data key, so it needs a null check before
        /// enumerating.
        /// </summary>
        [JsonProperty("data")]
        public List<ApiGoodsData> Data { get; set; }
    }

    /// <summary>
    /// 商品数据（来自获取产品列表接口）
    /// </summary>
    public class ApiGoodsData
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        
        [JsonProperty("pid")]
        public int Pid { get; set; }
        
        [JsonProperty("site_id")]
        public int SiteId { get; set; }
        
        [JsonProperty("language")]
        public string Language { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }
        
        [JsonProperty("short_name")]
        public string ShortName { get; set; }
        
        /// <summary>
        /// SupportRenewal, Recommend and Cart are typed as int and keep the numbers exactly as
        /// received.
        /// </summary>
        [JsonProperty("support_renewal")]
        public int SupportRenewal { get; set; }
        
        [JsonProperty("description")]
        public string Description { get; set; }
        
        [JsonProperty("recommend")]
        public int Recommend { get; set; }
        
        [JsonProperty("payment_methods")]
        public List<ApiPaymentMethod> PaymentMethods { get; set; }
        
        [JsonProperty("cart")]
        public int Cart { get; set; }
        
        [JsonProperty("cycle_type")]
        public int CycleType { get; set; }
        
        /// <summary>
        /// Price fields bind as double, and a missing key leaves 0, so a 0 price does not by itself
        /// tell an absent value from a zero one.
        /// </summary>
        [JsonProperty("former_price")]
        public double FormerPrice { get; set; }
        
        [JsonProperty("init_unit_price")]
        public double InitUnitPrice { get; set; }
        
        [JsonProperty("init_currency")]
        public string InitCurrency { get; set; }
        
        [JsonProperty("currency")]
        public string Currency { get; set; }
        
        [JsonProperty("unit_price")]
        public double UnitPrice { get; set; }
        
        [JsonProperty("renewal_price")]
        public double RenewalPrice { get; set; }
        
        [JsonProperty("price")]
        public double Price { get; set; }
        
        [JsonProperty("total_discount")]
        public double TotalDiscount { get; set; }
        
        /// <summary>
        /// GoodsAuths is null if the key is missing, and each ApiGoodsAuth in it carries its own
        /// Capacity and AuthField beside the record-level ones.
        /// </summary>
        [JsonProperty("goods_auths")]
        public List<ApiGoodsAuth> GoodsAuths { get; set; }
        
        [JsonProperty("capacity")]
        public int Capacity { get; set; }
        
        [JsonProperty("auth_field")]
        public string AuthField { get; set; }
        
        /// <summary>
        /// Typed as object, Newtonsoft keeps whatever JSON arrives as a JToken or a primitive, with
        /// no fixed shape. Discount below is the same, whereas ApiGoodsInfoItem types its discount
        /// as a list of ApiDiscountInfo.
        /// </summary>
        [JsonProperty("price_region")]
        public object PriceRegion { get; set; }
        
        [JsonProperty("buy_link")]
        public string BuyLink { get; set; }
        
        [JsonProperty("discount")]
        public object Discount { get; set; }
    }

    /// <summary>
    /// 支付方式
    /// </summary>
    public class ApiPaymentMethod
    {
        /// <summary>
        /// Type is an int and Name a string, and no mapping between them is defined here.
        /// </summary>
        [JsonProperty("type")]
        public int Type { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// 商品授权信息
    /// </summary>
    public class ApiGoodsAuth
    {
        [JsonProperty("auth_field")]
        public string AuthField { get; set; }
        
        [JsonProperty("capacity")]
        public int Capacity { get; set; }
        
        /// <summary>
        /// IsTimeAuth and CrossBatchInvalid stay ints as received, and BatchUnit and BatchValue are
        /// kept separate, not combined here.
        /// </summary>
        [JsonProperty("is_time_auth")]
        public int IsTimeAuth { get; set; }
        
        [JsonProperty("batch_unit")]
        public int BatchUnit { get; set; }
        
        [JsonProperty("batch_value")]
        public int BatchValue { get; set; }
        
        [JsonProperty("per_capacity")]
        public int PerCapacity { get; set; }
        
        [JsonProperty("cross_batch_invalid")]
        public int CrossBatchInvalid { get; set; }
    }

    /// <summary>
    /// 订单预结算（商品信息）请求
    /// </summary>
    public class ApiGoodsInfoRequest
    {
        /// <summary>
        /// These are the line items of the pre-settlement request, serialized under the key g.
        /// </summary>
        [JsonProperty("g")]
        public List<ApiGoodsInfoRequestItem> G { get; set; }
        
        /// <summary>
        /// Currency appears both here and on each item, and which one the server applies is not
        /// decided by this class.
        /// </summary>
        [JsonProperty("currency")]
        public string Currency { get; set; }
        
        /// <summary>
        /// The Ip string carries no format check in this class.
        /// </summary>
        [JsonProperty("ip")]
        public string Ip { get; set; }
    }

    /// <summary>
    /// 订单预结算请求项
    /// </summary>
    public class ApiGoodsInfoRequestItem
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// ActId is a non-nullable int, so it reads 0 when never set.
        /// </summary>
        [JsonProperty("act_id")]
        public int ActId { get; set; }
        
        [JsonProperty("pid")]
        public int Pid { get; set; }
        
        [JsonProperty("currency")]
        public string Currency { get; set; }
        
        /// <summary>
        /// Quantity defaults to 1, so a new item, or a deserialized one without a quantity key,
        /// counts as a single unit.
        /// </summary>
        [JsonProperty("quantity")]
        public int Quantity { get; set; } = 1;
    }

    /// <summary>
    /// 订单预结算（商品信息）响应
    /// </summary>
    public class ApiGoodsInfoResponse : ApiResponse
    {
        /// <summary>
        /// Data is a single object here, unlike the list in ApiGoodsListResponse.
        /// </summary>
        [JsonProperty("data")]
        public ApiGoodsInfoData Data { get; set; }
    }

    /// <summary>
    /// 订单预结算数据
    /// </summary>
    public class ApiGoodsInfoData
    {
        [JsonProperty("goods_info")]
        public List<ApiGoodsInfoItem> GoodsInfo { get; set; }
        
        [JsonProperty("country")]
        public string Country { get; set; }
        
        /// <summary>
        /// Order-level totals sit beside the per-item TotalPrice and TotalDiscount in GoodsInfo,
        /// and nothing here checks that they add up.
        /// </summary>
        [JsonProperty("total_price")]
        public double TotalPrice { get; set; }
        
        [JsonProperty("sub_total")]
        public double SubTotal { get; set; }
        
        [JsonProperty("total_discount")]
        public double TotalDiscount { get; set; }
        
        [JsonProperty("currency")]
        public string Currency { get; set; }
        
        [JsonProperty("buy_link")]
        public string BuyLink { get; set; }
    }

    /// <summary>
    /// 订单预结算商品信息项
    /// </summary>
    public class ApiGoodsInfoItem
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        
        [JsonProperty("short_name")]
        public string ShortName { get; set; }
        
        [JsonProperty("description")]
        public string Description { get; set; }
        
        [JsonProperty("goods_id")]
        public int GoodsId { get; set; }
        
        [JsonProperty("pid")]
        public int Pid { get; set; }
        
        [JsonProperty("init_unit_price")]
        public double InitUnitPrice { get; set; }
        
        [JsonProperty("init_currency")]
        public string InitCurrency { get; set; }
        
        [JsonProperty("currency")]
        public string Currency { get; set; }
        
        [JsonProperty("support_renewal")]
        public int SupportRenewal { get; set; }
        
        [JsonProperty("unit_price")]
        public double UnitPrice { get; set; }
        
        [JsonProperty("former_price")]
        public double FormerPrice { get; set; }
        
        [JsonProperty("renewal_price")]
        public double RenewalPrice { get; set; }
        
        [JsonProperty("price")]
        public double Price { get; set; }
        
        [JsonProperty("total_price")]
        public double TotalPrice { get; set; }
        
        [JsonProperty("total_discount")]
        public double TotalDiscount { get; set; }
        
        [JsonProperty("capacity")]
        public int Capacity { get; set; }
        
        [JsonProperty("cycle_type")]
        public int CycleType { get; set; }
        
        [JsonProperty("auth_field")]
        public string AuthField { get; set; }
        
        [JsonProperty("goods_auths")]
        public List<ApiGoodsAuth> GoodsAuths { get; set; }
        
        [JsonProperty("price_region")]
        public object PriceRegion { get; set; }
        
        [JsonProperty("buy_link")]
        public string BuyLink { get; set; }
        
        /// <summary>
        /// The property name differs from the JSON key: recommend binds to IsRecommended, whereas
        /// ApiGoodsData keeps the name Recommend.
        /// </summary>
        [JsonProperty("recommend")]
        public int IsRecommended { get; set; }
        
        /// <summary>
        /// Discount is a typed list here, unlike the object-typed Discount on ApiGoodsData, and it
        /// is null when the key is absent.
        /// </summary>
        [JsonProperty("discount")]
        public List<ApiDiscountInfo> Discount { get; set; }
    }

    /// <summary>
    /// 折扣信息
    /// </summary>
    public class ApiDiscountInfo
    {
        /// <summary>
        /// Aid, Gid and Pid are strings in this type while goods ids elsewhere are int, so matching
        /// them against those needs a conversion.
        /// </summary>
        [JsonProperty("aid")]
        public string Aid { get; set; }
        
        [JsonProperty("act_type")]
        public string ActType { get; set; }
        
        [JsonProperty("gid")]
        public string Gid { get; set; }
        
        [JsonProperty("pid")]
        public string Pid { get; set; }
        
        [JsonProperty("type")]
        public int Type { get; set; }
        
        /// <summary>
        /// Value and Amount are doubles while Percent is a string, and no relation among them is
        /// computed here.
        /// </summary>
        [JsonProperty("value")]
        public double Value { get; set; }
        
        [JsonProperty("amount")]
        public double Amount { get; set; }
        
        [JsonProperty("percent")]
        public string Percent { get; set; }
    }
}
