/*
 * Pins down the account center's pure rules: how server error codes and exceptions turn into
 * RegisterResultCode values, when a permission or a cached token counts as expired, and which GA
 * labels follow from a set of permissions. Each test calls the manager's static helpers, GaHelper
 * or a LocalCacheService check directly with hand-built inputs.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using AccountCenterV3.Models;
using AccountCenterV3.Services;
using AccountCenterV3.Services.Exceptions;
using AccountCenterV3.Services.Helpers;
using AccountCenterV3.Services.Services;
using Xunit;

namespace Security.Tests.AccountCenterV3Views
{
    public class AccountCenterRulesTests
    {
        /// <summary>
        /// Unix seconds, the unit ExpireTime and ExpiresIn are given in.
        /// </summary>
        private static long UnixNow => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>
        /// Server codes can share a result: 401401 and 401510 both give invalid email, 401524 and
        /// 401558 both give PC limited, and an unlisted 401999 falls through to unknown.
        /// </summary>
        [Theory]
        [InlineData(200, RegisterResultCode.REGISTER_RESULT_SUCCESS)]
        [InlineData(401401, RegisterResultCode.REGISTER_RESULT_EMAI_LINVALID)]
        [InlineData(401510, RegisterResultCode.REGISTER_RESULT_EMAI_LINVALID)]
        [InlineData(401520, RegisterResultCode.REGISTER_RESULT_CODE_INVALID)]
        [InlineData(401523, RegisterResultCode.REGISTER_RESULT_EXPIRE)]
        [InlineData(401524, RegisterResultCode.REGISTER_RESULT_PC_LIMITED)]
        [InlineData(401558, RegisterResultCode.REGISTER_RESULT_PC_LIMITED)]
        [InlineData(401525, RegisterResultCode.REGISTER_RESULT_DEVICE_LIMITED)]
        [InlineData(401562, RegisterResultCode.REGISTER_RESULT_ACCOUNT_EXISTS)]
        [InlineData(408, RegisterResultCode.REGISTER_RESULT_TIMEOUT)]
        [InlineData(-1, RegisterResultCode.REGISTER_RESULT_NO_NETWORK)]
        [InlineData(503, RegisterResultCode.REGISTER_RESULT_SERVER_ERROR)]
        [InlineData(401999, RegisterResultCode.REGISTER_RESULT_UNKNOWN)]
        public void Server_codes_map_to_result_codes(int code, RegisterResultCode expected)
        {
            Assert.Equal(expected, AccountCenterManager.MapApiErrorCodeToRegisterResultCode(code));
        }

        [Fact]
        public void Exceptions_are_classified_by_kind_and_external_failures_apart()
        {
            Assert.Equal(RegisterResultCode.REGISTER_RESULT_PC_LIMITED, AccountCenterManager.ClassifyException(new PcLimitExceededException()));
            // TaskCanceledException derives from OperationCanceledException yet maps to timeout
            // while its base maps to user cancelled, so the mapping must tell the subclass from
            // its base.
            Assert.Equal(RegisterResultCode.REGISTER_RESULT_TIMEOUT, AccountCenterManager.ClassifyException(new TaskCanceledException()));
            Assert.Equal(RegisterResultCode.REGISTER_RESULT_USER_CANCELLED, AccountCenterManager.ClassifyException(new OperationCanceledException()));
            Assert.Equal(RegisterResultCode.REGISTER_RESULT_NO_NETWORK, AccountCenterManager.ClassifyException(new SocketException()));
            // The same SocketException gives a different code on the external-account path than in
            // the general one.
            Assert.Equal(RegisterResultCode.REGISTER_RESULT_EXTERNAL_NETWORK_ERROR, AccountCenterManager.ClassifyExternalAccountException(new SocketException()));
            Assert.Equal(RegisterResultCode.REGISTER_RESULT_EXTERNAL_SERVICE_ERROR, AccountCenterManager.ClassifyExternalAccountException(new InvalidOperationException()));
        }

        [Fact]
        public void A_permission_is_valid_until_its_expiry_and_forever_at_zero()
        {
            Assert.True(AccountCenterManager.IsPermissionValid(new UserPermissions { ExpireTime = UnixNow + 3600 }));
            Assert.False(AccountCenterManager.IsPermissionValid(new UserPermissions { ExpireTime = UnixNow - 1 }));
            // Zero means no expiry, while one second in the past is already invalid.
            Assert.True(AccountCenterManager.IsPermissionValid(new UserPermissions { ExpireTime = 0 }));
            Assert.False(AccountCenterManager.IsPermissionValid(null));
        }

        [Fact]
        public async Task Token_cache_expires_at_its_absolute_unix_time_or_30_days_after_caching()
        {
            var cache = new LocalCacheService();
            // ExpiresIn is an absolute Unix time; without it the entry lasts 30 days from
            // CacheTime, so 29 days old passes and 31 fails. Without a CacheTime the entry fails
            // even with a future ExpiresIn.
            Assert.True(await cache.IsTokenValidAsync(new TokenCacheData { AccessToken = "t", CacheTime = DateTime.UtcNow, ExpiresIn = UnixNow + 60 }));
            Assert.False(await cache.IsTokenValidAsync(new TokenCacheData { AccessToken = "t", CacheTime = DateTime.UtcNow, ExpiresIn = UnixNow - 60 }));
            Assert.True(await cache.IsTokenValidAsync(new TokenCacheData { AccessToken = "t", CacheTime = DateTime.UtcNow.AddDays(-29) }));
            Assert.False(await cache.IsTokenValidAsync(new TokenCacheData { AccessToken = "t", CacheTime = DateTime.UtcNow.AddDays(-31) }));
            Assert.False(await cache.IsTokenValidAsync(new TokenCacheData { AccessToken = "t", ExpiresIn = UnixNow + 60 }));
        }

        [Fact]
        public void Ga_labels_follow_valid_permissions_and_their_count()
        {
            var valid = new UserPermissions { ExpireTime = UnixNow + 3600 };
            var expired = new UserPermissions { ExpireTime = UnixNow - 3600 };
            // Official when any permission is still valid, Trial otherwise; Single for one
            // permission and Combination for two, even when one of the two has expired.
            Assert.Equal("Official", GaHelper.GetUserIdentity(new[] { expired, valid }));
            Assert.Equal("Trial", GaHelper.GetUserIdentity(new[] { expired }));
            Assert.Equal("Single", GaHelper.GetProductForm(new[] { valid }));
            Assert.Equal("Combination", GaHelper.GetProductForm(new[] { valid, expired }));
        }
    }
}
