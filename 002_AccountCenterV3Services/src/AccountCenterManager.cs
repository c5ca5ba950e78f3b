/*
 * Process-wide singleton that the host initialises and then queries. Init stops the previous run's
 * pipe and signals its background tasks, loads the config, resolves the main product PID, and
 * starts a polling loop for the shared sign-in cache and a silent login, both tied to one
 * cancellation source. Every sign-in change goes through ApplyLoginState, which updates the shared
 * session coordinator before raising host events; exceptions from handlers are logged, not
 * propagated. Two one-shot pending contexts behind one lock carry silent-login findings to the
 * sign-in window. The static helpers translate server codes and exceptions into RegisterResultCode
 * values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using AccountCenterV3.Models;
using AccountCenterV3.Services.Clients;
using AccountCenterV3.Services.Exceptions;
using AccountCenterV3.Services.Helpers;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Services.IPC;
using AccountCenterV3.Services.Models;
using AccountCenterV3.Services.Services;
using AccountCenterV3.Utils.Config;
using AccountCenterV3.Views.UserControls;

namespace AccountCenterV3.Services
{
    /// <summary>
    /// 账号中心入口（单例）：宿主调用 Init 后，SDK 的窗口与服务通过它取得日志、语言、主产品 PID、
    /// 登录态与权益，并把登录结果、GA 埋点与外链请求作为事件交给宿主。
    /// </summary>
    public sealed class AccountCenterManager
    {
        /// <summary>
        /// Lazy builds the instance once, thread-safely, on the first access of Instance.
        /// </summary>
        private static readonly Lazy<AccountCenterManager> LazyInstance = new Lazy<AccountCenterManager>(() => new AccountCenterManager());

        private readonly AccountSessionCoordinator _session = new AccountSessionCoordinator();
        /// <summary>
        /// Guards both pending fields below; RunSilentLoginAsync and NotifyLoginFailed set them,
        /// and each TryConsume method reads and clears its own field.
        /// </summary>
        private readonly object _pendingLock = new object();
        /// <summary>
        /// Replaced in Init with an integration that carries the host's external-account callback.
        /// </summary>
        private NullIntegration _integration = NullIntegration.Instance;
        /// <summary>
        /// Null until SetCurrentCultureInfo is called; until then GetCurrentCultureInfo returns the
        /// current UI culture.
        /// </summary>
        private CultureInfo _currentCulture;
        /// <summary>
        /// Its token goes to the polling loop and silent login that one Init call started, and the
        /// next Init cancels it.
        /// </summary>
        private CancellationTokenSource _backgroundCancellation;
        private PendingSilentUpgradeContext _pendingSilentUpgrade;
        private string _pendingSilentAccountExistsEmail;

        private AccountCenterManager()
        {
            // A logger exists before Init, so members that log work even if Init was never called.
            Logger = new DefaultLogger();
        }

        public static AccountCenterManager Instance => LazyInstance.Value;

        public ILogger Logger { get; private set; }

        /// <summary>
        /// Null until Init receives a ProductInfoMapping.
        /// </summary>
        public IProductInfoResolver ProductInfoResolver { get; private set; }

        /// <summary>
        /// The pipe started by Init when ProductPid is above zero; null otherwise.
        /// </summary>
        public IIpcService IpcService { get; private set; }

        /// <summary>
        /// The silent login started by Init; true when it signed in.
        /// </summary>
        internal Task<bool> SilentLoginTask { get; private set; }

        public event EventHandler<LoginStateChangedEventArgs> OnLoginStateChanged;

        public event EventHandler<CultureInfoChangedEventArgs> OnCultureInfoChanged;

        public event EventHandler<UserEntitlementsChangedEventArgs> OnUserEntitlementsChanged;

        public event EventHandler<GaNotifyEventArgs> OnGaNotify;

        public event EventHandler<ExternalLinkRequestEventArgs> OnExternalLinkRequest;

        /// <summary>
        /// Loads the config, applies the host's product section and mapping, then starts the silent
        /// login, the shared sign-in polling and, when ProductPid is above zero, the named pipe.
        /// Calling it again stops what the previous call started.
        /// </summary>
        public void Init(AccountCenterInitializationOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            // The previous run is signalled and its pipe stopped before any of its state is
            // replaced.
            _backgroundCancellation?.Cancel();
            IpcService?.StopListening();

            Logger = options.Logger ?? new DefaultLogger();
            _integration = new NullIntegration(Logger, options.RequestExternalAccountInfo);
            // Order matters: the config and product section must be in place before the resolver
            // is built, and the PID update uses the new resolver. A null mapping leads to
            // SetRuntimeMainProductPid(null).
            ConfigManager.LoadConfig(options.ConfigPath);
            ConfigManager.SetRuntimeProductConfig(options.ProductConfigSection);
            ProductInfoResolver = options.ProductInfoMapping == null ? null : new ExternalProductInfoResolver(options.ProductInfoMapping);
            UpdateRuntimeMainProductPid();

            // A fresh source for each call; the lambdas below capture this local, not the field,
            // so they keep this run's token even after a later Init replaces the field.
            var cancellation = new CancellationTokenSource();
            _backgroundCancellation = cancellation;

            // Cleared first, so the property is null whenever ProductPid is not above zero, even
            // if an earlier Init started a pipe.
            IpcService = null;
            if (ConfigManager.Instance.ProductPid > 0)
            {
                var ipcService = new NamedPipeIpcService();
                ipcService.StartListening();
                IpcService = ipcService;
            }

            // Logger is passed as a delegate, so the coordinator reads the current logger at each
            // call instead of the one present now.
            var sharedLoginCoordinator = new AccountSharedLoginStateCoordinator(
                _session, () => Logger, GetUserEntitlements, TrySharedLoginAsync, NotifyLoginFailed);
            // Runs on the thread pool without being kept; only the token ties it to this Init.
            Task.Run(() => sharedLoginCoordinator.PollLoopAsync(cancellation.Token));

            // The task is kept so callers can await whether the start-up login signed in;
            // exceptions inside RunSilentLoginAsync's try block turn into false.
            SilentLoginTask = Task.Run(() => RunSilentLoginAsync(cancellation.Token));
            Logger.Info("Account center initialized.");
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            return _currentCulture ?? CultureInfo.CurrentUICulture;
        }

        /// <summary>
        /// Switches the SDK language; the main product PID follows the host mapping of the new culture.
        /// </summary>
        public void SetCurrentCultureInfo(CultureInfo cultureInfo)
        {
            // The PID is recomputed before the event is raised, so handlers that call
            // GetMainProductPid already see the updated value.
            _currentCulture = cultureInfo;
            UpdateRuntimeMainProductPid();
            Raise(OnCultureInfoChanged, new CultureInfoChangedEventArgs(GetCurrentCultureInfo()));
        }

        /// <summary>
        /// The host mapping's PID for the current culture, else the config's ProductPid.
        /// </summary>
        public int GetMainProductPid()
        {
            return ConfigManager.GetRuntimeMainProductPid() ?? ConfigManager.Instance.ProductPid;
        }

        public bool IsLoggedIn()
        {
            return _session.IsLoggedIn();
        }

        public UserEntitlementsSnapshot GetUserEntitlements()
        {
            return _session.GetSnapshot();
        }

        public ExternalAccountInfo GetExternalAccountInfo()
        {
            return _integration.ResolveExternalAccountInfo();
        }

        public void SafeFireGaEvent(string category, string action, Dictionary<string, string> labels = null)
        {
            Raise(OnGaNotify, new GaNotifyEventArgs { Category = category, Action = action, Labels = labels });
        }

        public void NotifyExternalLinkRequest(string dccKey, string defaultUrl, string trackingCode, string source,
            IDictionary<string, string> metadata = null)
        {
            Raise(OnExternalLinkRequest, new ExternalLinkRequestEventArgs
            {
                DccKey = dccKey,
                DefaultUrl = defaultUrl,
                TrackingCode = trackingCode,
                Source = source,
                Metadata = metadata
            });
        }

        public void NotifyLoginSuccess(UserInfo userInfo, UserPermissions[] permissions, string accessToken)
        {
            SyncLoginState(RegisterResultCode.REGISTER_RESULT_SUCCESS, userInfo, permissions, accessToken);
        }

        /// <summary>
        /// Signs the session out. An existing account met during the silent login at start is kept
        /// for the sign-in window to show.
        /// </summary>
        public void NotifyLoginFailed(RegisterResultCode resultCode, UserInfo userInfo, string debugReason)
        {
            // Only an account-exists result during the start-up silent login with a non-blank
            // email is kept. The sign-in window takes it once through
            // TryConsumePendingSilentAccountExistsContext. A second such result overwrites an
            // earlier email that has not been taken yet.
            Logger.Warn($"Login failed: {resultCode}, {debugReason}");
            if (resultCode == RegisterResultCode.REGISTER_RESULT_ACCOUNT_EXISTS
                && _session.GetSessionStateSnapshot().SilentLoginBootstrapInProgress
                && !string.IsNullOrWhiteSpace(userInfo?.Email))
            {
                lock (_pendingLock)
                {
                    _pendingSilentAccountExistsEmail = userInfo.Email;
                }
            }

            // The session is signed out in every case, with no permissions and no token.
            SyncLoginState(resultCode, userInfo, null, null);
        }

        /// <summary>
        /// Success signs the session in with the given user, permissions and token; any other code
        /// signs it out. Both raise OnLoginStateChanged; a sign-in also raises OnUserEntitlementsChanged.
        /// </summary>
        public void SyncLoginState(RegisterResultCode resultCode, UserInfo userInfo, UserPermissions[] permissions, string accessToken)
        {
            // Callers don't choose the source: changes made while the silent login runs are tagged
            // SilentLogin, and all others are tagged Interactive. Shared-cache sign-ins skip this
            // and call ApplyLoginState directly.
            var source = _session.GetSessionStateSnapshot().SilentLoginBootstrapInProgress
                ? AccountLoginSource.SilentLogin
                : AccountLoginSource.Interactive;
            ApplyLoginState(resultCode, userInfo, permissions, accessToken, source);
        }

        public bool TryConsumePendingSilentUpgradeContext(out string email, out string accessToken, out int pid)
        {
            // Read and clear under the lock make the context one-shot: of two concurrent callers
            // only one gets true. On false the outputs are null, null and 0.
            lock (_pendingLock)
            {
                var pending = _pendingSilentUpgrade;
                _pendingSilentUpgrade = null;
                email = pending?.Email;
                accessToken = pending?.AccessToken;
                pid = pending?.Pid ?? 0;
                return pending != null;
            }
        }

        public bool TryConsumePendingSilentAccountExistsContext(out string email)
        {
            // Same one-shot read and clear as the upgrade context; after a true result, the next
            // call returns false with a null email.
            lock (_pendingLock)
            {
                email = _pendingSilentAccountExistsEmail;
                _pendingSilentAccountExistsEmail = null;
                return email != null;
            }
        }

        /// <summary>
        /// Permissions of each configured sub-product for the signed-in account.
        /// </summary>
        public Task<SubProductPermissionsQueryResult> QuerySubProductPermissionsAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // A new service for each call; the resolver and logger are passed as delegates, so it
            // reads their current values.
            return new SubProductPermissionsService(_session, () => ProductInfoResolver, GetCurrentCultureInfo, CreateAccountService, () => Logger)
                .GetAsync(cancellationToken);
        }

        /// <summary>
        /// Entitlements of the embedded sub-products of the main product for the signed-in account,
        /// matched to the sub-product keys by their entitlement product codes.
        /// </summary>
        public async Task<SubProductEntitlementsQueryResult> QuerySubProductEntitlementsAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var culture = GetCurrentCultureInfo();
            // The request parameters are filled in before any check, so even an early return tells
            // the caller what was asked for. BrandId is 0 when the config has no product section.
            var result = new SubProductEntitlementsQueryResult
            {
                MainPid = GetMainProductPid(),
                BrandId = ConfigManager.Instance.Product?.BrandId ?? 0,
                CultureName = culture?.Name ?? string.Empty,
                QueriedAtUnixSeconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };

            // Checks run in this order: no code resolver (a null ProductInfoResolver or one not
            // implementing the interface), then not logged in, then no keys.
            var codeResolver = ProductInfoResolver as ISubProductEntitlementCodeResolver;
            // The snapshot is taken before the request so that its token can be compared with the
            // session's token afterwards.
            var session = _session.GetSnapshot();
            var subProductKeys = codeResolver?.GetSubProductKeys();
            if (codeResolver == null)
            {
                result.Status = SubProductEntitlementsQueryStatus.NotInitialized;
                return result;
            }

            // Needs both the logged-in flag and a non-blank token from the snapshot taken above.
            if (!_session.IsLoggedIn() || string.IsNullOrWhiteSpace(session.AccessToken))
            {
                result.Status = SubProductEntitlementsQueryStatus.NotLoggedIn;
                return result;
            }

            if (subProductKeys == null || subProductKeys.Count == 0)
            {
                result.Status = SubProductEntitlementsQueryStatus.NoSubProductsConfigured;
                return result;
            }

            EmbeddedSubProductEntitlementsApiResponse response;
            try
            {
                // Cancellation is rethrown to the caller; any other failure, such as a network
                // error, is logged and becomes RequestFailed.
                IEmbeddedSubProductEntitlementsApiClient apiClient = new EmbeddedSubProductEntitlementsApiClient(new ApiClient(), ConfigManager.Instance.ApiBaseUrl);
                response = await apiClient.GetAsync(session.AccessToken, result.MainPid, result.BrandId, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Warn("Sub-product entitlements request failed: " + ex.Message);
                result.Status = SubProductEntitlementsQueryStatus.RequestFailed;
                return result;
            }

            // If the session's token changed while the request ran, for example through a sign-out
            // or a new sign-in, the answer belongs to another session and is dropped. Tokens are
            // compared exactly.
            if (!string.Equals(session.AccessToken, _session.GetSnapshot().AccessToken, StringComparison.Ordinal))
            {
                result.Status = SubProductEntitlementsQueryStatus.SessionChanged;
                return result;
            }

            // A null response, or code 200 with no data, is invalid; any other code is judged
            // below even when it comes without data.
            if (response == null || (response.Code == 200 && response.Data == null))
            {
                result.Status = SubProductEntitlementsQueryStatus.ResponseInvalid;
                return result;
            }

            if (response.Code != 200)
            {
                // 429 means rate limiting; every other non-200 code counts as a business
                // rejection.
                result.Status = response.Code == 429 ? SubProductEntitlementsQueryStatus.RateLimited : SubProductEntitlementsQueryStatus.BusinessRejected;
                return result;
            }

            // The server must echo the main PID and brand id that were sent; otherwise the
            // entitlements don't belong to this configuration.
            if (response.Data.MainPid != result.MainPid || response.Data.BrandId != result.BrandId)
            {
                result.Status = SubProductEntitlementsQueryStatus.ConfigurationMismatch;
                return result;
            }

            result.SnapshotAtUnixSeconds = response.Data.SnapshotAt;
            result.SnapshotVersion = response.Data.SnapshotVersion;
            // A missing list counts as empty, so every configured key ends up Unavailable instead
            // of throwing.
            var entitlements = response.Data.Entitlements ?? new List<EmbeddedSubProductEntitlementApiItem>();
            // Blank keys are skipped and produce no item.
            foreach (var subProductKey in subProductKeys.Where(key => !string.IsNullOrWhiteSpace(key)))
            {
                // A blank product code gives NotConfigured. Otherwise the first entitlement whose
                // code matches case-insensitively is used: no match gives Unavailable and leaves
                // the numeric fields null, and a match gives Succeeded and copies its values.
                var productCode = codeResolver.GetSubProductEntitlementProductCode(subProductKey);
                var entitlement = string.IsNullOrWhiteSpace(productCode)
                    ? null
                    : entitlements.FirstOrDefault(item => item != null && string.Equals(item.SubProductCode, productCode, StringComparison.OrdinalIgnoreCase));
                result.Items.Add(new SubProductEntitlementItem
                {
                    SubProductKey = subProductKey,
                    EntitlementProductCode = productCode,
                    Status = string.IsNullOrWhiteSpace(productCode)
                        ? SubProductEntitlementStatus.NotConfigured
                        : entitlement == null ? SubProductEntitlementStatus.Unavailable : SubProductEntitlementStatus.Succeeded,
                    HasValidEntitlement = entitlement?.HasValidEntitlement,
                    ExpireTime = entitlement?.ExpireTime,
                    Pcs = entitlement?.Pcs,
                    TotalPcs = entitlement?.TotalPcs,
                    Devices = entitlement?.Devices,
                    TotalDevices = entitlement?.TotalDevices,
                    Coins = entitlement?.Coins,
                    TotalCoins = entitlement?.TotalCoins
                });
            }

            // Example: with keys A and B where only A matched, the status is PartialFailure. If
            // every key was blank, Items is empty, All returns true, and the status is Succeeded.
            result.Status = result.Items.All(item => item.Status == SubProductEntitlementStatus.Succeeded)
                ? SubProductEntitlementsQueryStatus.Succeeded
                : SubProductEntitlementsQueryStatus.PartialFailure;
            return result;
        }

        /// <summary>
        /// Shows the PC or device limit message (server codes 401524 / 401525).
        /// </summary>
        public void ShowDeviceLimitExceededDialog(DeviceRegisterStatus status)
        {
            // Any status other than DeviceLimitExceeded shows the PC-limit text.
            var messageKey = status == DeviceRegisterStatus.DeviceLimitExceeded ? "Error_401525" : "Error_401524";
            ShowDialog(new CustomDialogOptions
            {
                MessageResourceKey = messageKey,
                Buttons = CustomDialogButtons.Ok,
                Icon = CustomDialogIcon.Warning
            });
        }

        /// <summary>
        /// Shows the expired registration code message (server code 401523); true when the user
        /// confirms, which leads to the password reset page.
        /// </summary>
        public bool ShowRegistrationCodeExpiredDialog()
        {
            return ShowDialog(new CustomDialogOptions
            {
                MessageResourceKey = "Error_401523",
                Buttons = CustomDialogButtons.OkCancel,
                Icon = CustomDialogIcon.Warning
            });
        }

        /// <summary>
        /// A permission is valid while its expiry (Unix seconds) lies ahead; 0 means it never expires.
        /// </summary>
        public static bool IsPermissionValid(UserPermissions permission)
        {
            if (permission == null)
            {
                return false;
            }

            // Example: an ExpireTime of 100 lies in 1970 and is invalid, while 0 counts as valid
            // at any time.
            return permission.ExpireTime == 0 || permission.ExpireTime > DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// Maps an account server code to the result code reported to the host.
        /// </summary>
        public static RegisterResultCode MapApiErrorCodeToRegisterResultCode(int code)
        {
            // The listed server codes map directly; all other codes fall through to the range
            // checks below.
            switch (code)
            {
                case 200:
                    return RegisterResultCode.REGISTER_RESULT_SUCCESS;
                case 401401:
                case 401405:
                case 401510:
                case 401511:
                    return RegisterResultCode.REGISTER_RESULT_EMAI_LINVALID;
                case 401520:
                    return RegisterResultCode.REGISTER_RESULT_CODE_INVALID;
                case 401523:
                    return RegisterResultCode.REGISTER_RESULT_EXPIRE;
                case 401524:
                case 401558:
                    return RegisterResultCode.REGISTER_RESULT_PC_LIMITED;
                case 401525:
                    return RegisterResultCode.REGISTER_RESULT_DEVICE_LIMITED;
                case 401522:
                    return RegisterResultCode.REGISTER_RESULT_BLACKLIST;
                case 401400:
                case 401412:
                case 401562:
                    return RegisterResultCode.REGISTER_RESULT_ACCOUNT_EXISTS;
                case 401534:
                    return RegisterResultCode.REGISTER_RESULT_TOO_FREQUENT;
                case 408:
                case 401801:
                    return RegisterResultCode.REGISTER_RESULT_TIMEOUT;
            }

            // Zero or negative codes mean no network; for example, 503 maps to SERVER_ERROR and
            // 404 to UNKNOWN.
            if (code <= 0)
            {
                return RegisterResultCode.REGISTER_RESULT_NO_NETWORK;
            }

            return code >= 500 && code < 600
                ? RegisterResultCode.REGISTER_RESULT_SERVER_ERROR
                : RegisterResultCode.REGISTER_RESULT_UNKNOWN;
        }

        /// <summary>
        /// Maps an exception of the SDK's own sign-in to a result code.
        /// </summary>
        public static RegisterResultCode ClassifyException(Exception exception)
        {
            if (exception is AccountCenterException accountCenterException)
            {
                // The error code of an account center exception goes through the same server-code
                // table.
                return MapApiErrorCodeToRegisterResultCode(accountCenterException.ErrorCode);
            }

            // Order matters: TaskCanceledException derives from OperationCanceledException, so it
            // is tested first and counts as a timeout, not as a user cancel.
            if (exception is TimeoutException || exception is TaskCanceledException)
            {
                return RegisterResultCode.REGISTER_RESULT_TIMEOUT;
            }

            if (exception is OperationCanceledException)
            {
                return RegisterResultCode.REGISTER_RESULT_USER_CANCELLED;
            }

            if (IsNetworkException(exception))
            {
                return RegisterResultCode.REGISTER_RESULT_NO_NETWORK;
            }

            // ArgumentNullException and other ArgumentException subclasses become PARAM_INVALID.
            return exception is ArgumentException
                ? RegisterResultCode.REGISTER_RESULT_PARAM_INVALID
                : RegisterResultCode.REGISTER_RESULT_UNKNOWN;
        }

        /// <summary>
        /// Like ClassifyException, but failures of the host-supplied account are reported as
        /// external network or service errors.
        /// </summary>
        public static RegisterResultCode ClassifyExternalAccountException(Exception exception)
        {
            // Example: a SocketException becomes EXTERNAL_NETWORK_ERROR, an ArgumentException
            // becomes EXTERNAL_SERVICE_ERROR, and a TimeoutException stays TIMEOUT.
            var resultCode = ClassifyException(exception);
            if (resultCode == RegisterResultCode.REGISTER_RESULT_NO_NETWORK)
            {
                return RegisterResultCode.REGISTER_RESULT_EXTERNAL_NETWORK_ERROR;
            }

            return resultCode == RegisterResultCode.REGISTER_RESULT_UNKNOWN || resultCode == RegisterResultCode.REGISTER_RESULT_PARAM_INVALID
                ? RegisterResultCode.REGISTER_RESULT_EXTERNAL_SERVICE_ERROR
                : resultCode;
        }

        private static bool IsNetworkException(Exception exception)
        {
            // Only the exception's own type is checked; an inner exception wrapped in another type
            // is not inspected.
            return exception is HttpRequestException || exception is SocketException || exception is WebException;
        }

        private AccountService CreateAccountService()
        {
            // Each call builds a new service with its own ApiClient.
            return new AccountService(new ApiClient(), null, Logger);
        }

        private void UpdateRuntimeMainProductPid()
        {
            // An InvalidOperationException from the resolver is logged and treated like having no
            // resolver, so null is stored. Other exception types propagate to the caller, such as
            // Init or SetCurrentCultureInfo.
            int? pid = null;
            try
            {
                pid = ProductInfoResolver?.GetMainProductPid();
            }
            catch (InvalidOperationException ex)
            {
                Logger.Warn("Main product PID is not mapped: " + ex.Message);
            }

            ConfigManager.SetRuntimeMainProductPid(pid);
        }

        private void ApplyLoginState(RegisterResultCode resultCode, UserInfo userInfo, UserPermissions[] permissions, string accessToken, AccountLoginSource source)
        {
            // The session is updated before the events are raised, so handlers that call
            // IsLoggedIn or GetUserEntitlements see the new state; any code other than success
            // signs out.
            var isLoggedIn = resultCode == RegisterResultCode.REGISTER_RESULT_SUCCESS;
            _session.SetLoginState(isLoggedIn, userInfo, permissions, accessToken, source);
            Raise(OnLoginStateChanged, new LoginStateChangedEventArgs { ResultCode = resultCode, UserInfo = userInfo, UserPermissions = permissions });
            if (isLoggedIn)
            {
                Raise(OnUserEntitlementsChanged, new UserEntitlementsChangedEventArgs { UserInfo = userInfo, UserPermissions = permissions, ChangeSource = "Login" });
            }
        }

        private async Task<bool> RunSilentLoginAsync(CancellationToken cancellationToken)
        {
            // Set before the try so that login results reported during the silent login are tagged
            // SilentLogin; the finally block clears the flag even when the login fails.
            _session.SetSilentLoginBootstrapInProgress(true);
            try
            {
                var silentLoginService = new SilentLoginService(new LocalCacheService(), CreateAccountService());
                var result = await silentLoginService.ExecuteSilentLoginAsync(cancellationToken).ConfigureAwait(false);
                // An upgrade context is stored only for a successful login that needs an upgrade;
                // the token is whatever the session holds at this moment.
                if (result != null && result.Success && result.NeedsUpgrade)
                {
                    lock (_pendingLock)
                    {
                        _pendingSilentUpgrade = new PendingSilentUpgradeContext
                        {
                            Email = result.UserInfo?.Email,
                            AccessToken = _session.GetSnapshot().AccessToken,
                            Pid = GetMainProductPid()
                        };
                    }
                }

                return result != null && result.Success;
            }
            catch (Exception ex)
            {
                // Any failure, cancellation included, is logged and reported as false.
                Logger.Error("Silent login did not complete.", ex);
                return false;
            }
            finally
            {
                _session.SetSilentLoginBootstrapInProgress(false);
            }
        }

        /// <summary>
        /// Adopts a sign-in that another product of the brand wrote into the shared cache.
        /// </summary>
        private async Task<bool> TrySharedLoginAsync(CancellationToken cancellationToken)
        {
            var localCacheService = new LocalCacheService();
            // The cache is read fresh. The session changes only if the prepared cache is written
            // successfully; otherwise false is returned and the session is left as it was.
            var snapshot = SharedLoginSnapshot.FromTokenCache(await localCacheService.ReadTokenCacheFreshAsync(cancellationToken).ConfigureAwait(false));
            var brandId = ConfigManager.Instance.Product?.BrandId ?? 0;
            var syncService = new SharedLoginSyncService(localCacheService, CreateAccountService(), GetMainProductPid,
                () => brandId > 0 ? (int?)brandId : null, () => Logger);
            var preparation = await syncService.PrepareSharedLoginAsync(snapshot, cancellationToken).ConfigureAwait(false);
            if (!await syncService.TryWritePreparedCacheAsync(snapshot, preparation, cancellationToken).ConfigureAwait(false))
            {
                return false;
            }

            ApplyLoginState(RegisterResultCode.REGISTER_RESULT_SUCCESS, preparation.UserInfo, preparation.Permissions,
                preparation.CacheData.AccessToken, AccountLoginSource.SharedLogin);
            return true;
        }

        private bool ShowDialog(CustomDialogOptions options)
        {
            // Dialogs need the WPF UI thread. Without an application nothing is shown and false is
            // returned; from another thread the call blocks in Dispatcher.Invoke until Show
            // returns.
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                Logger.Warn("No WPF application; dialog not shown: " + options.MessageResourceKey);
                return false;
            }

            return dispatcher.CheckAccess() ? CustomDialog.Show(options) : dispatcher.Invoke(() => CustomDialog.Show(options));
        }

        private void Raise<TEventArgs>(EventHandler<TEventArgs> handler, TEventArgs args) where TEventArgs : EventArgs
        {
            // A handler that throws is logged and swallowed so the SDK's own flow continues;
            // subscribers after the throwing one are not invoked.
            try
            {
                handler?.Invoke(this, args);
            }
            catch (Exception ex)
            {
                Logger.Error("A host handler of an account center event failed.", ex);
            }
        }

        /// <summary>
        /// Holds the silent-login upgrade data until TryConsumePendingSilentUpgradeContext takes
        /// it.
        /// </summary>
        private sealed class PendingSilentUpgradeContext
        {
            public string Email { get; set; }

            public string AccessToken { get; set; }

            public int Pid { get; set; }
        }
    }
}
