/*
 * Builds a per-sub-product permission report for the signed-in account. GetAsync checks the login
 * flag and token through AccountSessionCoordinator, takes keys from the IProductInfoResolver, and
 * resolves each key to a PID for the current culture. It then drops keys that share a PID and asks
 * AccountService for permissions one PID at a time. Per-key failures become items with a status
 * and reason, while cancellation propagates. Items end sorted by key, and the overall status drops
 * from Succeeded to PartialFailure when any item did not succeed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AccountCenterV3.Models;
using AccountCenterV3.Services.Helpers;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Services.Models;

namespace AccountCenterV3.Services.Services
{
    internal sealed class SubProductPermissionsService
    {
        private readonly AccountSessionCoordinator _sessionCoordinator;
        /// <summary>
        /// Dependencies other than the coordinator are held as accessors and read on each call, so
        /// a resolver, culture or logger swapped in later is seen by the next GetAsync.
        /// </summary>
        private readonly Func<IProductInfoResolver> _productInfoResolverAccessor;
        private readonly Func<CultureInfo> _cultureAccessor;
        private readonly Func<AccountService> _accountServiceFactory;
        private readonly Func<ILogger> _loggerAccessor;

        public SubProductPermissionsService(
            AccountSessionCoordinator sessionCoordinator,
            Func<IProductInfoResolver> productInfoResolverAccessor,
            Func<CultureInfo> cultureAccessor,
            Func<AccountService> accountServiceFactory,
            Func<ILogger> loggerAccessor)
        {
            _sessionCoordinator = sessionCoordinator ?? throw new ArgumentNullException(nameof(sessionCoordinator));
            _productInfoResolverAccessor = productInfoResolverAccessor ?? throw new ArgumentNullException(nameof(productInfoResolverAccessor));
            _cultureAccessor = cultureAccessor ?? throw new ArgumentNullException(nameof(cultureAccessor));
            _accountServiceFactory = accountServiceFactory ?? throw new ArgumentNullException(nameof(accountServiceFactory));
            _loggerAccessor = loggerAccessor ?? throw new ArgumentNullException(nameof(loggerAccessor));
        }

        public async Task<SubProductPermissionsQueryResult> GetAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var sessionState = _sessionCoordinator.GetSessionStateSnapshot();
            var session = _sessionCoordinator.GetSnapshot();
            // Both the coordinator's login flag and a non-blank token in its snapshot are
            // required, and if either is missing the result is NotLoggedIn with an empty culture
            // name.
            if (!sessionState.IsLoggedIn || session == null || string.IsNullOrWhiteSpace(session.AccessToken))
            {
                return CreateResult(SubProductPermissionsQueryStatus.NotLoggedIn);
            }

            var resolver = _productInfoResolverAccessor();
            if (resolver == null)
            {
                return CreateResult(SubProductPermissionsQueryStatus.NotInitialized);
            }

            var subProductKeys = resolver.GetSubProductKeys();
            if (subProductKeys == null || subProductKeys.Count == 0)
            {
                // Among the early returns, only this one carries the culture name.
                return CreateResult(
                    SubProductPermissionsQueryStatus.NoSubProductsConfigured,
                    _cultureAccessor());
            }

            var resolvedCulture = _cultureAccessor();
            var result = CreateResult(SubProductPermissionsQueryStatus.Succeeded, resolvedCulture);
            // This map is case-insensitive. When two keys differing only by case both resolve, one
            // entry remains, spelled as the first key in ordinal order and holding the later key's
            // PID.
            var keyToPidMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            // Blank keys are skipped without producing any item, and ordinal ordering keeps
            // resolution and duplicate handling deterministic.
            foreach (var subProductKey in subProductKeys
                .Where(key => !string.IsNullOrWhiteSpace(key))
                .OrderBy(key => key, StringComparer.Ordinal))
            {
                try
                {
                    var pid = resolver.GetSubProductPid(subProductKey, resolvedCulture);
                    // A zero or negative PID counts as unconfigured for this culture, and the item
                    // is recorded with pid 0.
                    if (pid <= 0)
                    {
                        result.Items.Add(CreateItem(
                            subProductKey,
                            0,
                            SubProductPermissionsItemStatus.PidNotConfigured,
                            "当前语言未配置有效 PID。"));
                        continue;
                    }

                    keyToPidMap[subProductKey] = pid;
                }
                catch (Exception ex)
                {
                    // A resolver exception is folded into the same PidNotConfigured status, with
                    // the exception message as the reason.
                    result.Items.Add(CreateItem(
                        subProductKey,
                        0,
                        SubProductPermissionsItemStatus.PidNotConfigured,
                        ex.Message));
                }
            }

            // Every key sharing a PID is removed. For example, a→5, b→5, c→7 gives DuplicatePid
            // items with pid 5 for a and b, and only c is requested. ToList captures the groups
            // and keys before the loop removes entries from keyToPidMap.
            foreach (var duplicateGroup in keyToPidMap
                .GroupBy(pair => pair.Value)
                .Where(group => group.Count() > 1)
                .OrderBy(group => group.Key)
                .ToList())
            {
                foreach (var subProductKey in duplicateGroup
                    .Select(pair => pair.Key)
                    .OrderBy(key => key, StringComparer.Ordinal)
                    .ToList())
                {
                    keyToPidMap.Remove(subProductKey);
                    result.Items.Add(CreateItem(
                        subProductKey,
                        duplicateGroup.Key,
                        SubProductPermissionsItemStatus.DuplicatePid,
                        "多个子产品配置相同 PID，已拒绝请求以避免权益归属歧义。"));
                }
            }

            if (keyToPidMap.Count > 0)
            {
                // One AccountService is taken per call and reused for every PID, and none is
                // created when no PID is left.
                var accountService = _accountServiceFactory();
                foreach (var mapping in keyToPidMap.OrderBy(pair => pair.Key, StringComparer.Ordinal))
                {
                    try
                    {
                        // Requests are awaited one after another in key order, so a slow PID
                        // delays all later ones.
                        var permissions = await accountService
                            .GetUserPermissionsByPidAsync(session.AccessToken, mapping.Value, cancellationToken)
                            .ConfigureAwait(false);

                        // A null permissions reply is stored as an empty array, so Permissions is
                        // never null on a succeeded item.
                        result.Items.Add(new SubProductPermissionsItem
                        {
                            SubProductKey = mapping.Key,
                            Pid = mapping.Value,
                            Status = SubProductPermissionsItemStatus.Succeeded,
                            Permissions = permissions ?? new UserPermissions[0]
                        });
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is rethrown, which stops the whole query without returning
                        // a partial result.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // The log line carries the key, PID and exception type, while the
                        // exception message goes into the item's FailureReason.
                        SafeWarn(
                            "Sub-product permissions request failed. " +
                            "Key=" + mapping.Key +
                            ", Pid=" + mapping.Value +
                            ", ExceptionType=" + ex.GetType().Name);

                        result.Items.Add(CreateItem(
                            mapping.Key,
                            mapping.Value,
                            SubProductPermissionsItemStatus.RequestFailed,
                            ex.Message));
                    }
                }
            }

            // Items were appended stage by stage, so this ordinal sort by key gives one order
            // regardless of which stage produced each item.
            result.Items = result.Items
                .OrderBy(item => item.SubProductKey, StringComparer.Ordinal)
                .ToList();

            // Even when every item failed, the status is PartialFailure. If every key was blank,
            // the result is Succeeded with no items.
            if (result.Items.Any(item => item.Status != SubProductPermissionsItemStatus.Succeeded))
            {
                result.Status = SubProductPermissionsQueryStatus.PartialFailure;
            }

            return result;
        }

        private static SubProductPermissionsQueryResult CreateResult(
            SubProductPermissionsQueryStatus status,
            CultureInfo cultureInfo = null)
        {
            // Items starts as an empty list and CultureName as an empty string when no culture is
            // given, so neither is null.
            return new SubProductPermissionsQueryResult
            {
                Status = status,
                CultureName = cultureInfo?.Name ?? string.Empty,
                Items = new List<SubProductPermissionsItem>()
            };
        }

        private static SubProductPermissionsItem CreateItem(
            string subProductKey,
            int pid,
            SubProductPermissionsItemStatus status,
            string failureReason)
        {
            return new SubProductPermissionsItem
            {
                SubProductKey = subProductKey,
                Pid = pid,
                Status = status,
                FailureReason = failureReason,
                Permissions = new UserPermissions[0]
            };
        }

        /// <summary>
        /// A null logger is skipped, and any exception from getting or calling the logger is
        /// swallowed, so logging cannot interrupt the request loop.
        /// </summary>
        private void SafeWarn(string message)
        {
            try
            {
                _loggerAccessor()?.Warn(message);
            }
            catch
            {
            }
        }
    }
}
