/*
 * Shapes the result of an entitlement query for the current login: an overall status with main
 * PID, brand, culture and Unix-second timestamps, plus one item per sub-product. Item counters are
 * nullable, so an unreported value stays distinct from zero.
 */
using System.Collections.Generic;

namespace AccountCenterV3.Services.Models
{
    /// <summary>
    /// Frontend-facing query result for current login state.
    /// </summary>
    public class SubProductEntitlementsQueryResult
    {
        public SubProductEntitlementsQueryStatus Status { get; set; }

        public int MainPid { get; set; }

        public int BrandId { get; set; }

        public string CultureName { get; set; }

        public long QueriedAtUnixSeconds { get; set; }

        public long SnapshotAtUnixSeconds { get; set; }

        public string SnapshotVersion { get; set; }

        /// <summary>
        /// Nullable, so an absent retry hint is distinct from a zero-second one.
        /// </summary>
        public int? RetryAfterSeconds { get; set; }

        public List<SubProductEntitlementItem> Items { get; set; } = new List<SubProductEntitlementItem>();
    }

    public class SubProductEntitlementItem
    {
        public string SubProductKey { get; set; }

        public string EntitlementProductCode { get; set; }

        public SubProductEntitlementStatus Status { get; set; }

        /// <summary>
        /// Null means unknown, which is kept apart from false.
        /// </summary>
        public bool? HasValidEntitlement { get; set; }

        public long? ExpireTime { get; set; }

        public int? Pcs { get; set; }

        public int? TotalPcs { get; set; }

        public int? Devices { get; set; }

        public int? TotalDevices { get; set; }

        public int? Coins { get; set; }

        public int? TotalCoins { get; set; }
    }
}
