/*
 * Holds the in-memory session models: a flag snapshot of the process login state, a snapshot of
 * the shared token cache, and a result type carrying success, cache data, user info and
 * permissions. SharedLoginSnapshot is built through FromTokenCache. That method gives it a new
 * TokenCacheData, so reassigning a field on the snapshot's copy leaves the cache object it came
 * from unchanged.
 */
using System;
using AccountCenterV3.Models;

namespace AccountCenterV3.Services.Models
{
    /// <summary>
    /// 当前进程登录态共享状态快照。
    /// </summary>
    internal sealed class SessionStateSnapshot
    {
        public bool IsLoggedIn { get; set; }

        public int LoginStateVersion { get; set; }

        public AccountLoginSource LastLoginSource { get; set; }

        public bool SilentLoginBootstrapInProgress { get; set; }
    }

    /// <summary>
    /// 本地共享登录态快照。
    /// </summary>
    internal sealed class SharedLoginSnapshot
    {
        public string AccessToken { get; set; }

        public string Email { get; set; }

        public TokenCacheData CacheData { get; set; }

        /// <summary>
        /// Login presence rests only on the access token, and Email and CacheData are not checked,
        /// so a snapshot with a blank or whitespace token counts as logged out.
        /// </summary>
        public bool HasLoginState => !String.IsNullOrWhiteSpace(AccessToken);

        public bool HasSameAccessToken(SharedLoginSnapshot other)
        {
            if (other == null)
            {
                return false;
            }

            // The comparison is ordinal and case-sensitive. Two snapshots whose tokens are both
            // null compare equal here, while a null other returns false above.
            return String.Equals(AccessToken, other.AccessToken, StringComparison.Ordinal);
        }

        public static SharedLoginSnapshot FromTokenCache(TokenCacheData cacheData)
        {
            if (cacheData == null)
            {
                // A null cache yields an empty snapshot whose HasLoginState is false, not a null
                // snapshot.
                return new SharedLoginSnapshot();
            }

            return new SharedLoginSnapshot
            {
                AccessToken = cacheData.AccessToken,
                Email = cacheData.Username,
                CacheData = CloneTokenCacheData(cacheData)
            };
        }

        private static TokenCacheData CloneTokenCacheData(TokenCacheData cacheData)
        {
            if (cacheData == null)
            {
                return null;
            }

            // Each listed field is copied into a new object, while UserInfo and Permissions are
            // assigned as they are rather than rebuilt.
            return new TokenCacheData
            {
                AccessToken = cacheData.AccessToken,
                RefreshToken = cacheData.RefreshToken,
                Username = cacheData.Username,
                PasswordOrRegCode = cacheData.PasswordOrRegCode,
                ExpiresIn = cacheData.ExpiresIn,
                CacheTime = cacheData.CacheTime,
                SnapshotVersion = cacheData.SnapshotVersion,
                UserInfo = cacheData.UserInfo,
                Permissions = cacheData.Permissions,
                Pid = cacheData.Pid,
                BrandId = cacheData.BrandId
            };
        }
    }

/// <summary>
    /// 共享模式联机补全后的登录结果数据。
    /// </summary>
    internal sealed class SharedLoginPreparationResult
    {
        public bool Success { get; set; }

        public TokenCacheData CacheData { get; set; }

        public UserInfo UserInfo { get; set; }

        public UserPermissions[] Permissions { get; set; }
    }
}
