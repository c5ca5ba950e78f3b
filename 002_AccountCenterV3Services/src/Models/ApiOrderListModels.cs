/*
 * Defines the JSON shapes for listing the orders under an email, with Newtonsoft mapping each
 * property to its snake_case key. The request carries the email plus paging values that default to
 * page 1 and 20 items. The response extends ApiResponse and nests its result as data, then list
 * groups, then order items, then each item's goods auths.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace AccountCenterV3.Services.Models
{
    /// <summary>
    /// 查询一个邮箱下的所有订单 - 请求体
    /// </summary>
    public class ApiOrderListRequest
    {
        /// <summary>邮箱（必填）</summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>分页页码（非必填），1-后台默认：1</summary>
        [JsonProperty("page")]
        public int Page { get; set; } = 1;

        /// <summary>分页条数（非必填），1-后台默认：20</summary>
        [JsonProperty("limit")]
        public int Limit { get; set; } = 20;
    }

    /// <summary>
    /// 查询一个邮箱下的所有订单 - 响应体
    /// </summary>
    public class ApiOrderListResponse : ApiResponse
    {
        /// <summary>
        /// Each order sits two levels down, inside Data.List groups and then their Items.
        /// </summary>
        [JsonProperty("data")]
        public ApiOrderListData Data { get; set; }
    }

    public class ApiOrderListData
    {
        [JsonProperty("list")]
        public List<ApiOrderListGroup> List { get; set; }
    }

    public class ApiOrderListGroup
    {
        [JsonProperty("items")]
        public List<ApiOrderItem> Items { get; set; }
    }

    public class ApiOrderItem
    {
        [JsonProperty("pid")]
        public int Pid { get; set; }

        [JsonProperty("expired_time")]
        public long ExpiredTime { get; set; }

        /// <summary>
        /// StringEnumConverter reads this value as a string matched to a GoodsAuthUnit member name,
        /// and throws on a string that matches no member.
        /// </summary>
        [JsonProperty("auth_unit")]
        [JsonConverter(typeof(StringEnumConverter))]
        public GoodsAuthUnit AuthUnit { get; set; }

        [JsonProperty("is_free_trial")]
        public int IsFreeTrial { get; set; }

        /// <summary>
        /// Each entry pairs a field name with a capacity.
        /// </summary>
        [JsonProperty("goods_auths")]
        public List<ApiOrderGoodsAuth> GoodsAuths { get; set; }
    }

    public class ApiOrderGoodsAuth
    {
        [JsonProperty("field")]
        public string Field { get; set; }

        [JsonProperty("capacity")]
        public int Capacity { get; set; }
    }
}
