/*
 * Describes the JSON reply of an entitlement snapshot call for embedded sub-products. It is an
 * envelope with a code and text, wrapping a data block with main pid, brand id, snapshot time and
 * version, plus a list of per-sub-product items. Nullable item fields stay null when the server
 * omits them, so a missing count is kept apart from zero.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AccountCenterV3.Services.Models
{
    /// <summary>
    /// 工具嵌入版子产品权益快照接口响应。
    /// </summary>
    internal sealed class EmbeddedSubProductEntitlementsApiResponse
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        /// <summary>
        /// Message and Msg bind to separate keys, so either may carry the text, and this class does
        /// not merge them.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }

        [JsonProperty("data")]
        public EmbeddedSubProductEntitlementsApiData Data { get; set; }
    }

    /// <summary>
    /// 工具嵌入版子产品权益快照数据。
    /// </summary>
    internal sealed class EmbeddedSubProductEntitlementsApiData
    {
        [JsonProperty("main_pid")]
        public int MainPid { get; set; }

        [JsonProperty("brand_id")]
        public int BrandId { get; set; }

        /// <summary>
        /// SnapshotAt is a raw long, and no time unit is applied here.
        /// </summary>
        [JsonProperty("snapshot_at")]
        public long SnapshotAt { get; set; }

        [JsonProperty("snapshot_version")]
        public string SnapshotVersion { get; set; }

        [JsonProperty("entitlements")]
        public List<EmbeddedSubProductEntitlementApiItem> Entitlements { get; set; }
    }

    /// <summary>
    /// 单个工具嵌入版子产品当前账号权益项。
    /// </summary>
    internal sealed class EmbeddedSubProductEntitlementApiItem
    {
        [JsonProperty("sub_product_code")]
        public string SubProductCode { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }

        /// <summary>
        /// HasValidEntitlement is null when the key is absent, leaving callers to decide how to
        /// read an unknown. Status, being a non-nullable int, reads 0 when missing.
        /// </summary>
        [JsonProperty("has_valid_entitlement")]
        public bool? HasValidEntitlement { get; set; }

        [JsonProperty("expire_time")]
        public long? ExpireTime { get; set; }

        [JsonProperty("pcs")]
        public int? Pcs { get; set; }

        [JsonProperty("total_pcs")]
        public int? TotalPcs { get; set; }

        [JsonProperty("devices")]
        public int? Devices { get; set; }

        [JsonProperty("total_devices")]
        public int? TotalDevices { get; set; }

        [JsonProperty("coins")]
        public int? Coins { get; set; }

        [JsonProperty("total_coins")]
        public int? TotalCoins { get; set; }
    }
}
