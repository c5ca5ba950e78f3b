/*
 * Holds the outcome of a sub-product permissions query: an overall status and culture, plus one
 * item per sub-product with its PID, status, failure reason and permission array. Key lookups
 * ignore case. Each item's derived properties read only that item's own fields.
 */
using AccountCenterV3.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AccountCenterV3.Services.Models
{
    /// <summary>
    /// Query result for current login-state sub-product permissions.
    /// </summary>
    public class SubProductPermissionsQueryResult
    {
        public SubProductPermissionsQueryStatus Status { get; set; }

        public string CultureName { get; set; }

        /// <summary>
        /// Returns the first item whose key matches, ignoring case and skipping null items. A blank
        /// key, a null list or no match gives null.
        /// </summary>
        public SubProductPermissionsItem GetItem(string subProductKey)
        {
            if (string.IsNullOrWhiteSpace(subProductKey) || Items == null)
            {
                return null;
            }

            return Items.FirstOrDefault(item =>
                item != null &&
                string.Equals(item.SubProductKey, subProductKey, StringComparison.OrdinalIgnoreCase));
        }

        public List<SubProductPermissionsItem> Items { get; set; } = new List<SubProductPermissionsItem>();
    }

    /// <summary>
    /// Query result for one configured sub-product.
    /// </summary>
    public class SubProductPermissionsItem
    {
        public string SubProductKey { get; set; }

        public int Pid { get; set; }

        public SubProductPermissionsItemStatus Status { get; set; }

        public string FailureReason { get; set; }

        public UserPermissions[] Permissions { get; set; } = new UserPermissions[0];

        public int PermissionCount
        {
            // A null Permissions array counts as 0, so callers need no null check here.
            get { return Permissions != null ? Permissions.Length : 0; }
        }

        public bool IsAvailable
        {
            // Only Succeeded counts as available. Any other status does not, whatever Permissions
            // holds.
            get { return Status == SubProductPermissionsItemStatus.Succeeded; }
        }
    }
}
