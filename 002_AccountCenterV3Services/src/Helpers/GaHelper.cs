/*
 * Derives analytics labels from a user's permission array: Official or Trial by whether any
 * permission is valid, Single or Combination by how many permissions there are, and an
 * owned/unowned count over the configured sub products. Validity is judged by
 * AccountCenterManager.IsPermissionValid, and sub product data comes from the singleton's
 * ProductInfoResolver.
 */
using System;
using System.Linq;
using AccountCenterV3.Models;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Utils.Config;
using AccountCenterV3.Utils.Helpers;

namespace AccountCenterV3.Services.Helpers
{
    /// <summary>
    /// GA统计辅助类
    /// </summary>
    public static class GaHelper
    {
        /// <summary>
        /// 获取用户身份
        /// </summary>
        public static string GetUserIdentity(UserPermissions[] permissions)
        {
            if (permissions != null && permissions.Any(AccountCenterManager.IsPermissionValid))
            {
                return "Official";
            }
            return "Trial";
        }

        /// <summary>
        /// 获取产品形态
        /// </summary>
        public static string GetProductForm(UserPermissions[] permissions)
        {
            if (permissions == null || !permissions.Any())
            {
                return "Single";
            }

            // Counts every permission, valid or not; two or more give Combination.
            if (permissions.Length <= 1)
            {
                return "Single";
            }
            else
            {
                return "Combination";
            }
        }

        /// <summary>
        /// 获取购买套餐数/未购买套餐数
        /// </summary>
        public static string GetPurchaseRatio(UserPermissions[] permissions)
        {
            // Requires AccountCenterManager.Instance to be set; only the resolver itself may be
            // null.
            var resolver = AccountCenterManager.Instance.ProductInfoResolver;
            var subProductKeys = resolver?.GetSubProductKeys();
            if (subProductKeys == null || subProductKeys.Count == 0)
            {
                return "0/0";
            }

            if (permissions == null || !permissions.Any())
            {
                return $"0/{subProductKeys.Count}";
            }

            // Matching uses valid permissions only. E.g. keys with pids 11, 12 and 13 and valid
            // UnitIds 12 and 40 give one owned, so the result is "1/2".
            var validPermissions = permissions.Where(AccountCenterManager.IsPermissionValid).ToList();
            int ownedCount = 0;

            // 按 UnitId 匹配：计算恰好匹配几个子产品的 Pid
            if (resolver != null)
            {
                // 将当前有效权限的 UnitId 放入集合（去重）
                var unitIdSet = new System.Collections.Generic.HashSet<int>(validPermissions.Select(item => item.UnitId));

                var currentCulture = AccountCenterManager.Instance.GetCurrentCultureInfo()
                    ?? new System.Globalization.CultureInfo("en-US");

                foreach (var key in subProductKeys)
                {
                    int pid;
                    try
                    {
                        pid = resolver.GetSubProductPid(key, currentCulture);
                    }
                    catch (InvalidOperationException)
                    {
                        // A key whose pid lookup throws InvalidOperationException is simply not
                        // counted as owned.
                        continue;
                    }

                    if (pid > 0 && unitIdSet.Contains(pid))
                    {
                        ownedCount++;
                    }
                }
            }

            // 兜底：如果 UnitId 匹配结果为 0，退回"有效权限数量截断"逻辑
            if (ownedCount == 0 && validPermissions.Count > 0)
            {
                // E.g. no pid matches, two valid permissions and three keys gives "2/1"; the count
                // is capped at the number of keys.
                ownedCount = Math.Min(subProductKeys.Count, validPermissions.Count);
            }

            var unownedCount = subProductKeys.Count - ownedCount;
            if (unownedCount < 0)
            {
                unownedCount = 0;
            }

            return $"{ownedCount}/{unownedCount}";
        }
    }
}
