using System;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using AccountCenterV3.Services.Exceptions;
using AccountCenterV3.Models;
using AccountCenterV3.Utils;
using AccountCenterV3.Utils.Config;

namespace AccountCenterV3.Services.Services
{
    /// <summary>
    /// Silent login service responsible for automatic application startup validation.
    /// </summary>
    public class SilentLoginService : ISilentLoginService
    {
        private readonly ILocalCacheService _localCacheService;
        private readonly IAccountService _accountService;

        /// <summary>
        /// Creates the silent login service target and injects its cache and account services.
        /// </summary>
        public SilentLoginService(ILocalCacheService localCacheService, IAccountService accountService)
        {
            // Both dependencies are required, and a null argument throws at construction rather
            // than during login.
            _localCacheService = localCacheService ?? throw new ArgumentNullException(nameof(localCacheService));
            _accountService = accountService ?? throw new ArgumentNullException(nameof(accountService));
        }

        /// <summary>
        /// Determines whether the supplied exception represents a retryable network failure.
        /// </summary>
        /// <param name="ex">The exception to inspect.</param>
        /// <returns>True when the exception is a retryable network failure.</returns>
        private bool IsNetworkError(Exception ex)
        {
            return ex is HttpRequestException
                   || ex is SocketException
                   || ex is TimeoutException;
        }

        /// <summary>
        /// Returns the PID of the host's main product as reported by the account center manager.
        /// </summary>
        /// <returns>The main product PID reported by the host.</returns>
        private int GetMainProductPid()
        {
            return AccountCenterManager.Instance.GetMainProductPid();
        }

        /// <summary>
        /// Executes the silent login flow and returns the processing result.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The silent login result.</returns>
        public async Task<SilentLoginResult> ExecuteSilentLoginAsync(CancellationToken cancellationToken = default)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();

            // Report the start of the auto-login attempt.
            AccountCenterManager.Instance?.SafeFireGaEvent(
                "AccountV3_UserLogin",
                "Trigger_AutoLogin",
                null);

            // Write process-launch logs.
            AccountCenterManager.Instance.Logger.Debug("Silent login flow started.");

            // The internal flow catches everything except cancellation. On cancellation the
            // exception propagates from here, so the result event below is never fired.
            var result = await ExecuteSilentLoginInternalAsync(cancellationToken).ConfigureAwait(false);

            stopwatch.Stop();

            // Report the auto-login result with its outcome labels.
            var resultParams = new Dictionary<string, string>
            {
                { "Label1", result != null && result.Success ? "Success" : "Fail" },
                { "Label2", BuildAutoLoginLabel2(result) }
            };
            // Label1 is Success or Fail. Label2 comes from BuildAutoLoginLabel2, for example
            // Login_Succ_NoUp when login succeeded and no upgrade is needed.
            AccountCenterManager.Instance?.SafeFireGaEvent(
                "AccountV3_UserLogin",
                "Result_AutoLogin",
                resultParams);

            AccountCenterManager.Instance.Logger.Info(
                result != null && result.Success
                    ? "Silent login flow completed successfully."
                    : "Silent login flow completed with a failure result.");
            return result;
        }

        /// <summary>
        /// Runs the silent login flow: token path, credential fallback, then external account fallback.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The silent login result.</returns>
        private async Task<SilentLoginResult> ExecuteSilentLoginInternalAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // 1. Read the local token cache.
                var cacheData = await _localCacheService.ReadTokenCacheAsync(cancellationToken).ConfigureAwait(false);

                // 2. When a token is present, try token-based login first.
                bool hasToken = cacheData != null && !string.IsNullOrEmpty(cacheData.AccessToken);
                // This flag is set to true only just before the token path returns, so every later
                // check of it sees false. The fallbacks are really gated by their other
                // conditions.
                bool tokenLoginSuccess = false;

                // A token that fails the local validity check skips the server calls entirely and
                // goes straight to the credential fallback.
                if (hasToken)
                {
                    // Verify token validity locally first.
                    if (await _localCacheService.IsTokenValidAsync(cacheData).ConfigureAwait(false))
                    {
                        // 0 means no specific failure (a generic exception or a null user info),
                        // and the flow falls through to the credential fallback. 1 (PC limit) and
                        // 2 (expired registration code) end the flow here and clear the cache.
                        int failureReason = 0;
                        try
                        {
                            var userInfo = await _accountService.GetUserInfoAsync(cacheData.AccessToken, cancellationToken).ConfigureAwait(false);
                            // A null user info throws nothing and leaves failureReason at 0, so
                            // the credential fallback is tried next.
                            if (userInfo != null)
                            {
                                // Query new permissions (multi-product).
                                var permissions = await _accountService.GetUserPermissionsAsync(cacheData.AccessToken, cancellationToken).ConfigureAwait(false);

                                // Refresh permissions in the cache after token validation success.
                                cacheData.UserInfo = userInfo;
                                // Only the first permission entry is cached, while the result and
                                // the host notification receive the full array. An empty or null
                                // array caches null.
                                cacheData.Permissions = (permissions != null && permissions.Length > 0) ? permissions[0] : null;
                                cacheData.CacheTime = DateTime.UtcNow;
                                // A failed cache write is only logged. Login still succeeds, but
                                // the next start may read stale data.
                                if (!await _localCacheService.WriteTokenCacheAsync(cacheData, cancellationToken).ConfigureAwait(false))
                                {
                                    AccountCenterManager.Instance.Logger.Warn("Silent login (token path) failed to write cache.");
                                }

                                // Run the upgrade status check before building the result.
                                var mainProductPid = GetMainProductPid();
                                bool needsUpgrade = false;
                                try
                                {
                                    var upgradeResult = await _accountService.InspectUserUpgradeStatusAsync(cacheData.AccessToken, mainProductPid, cancellationToken).ConfigureAwait(false);
                                    if (upgradeResult != null && upgradeResult.Success)
                                    {
                                        // NeedsUpgrade is true only when the check succeeds and
                                        // reports IsUpgrade as false. A failed, null or throwing
                                        // check leaves it false, so login never depends on this
                                        // call.
                                        needsUpgrade = !upgradeResult.IsUpgrade;
                                    }
                                }
                                catch (Exception upgradeEx)
                                {
                                    AccountCenterManager.Instance.Logger.Warn("Failed to check upgrade status (token path): " + upgradeEx.Message);
                                }

                                var result = new SilentLoginResult
                                {
                                    Success = true,
                                    UserInfo = userInfo,
                                    Permissions = permissions,
                                    NeedsUpgrade = needsUpgrade
                                };

                                // Call the device registration API after token validation succeeds and permissions are verified.
                                if (permissions != null && permissions.Any(AccountCenterManager.IsPermissionValid))
                                {
                                    AccountCenterManager.Instance.Logger.Info("[DeviceReg] Silent login (token path) triggering device registration for paid user: " + userInfo?.Email);
                                    var regStatus = await RegisterDeviceForSilentLoginAsync(cacheData.AccessToken, cancellationToken).ConfigureAwait(false);
                                    // RegisterDeviceForSilentLoginAsync returns Success, Failed or
                                    // PcLimitExceeded. Failed is not a limit status, so login goes
                                    // on as if registration passed.
                                    if (regStatus == DeviceRegisterStatus.PcLimitExceeded || regStatus == DeviceRegisterStatus.DeviceLimitExceeded)
                                    {
                                        AccountCenterManager.Instance.Logger.Warn($"[DeviceReg] Silent login (token path) device registration hit limit: {regStatus}, user: {userInfo?.Email}");
                                        // The shared signal makes other running instances drop
                                        // their logged-in state before the local cache is removed.
                                        await ClearTokenCacheWithSharedLogoutSignalAsync("PcLimitExceeded", cancellationToken).ConfigureAwait(false);
                                        OnSilentLoginFailed();
                                        // Notify the host of the failure before returning early.
                                        AccountCenterManager.Instance.NotifyLoginFailed(
                                            RegisterResultCode.REGISTER_RESULT_PC_LIMITED,
                                            userInfo,
                                            "Device limit exceeded during silent login");
                                        return new SilentLoginResult { Success = false, Error = "Device limit exceeded" };
                                    }
                                    AccountCenterManager.Instance.Logger.Info($"[DeviceReg] Silent login (token path) device registration passed: {regStatus}");
                                }

                                tokenLoginSuccess = true; // Mark token login as successful.
                                // On the token path the host is notified before the success event
                                // is raised. The two fallback paths raise the event first.
                                AccountCenterManager.Instance.NotifyLoginSuccess(userInfo, permissions, cacheData.AccessToken);
                                OnSilentLoginSucceeded(result);
                                return result;
                            }
                        }
                        catch (PcLimitExceededException)
                        {
                            failureReason = 1; // Token path PC limit exceeded.
                        }
                        catch (RegistrationCodeExpiredException)
                        {
                            failureReason = 2; // Token path registration code expired.
                        }
                        catch (Exception ex) when (!(ex is OperationCanceledException))
                        {
                            AccountCenterManager.Instance.Logger.Warn("Silent login token path failed: " + ex.Message);
                        }

                        // Both cases clear the cache and return without trying the credential
                        // fallback, since saved credentials would hit the same limit.
                        switch (failureReason)
                        {
                            case 1:
                                AccountCenterManager.Instance.Logger.Warn("Silent login token path hit the PC limit.");
                                await ClearTokenCacheWithSharedLogoutSignalAsync("PcLimitExceeded", cancellationToken).ConfigureAwait(false);
                                OnSilentLoginFailed();
                                return new SilentLoginResult { Success = false, Error = "PC limit exceeded" };
                            case 2:
                                AccountCenterManager.Instance.Logger.Warn("Silent login token path hit an expired registration code.");
                                await ClearTokenCacheWithSharedLogoutSignalAsync("RegistrationCodeExpired", cancellationToken).ConfigureAwait(false);
                                OnSilentLoginFailed();
                                return new SilentLoginResult { Success = false, Error = "Registration code expired" };
                        }
                    }
                }

                // 3. Fall back to credential login when the token path fails.
                if (!tokenLoginSuccess && cacheData != null && !string.IsNullOrEmpty(cacheData.Username) && !string.IsNullOrEmpty(cacheData.PasswordOrRegCode))
                {
                    // Any exception here but cancellation, and a refused login, is turned into
                    // failureReason 1. The external account path is never reached after either.
                    int failureReason = 0;
                    Exception loginException = null;
                    try
                    {
                        var mainProductPid = GetMainProductPid();
                        var loginResult = await _accountService.LoginAsync(cacheData.Username, cacheData.PasswordOrRegCode, mainProductPid, cancellationToken).ConfigureAwait(false);
                        // Empty data with code 200 throws nothing, so failureReason stays 0. The
                        // flow then moves past the switch instead of returning a credential-path
                        // failure.
                        if (loginResult.Code == 200 && loginResult.Data != null)
                        {
                            // Successful fallback login: update the token and refresh permissions.
                            cacheData.AccessToken = loginResult.Data.AccessToken;
                            cacheData.RefreshToken = loginResult.Data.RefreshToken;
                            cacheData.ExpiresIn = loginResult.Data.ExpiresIn;
                            cacheData.CacheTime = DateTime.UtcNow;
                            cacheData.UserInfo = loginResult.Data.UserInfo; // Login response initializes the cache user info.

                            // Fetch the latest permissions after login before writing cache.
                            var permissions = await _accountService.GetUserPermissionsAsync(cacheData.AccessToken, cancellationToken).ConfigureAwait(false);
                            cacheData.Permissions = (permissions != null && permissions.Length > 0) ? permissions[0] : null;
                            cacheData.UserInfo = loginResult.Data.UserInfo;

                            if (!await _localCacheService.WriteTokenCacheAsync(cacheData, cancellationToken).ConfigureAwait(false))
                            {
                                AccountCenterManager.Instance.Logger.Warn("Silent login (credential fallback path) failed to write cache.");
                            }

                            // Run the upgrade status check before building the result.
                            bool needsUpgrade = false;
                            try
                            {
                                var upgradeResult = await _accountService.InspectUserUpgradeStatusAsync(cacheData.AccessToken, mainProductPid, cancellationToken).ConfigureAwait(false);
                                if (upgradeResult != null && upgradeResult.Success)
                                {
                                    needsUpgrade = !upgradeResult.IsUpgrade;
                                }
                            }
                            catch (Exception upgradeEx)
                            {
                                AccountCenterManager.Instance.Logger.Warn("Failed to check upgrade status (credential fallback path): " + upgradeEx.Message);
                            }

                            var result = new SilentLoginResult
                            {
                                Success = true,
                                UserInfo = loginResult.Data.UserInfo,
                                Permissions = permissions, // Return the latest permissions.
                                NeedsUpgrade = needsUpgrade
                            };

                            // After the credential fallback login succeeds and permissions are verified, register the device.
                            if (permissions != null && permissions.Any(AccountCenterManager.IsPermissionValid))
                            {
                                AccountCenterManager.Instance.Logger.Info("[DeviceReg] Silent login (credential fallback path) triggering device registration for paid user: " + loginResult.Data.UserInfo?.Email);
                                var regStatus = await RegisterDeviceForSilentLoginAsync(cacheData.AccessToken, cancellationToken).ConfigureAwait(false);
                                if (regStatus == DeviceRegisterStatus.PcLimitExceeded || regStatus == DeviceRegisterStatus.DeviceLimitExceeded)
                                {
                                    AccountCenterManager.Instance.Logger.Warn($"[DeviceReg] Silent login (credential fallback path) device registration hit limit: {regStatus}, user: {loginResult.Data.UserInfo?.Email}");
                                    await ClearTokenCacheWithSharedLogoutSignalAsync("PcLimitExceeded", cancellationToken).ConfigureAwait(false);
                                    OnSilentLoginFailed();
                                    // Notify the host of the failure before returning early.
                                    AccountCenterManager.Instance.NotifyLoginFailed(
                                        RegisterResultCode.REGISTER_RESULT_PC_LIMITED,
                                        loginResult.Data.UserInfo,
                                        "Device limit exceeded during silent login");
                                    return new SilentLoginResult { Success = false, Error = "Device limit exceeded" };
                                }
                                AccountCenterManager.Instance.Logger.Info($"[DeviceReg] Silent login (credential fallback path) device registration passed: {regStatus}");
                            }

                            OnSilentLoginSucceeded(result);
                            AccountCenterManager.Instance.NotifyLoginSuccess(loginResult.Data.UserInfo, permissions, loginResult.Data.AccessToken);
                            return result;
                        }

                        // The server refused the cached credentials: the host hears its code, and
                        // the switch below clears them.
                        if (loginResult.Code != 200)
                        {
                            AccountCenterManager.Instance.NotifyLoginFailed(
                                AccountCenterManager.MapApiErrorCodeToRegisterResultCode(loginResult.Code),
                                new UserInfo { Email = cacheData.Username },
                                "Credential fallback login refused: " + loginResult.Message);
                            loginException = new InvalidOperationException(loginResult.Message);
                            failureReason = 1;
                        }
                    }
                    catch (Exception ex) when (!(ex is OperationCanceledException))
                    {
                        loginException = ex;
                        failureReason = 1;
                    }

                    switch (failureReason)
                    {
                        case 1:
                            // Network failures keep the cached credentials so a later start can
                            // retry. Any other failure clears them, so the next start does not
                            // reuse credentials the server rejected.
                            if (!IsNetworkError(loginException))
                            {
                                await _localCacheService.ClearTokenCacheAsync(cancellationToken).ConfigureAwait(false);
                            }
                            OnSilentLoginFailed();
                            AccountCenterManager.Instance.Logger.Warn("Silent login credential fallback path failed: " + loginException.Message);
                            return new SilentLoginResult { Success = false, Error = "Fallback login failed: " + loginException.Message };
                    }
                }

                // 4a. Try the host-provided external account as a fallback.
                var externalInfo = AccountCenterManager.Instance.GetExternalAccountInfo();
                // The external account is tried only when the cache lacks a token, a username or a
                // password. For example, a cache holding all three whose token and credential
                // paths both failed without an exception skips this block and ends in the
                // no-account failure below.
                if (!tokenLoginSuccess && 
                    (cacheData == null || string.IsNullOrEmpty(cacheData.AccessToken) || string.IsNullOrEmpty(cacheData.Username) || string.IsNullOrEmpty(cacheData.PasswordOrRegCode)) && 
                    externalInfo != null)
                {
                    // A blank e-mail or password skips the login attempt and ends in the
                    // no-account failure below.
                    if (!string.IsNullOrWhiteSpace(externalInfo.Email) && !string.IsNullOrWhiteSpace(externalInfo.PasswordOrRegCode))
                    {
                        try
                        {
                            var mainProductPid = GetMainProductPid();
                            var loginResult = await _accountService.LoginAsync(externalInfo.Email, externalInfo.PasswordOrRegCode, mainProductPid, cancellationToken).ConfigureAwait(false);
                            // This path also requires a non-empty access token, which the
                            // credential path does not check.
                            if (loginResult.Code == 200 && loginResult.Data != null && !string.IsNullOrEmpty(loginResult.Data.AccessToken))
                            {
                                // When the login response carries no user info, it is fetched with
                                // the new token so the cache and the result hold one.
                                if (loginResult.Data.UserInfo == null)
                                    loginResult.Data.UserInfo = await _accountService.GetUserInfoAsync(loginResult.Data.AccessToken, cancellationToken).ConfigureAwait(false);

                                // Write the new token directly into local cache.
                                var newCache = new TokenCacheData
                                {
                                    AccessToken = loginResult.Data.AccessToken,
                                    RefreshToken = loginResult.Data.RefreshToken,
                                    ExpiresIn = loginResult.Data.ExpiresIn,
                                    CacheTime = DateTime.UtcNow,
                                    Username = externalInfo.Email,
                                    PasswordOrRegCode = externalInfo.PasswordOrRegCode,
                                    UserInfo = loginResult.Data.UserInfo,
                                    Pid = GetMainProductPid(),
                                    BrandId = ConfigManager.Instance.Product?.BrandId > 0 ? (int?)ConfigManager.Instance.Product.BrandId : null
                                };

                                // Permissions are fetched before the cache write so the new cache
                                // stores the first permission entry along with the token.
                                var permissions = await _accountService.GetUserPermissionsAsync(newCache.AccessToken, cancellationToken).ConfigureAwait(false);
                                newCache.Permissions = (permissions != null && permissions.Length > 0) ? permissions[0] : null;

                                if (!await _localCacheService.WriteTokenCacheAsync(newCache, cancellationToken).ConfigureAwait(false))
                                {
                                    AccountCenterManager.Instance.Logger.Warn("Silent login (external account fallback path) failed to write cache.");
                                }

                                // Run the upgrade status check before building the result.
                                bool needsUpgrade = false;
                                try
                                {
                                    var upgradeResult = await _accountService.InspectUserUpgradeStatusAsync(newCache.AccessToken, mainProductPid, cancellationToken).ConfigureAwait(false);
                                    if (upgradeResult != null && upgradeResult.Success)
                                    {
                                        needsUpgrade = !upgradeResult.IsUpgrade;
                                    }
                                }
                                catch (Exception upgradeEx)
                                {
                                    AccountCenterManager.Instance.Logger.Warn("Failed to check upgrade status (external account fallback path): " + upgradeEx.Message);
                                }

                                var result = new SilentLoginResult
                                {
                                    Success = true,
                                    UserInfo = loginResult.Data.UserInfo,
                                    Permissions = permissions,
                                    NeedsUpgrade = needsUpgrade
                                };

                                // After the external account login succeeds and permissions are verified, register the device.
                                if (permissions != null && permissions.Any(AccountCenterManager.IsPermissionValid))
                                {
                                    AccountCenterManager.Instance.Logger.Info("[DeviceReg] Silent login (external account fallback path) triggering device registration for paid user: " + loginResult.Data.UserInfo?.Email);
                                    var regStatus = await RegisterDeviceForSilentLoginAsync(newCache.AccessToken, cancellationToken).ConfigureAwait(false);
                                    if (regStatus == DeviceRegisterStatus.PcLimitExceeded || regStatus == DeviceRegisterStatus.DeviceLimitExceeded)
                                    {
                                        AccountCenterManager.Instance.Logger.Warn($"[DeviceReg] Silent login (external account fallback path) device registration hit limit: {regStatus}, user: {loginResult.Data.UserInfo?.Email}");
                                        await ClearTokenCacheWithSharedLogoutSignalAsync("PcLimitExceeded", cancellationToken).ConfigureAwait(false);
                                        OnSilentLoginFailed();
                                        // Notify the host of the failure before returning early.
                                        AccountCenterManager.Instance.NotifyLoginFailed(
                                            RegisterResultCode.REGISTER_RESULT_PC_LIMITED,
                                            loginResult.Data.UserInfo,
                                            "Device limit exceeded during silent login");
                                        return new SilentLoginResult { Success = false, Error = "Device limit exceeded" };
                                    }
                                    AccountCenterManager.Instance.Logger.Info($"[DeviceReg] Silent login (external account fallback path) device registration passed: {regStatus}");
                                }

                                OnSilentLoginSucceeded(result);
                                AccountCenterManager.Instance.NotifyLoginSuccess(loginResult.Data.UserInfo, permissions, loginResult.Data.AccessToken);
                                return result;
                            }
                            else
                            {
                                // A non-200 response or missing token is reported to the host as
                                // an invalid e-mail result, carrying only the e-mail that was
                                // tried.
                                OnSilentLoginFailed();
                                AccountCenterManager.Instance.Logger.Warn("Silent login external account fallback path failed.");
                                AccountCenterManager.Instance.NotifyLoginFailed(
                                    RegisterResultCode.REGISTER_RESULT_EMAI_LINVALID,
                                    new UserInfo { Email = externalInfo.Email },
                                    "External account fallback login failed");
                                return new SilentLoginResult { Success = false, Error = "External account fallback login failed" };
                            }
                        }
                        catch (Exception ext_ex) when (!(ext_ex is OperationCanceledException))
                        {
                            OnSilentLoginFailed();
                            AccountCenterManager.Instance.Logger.Warn("Silent login external account fallback path threw an exception: " + ext_ex.Message);

                            // The exception is mapped to a result code so the host can tell, for
                            // example, a network failure from a rejected account.
                            var classified = AccountCenterManager.ClassifyExternalAccountException(ext_ex);
                            AccountCenterManager.Instance.NotifyLoginFailed(
                                classified,
                                new UserInfo { Email = externalInfo.Email },
                                "External account fallback login failed: " + ext_ex.Message);

                            return new SilentLoginResult { Success = false, Error = "External account fallback login failed: " + ext_ex.Message };
                        }
                    }
                }

                // 4. No usable account: report failure and notify callers that the user must sign in manually.
                OnSilentLoginFailed();
                AccountCenterManager.Instance.Logger.Warn("Silent login completed without a usable local or external account.");
                // externalInfo may be null here, so the reported user info can carry a null
                // e-mail.
                AccountCenterManager.Instance.NotifyLoginFailed(
                    RegisterResultCode.REGISTER_RESULT_NO_VALID_ACCOUNT,
                    new UserInfo { Email = externalInfo?.Email },
                    "No valid local cache or external account info");
                return new SilentLoginResult
                {
                    Success = false,
                    Error = "No valid local cache or external account info"
                };
            }
            catch (OperationCanceledException)
            {
                // Rethrowing keeps cancellation out of the generic handler below, so a cancelled
                // start neither clears the cache nor reports a login failure.
                throw; // Never swallow cancellation; propagate it to caller.
            }
            catch (Exception ex)
            {
                // As in the credential path, the cache survives network errors and is cleared for
                // every other unexpected exception.
                if (!IsNetworkError(ex))
                {
                    await _localCacheService.ClearTokenCacheAsync(cancellationToken).ConfigureAwait(false);
                }
                OnSilentLoginFailed();
                AccountCenterManager.Instance.Logger.Error("Silent login failed unexpectedly.", ex);
                AccountCenterManager.Instance.NotifyLoginFailed(
                    AccountCenterManager.ClassifyException(ex),
                    null,
                    ex.Message);
                return new SilentLoginResult { Success = false, Error = ex.Message };
            }
        }

        /// <summary>
        /// Fired when silent login succeeds.
        /// </summary>
        public event EventHandler<SilentLoginEventArgs> SilentLoginSucceeded;

        /// <summary>
        /// Fired when silent login fails or falls back to an empty result.
        /// </summary>
        public event EventHandler SilentLoginFailed;

        /// <summary>
        /// Raises the silent login success event.
        /// </summary>
        /// <param name="result">The silent login result.</param>
        protected virtual void OnSilentLoginSucceeded(SilentLoginResult result)
        {
            // Handlers run on the thread that resumed after the awaits, which, because of
            // ConfigureAwait(false), may not be the UI thread.
            SilentLoginSucceeded?.Invoke(this, new SilentLoginEventArgs
            {
                UserInfo = result.UserInfo,
                Permissions = result.Permissions
            });
        }

        /// <summary>
        /// Raises the silent login failure event.
        /// </summary>
        protected virtual void OnSilentLoginFailed()
        {
            SilentLoginFailed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Notifies peer processes about forced logout state before clearing local token cache.
        /// This signal causes other processes to invalidate cached login state, preventing stale logged-in UI after limit exceed.
        /// </summary>
        private async Task ClearTokenCacheWithSharedLogoutSignalAsync(string logoutReason, CancellationToken cancellationToken)
        {
            // The signal is written before the cache is cleared, so other running instances hear
            // of the forced logout even if clearing fails. If writing the signal throws, the cache
            // is not cleared and the exception reaches the caller's catch.
            await _localCacheService.WriteSharedLogoutSignalAsync(logoutReason, cancellationToken).ConfigureAwait(false);
            await _localCacheService.ClearTokenCacheAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Registers the device during silent login and returns the registration status.
        /// Behavior:
        /// - 200 = success, return Success.
        /// - 401558 (REGISTRANT_PC_OUT_OF_LIMIT) = device limit exceeded, return PcLimitExceeded.
        /// - 401524 (REGISTER_TOKEN_EXPIRED) = registration code expired, return PcLimitExceeded.
        /// - Null response = return Failed.
        /// - Other codes = log warning, return Success (non-blocking).
        /// - Network/other exceptions = log warning, return Success (non-blocking).
        /// </summary>
        private async Task<DeviceRegisterStatus> RegisterDeviceForSilentLoginAsync(
            string accessToken,
            CancellationToken cancellationToken)
        {
            try
            {
                var deviceType = 1;
                var mainProductPid = GetMainProductPid();
                var deviceName = System.Environment.MachineName;

                AccountCenterManager.Instance.Logger.Debug($"[DeviceReg] Silent login device registration request: pid={mainProductPid}, deviceType={deviceType}, deviceName={deviceName}");

                var regResult = await _accountService.RegisterDeviceAsync(
                    accessToken, mainProductPid, deviceType, null, deviceName, "", cancellationToken).ConfigureAwait(false);

                if (regResult == null)
                {
                    AccountCenterManager.Instance.Logger.Warn("[DeviceReg] Silent login device registration returned null response.");
                    return DeviceRegisterStatus.Failed;
                }

                AccountCenterManager.Instance.Logger.Debug($"[DeviceReg] Silent login device registration response: code={regResult.Code}, message={regResult.Message}");

                if (regResult.Code == 200)
                {
                    return DeviceRegisterStatus.Success;
                }

                // 401558 = REGISTRANT_PC_OUT_OF_LIMIT (PC device limit reached)
                // 401524 = REGISTER_TOKEN_EXPIRED (registration code expired)
                // Both mean the user's temporary registration is invalid, so treat both as PC-limit style failures for cleanup.
                if (regResult.Code == 401558
                    || regResult.Code == 401524)
                {
                    return DeviceRegisterStatus.PcLimitExceeded;
                }

                // Any code other than 200, 401558 or 401524 is logged and treated as success.
                AccountCenterManager.Instance.Logger.Warn($"[DeviceReg] Silent login device registration returned unexpected code: {regResult.Code}, message: {regResult.Message}");
                // Unexpected code: log warning but do not block login (non-blocking policy).
                return DeviceRegisterStatus.Success;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // On network or other exceptions, log only and do not block the login flow (non-blocking policy).
                AccountCenterManager.Instance.Logger.Warn("[DeviceReg] Silent login device registration failed (non-blocking): " + ex.GetType().Name + ", " + ex.Message);
                // Every non-cancellation exception reports Success, so an unreachable registration
                // server never blocks an otherwise valid login.
                return DeviceRegisterStatus.Success;                
            }
        }

        /// <summary>
        /// Maps the silent login result to the Label2 value of the login result event.
        /// <list type="bullet">
        ///   <item><description>Success: Login_Succ_NeedUp or Login_Succ_NoUp, depending on the upgrade status.</description></item>
        ///   <item><description>Failure whose error mentions a missing user or invalid e-mail: Login_Fail_NoUser.</description></item>
        ///   <item><description>Failure whose error mentions an upgrade: Login_Fail_UpErr.</description></item>
        ///   <item><description>Any other failure: Login_Fail_Normal.</description></item>
        /// </list>
        /// </summary>
        /// <param name="result">The final silent login result; null is treated as Login_Fail_Normal.</param>
        /// <returns>The Label2 value.</returns>
        private static string BuildAutoLoginLabel2(SilentLoginResult result)
        {
            if (result == null)
            {
                return "Login_Fail_Normal";
            }

            if (result.Success)
            {
                return result.NeedsUpgrade
                    ? "Login_Succ_NeedUp"
                    : "Login_Succ_NoUp";
            }

            // Matching is case-insensitive because the error text is lowercased first. A null
            // error becomes empty and maps to Login_Fail_Normal.
            var err = (result.Error ?? String.Empty).ToLowerInvariant();
            // Error texts are matched by substring, so changing any Error message in this class
            // can move it to a different label.
            if (err.Contains("no user") || err.Contains("not found") || err.Contains("emai_linvalid"))
            {
                return "Login_Fail_NoUser";
            }
            if (err.Contains("upgrade"))
            {
                return "Login_Fail_UpErr";
            }
            return "Login_Fail_Normal";
        }

    }
}
