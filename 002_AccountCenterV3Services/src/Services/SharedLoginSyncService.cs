/*
 * Turns a shared login snapshot into a refreshed local token cache in two steps.
 * PrepareSharedLoginAsync checks the cached token and fetches user info and permissions in
 * parallel. It then fills in username, permissions, cache time, pid and brand id on the snapshot's
 * cache data. TryWritePreparedCacheAsync writes that prepared data only if the token now in the
 * local cache still matches the snapshot's token, so a login that happened in between is not
 * overwritten. Pid and brand id come from delegates, evaluated only when the cache lacks a
 * positive value.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AccountCenterV3.Models;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Services.Models;
using AccountCenterV3.Utils;

namespace AccountCenterV3.Services.Services
{
    /// <summary>
    /// Handles shared launcher login synchronization and cache persistence.
    /// </summary>
    internal sealed class SharedLoginSyncService
    {
        private readonly ILocalCacheService _localCacheService;
        private readonly IAccountService _accountService;
        private readonly Func<int> _mainProductPidAccessor;
        private readonly Func<int?> _brandIdAccessor;
        private readonly Func<ILogger> _loggerAccessor;

        public SharedLoginSyncService(
            ILocalCacheService localCacheService,
            IAccountService accountService,
            Func<int> mainProductPidAccessor,
            Func<int?> brandIdAccessor,
            Func<ILogger> loggerAccessor)
        {
            _localCacheService = localCacheService ?? throw new ArgumentNullException(nameof(localCacheService));
            _accountService = accountService ?? throw new ArgumentNullException(nameof(accountService));
            _mainProductPidAccessor = mainProductPidAccessor ?? throw new ArgumentNullException(nameof(mainProductPidAccessor));
            _brandIdAccessor = brandIdAccessor ?? throw new ArgumentNullException(nameof(brandIdAccessor));
            _loggerAccessor = loggerAccessor ?? throw new ArgumentNullException(nameof(loggerAccessor));
        }

        public async Task<SharedLoginPreparationResult> PrepareSharedLoginAsync(SharedLoginSnapshot snapshot, CancellationToken cancellationToken)
        {
            // Cancellation is checked before the try, so it throws directly instead of becoming an
            // empty result.
            cancellationToken.ThrowIfCancellationRequested();

            // A default result is the common 'nothing to sync' answer, used for every early exit
            // and for every non-cancellation failure below.
            if (snapshot == null || !snapshot.HasLoginState || snapshot.CacheData == null)
            {
                return new SharedLoginPreparationResult();
            }

            try
            {
                var cacheData = snapshot.CacheData;
                // A token the cache service rejects stops here, before any account service call.
                var isValid = await _localCacheService.IsTokenValidAsync(cacheData).ConfigureAwait(false);
                if (!isValid)
                {
                    return new SharedLoginPreparationResult();
                }

                // Both requests start before either is awaited, so they run concurrently. WhenAll
                // rethrows a fault from either task, and the generic catch turns that into an
                // empty result.
                var userTask = _accountService.GetUserInfoAsync(cacheData.AccessToken, cancellationToken);
                var permissionTask = _accountService.GetUserPermissionsAsync(cacheData.AccessToken, cancellationToken);

                await Task.WhenAll(userTask, permissionTask).ConfigureAwait(false);

                // Awaiting the completed tasks again only unwraps their results; no new work
                // starts.
                var userInfo = await userTask.ConfigureAwait(false);
                var permissions = await permissionTask.ConfigureAwait(false);
                if (userInfo == null)
                {
                    return new SharedLoginPreparationResult();
                }

                // An existing non-blank username is kept; otherwise the account email fills it.
                cacheData.Username = string.IsNullOrWhiteSpace(cacheData.Username)
                    ? userInfo.Email
                    : cacheData.Username;
                cacheData.UserInfo = userInfo;
                // Only the first permission entry is cached, and a null or empty array stores
                // null. The full array is still returned in the result.
                cacheData.Permissions = permissions != null && permissions.Length > 0 ? permissions[0] : null;
                cacheData.CacheTime = DateTime.UtcNow;

                // A null, zero or negative pid is replaced by the main product pid. For example,
                // Pid 0 becomes whatever the accessor returns at this moment.
                if (!cacheData.Pid.HasValue || cacheData.Pid.Value <= 0)
                {
                    cacheData.Pid = _mainProductPidAccessor();
                }

                // Brand id follows the same rule, but the accessor may itself return null, which
                // leaves BrandId null.
                if (!cacheData.BrandId.HasValue || cacheData.BrandId.Value <= 0)
                {
                    cacheData.BrandId = _brandIdAccessor();
                }

                return new SharedLoginPreparationResult
                {
                    Success = true,
                    CacheData = cacheData,
                    UserInfo = userInfo,
                    Permissions = permissions
                };
            }
            catch (OperationCanceledException)
            {
                // Cancellation raised by the account calls propagates to the caller instead of
                // being reported as a failed preparation.
                throw;
            }
            catch (Exception)
            {
                // Any other failure yields the same empty result as an invalid token.
                return new SharedLoginPreparationResult();
            }
        }

        /// <summary>
        /// Expects a successful result from PrepareSharedLoginAsync for the same snapshot. Any
        /// missing piece returns false without touching the cache.
        /// </summary>
        public async Task<bool> TryWritePreparedCacheAsync(
            SharedLoginSnapshot snapshot,
            SharedLoginPreparationResult preparation,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (snapshot == null || !snapshot.HasLoginState || preparation == null || !preparation.Success || preparation.CacheData == null)
            {
                return false;
            }

            // The cache is read fresh rather than taken from the snapshot, so that a replacement
            // made during preparation is detected.
            var currentCache = await _localCacheService.ReadTokenCacheFreshAsync(cancellationToken).ConfigureAwait(false);
            // Tokens are compared ordinally. A mismatch skips the write, and two null tokens count
            // as equal.
            if (!string.Equals(currentCache?.AccessToken, snapshot.AccessToken, StringComparison.Ordinal))
            {
                return false;
            }

            // Returns whatever the cache service reports for the write, with no retry.
            return await _localCacheService.WriteTokenCacheAsync(preparation.CacheData, cancellationToken).ConfigureAwait(false);
        }
    }
}
