/*
 * Shows the outcome of an account upgrade. The constructor starts the upgrade request without
 * awaiting it. A successful response fills InitialPassword and a private verify token, which
 * enable the Copy and ResetPassword commands. After success, a second background task saves the
 * token and password to the local cache and syncs the account center's login state. The other
 * commands navigate through the MainViewModel to the password reset, login success or help pages.
 * A language-change handler registered in the constructor keeps ProductName current, and Dispose
 * removes it.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AccountCenterV3.Models;
using AccountCenterV3.Services;
using AccountCenterV3.Services.Services;
using AccountCenterV3.Utils.Config;
using AccountCenterV3.Utils.Helpers;
using AccountCenterV3.Views.Helpers;
using AccountCenterV3.Views.Languages;

namespace AccountCenterV3.Views.ViewModels
{
    /// <summary>
    /// 升级成功后进入的页面，并自动调用升级接口获取初始密码。
    /// </summary>
    public class UpgradeSuccessViewModel : BaseViewModel
    {
        private readonly MainViewModel _mainViewModel;
        private readonly AccountService _accountService;
        private readonly string _accessToken;
        private readonly int _pid;

        private string _accountText;
        private string _initialPassword;
        /// <summary>
        /// Stays null until the upgrade succeeds with a token, and gates ResetPasswordCommand, just
        /// as _initialPassword gates CopyCommand.
        /// </summary>
        private string _verifyToken;

        public UpgradeSuccessViewModel(MainViewModel mainViewModel, string email, string accessToken, int pid, AccountService accountService = null)
        {
            _mainViewModel = mainViewModel;
            _accountText = email;
            _accessToken = accessToken;
            _pid = pid;

            // A service can be passed in. Otherwise one is built with a new ApiClient and the
            // shared logger, which needs AccountCenterManager.Instance to be set.
            _accountService = accountService ?? new AccountService(new Services.Clients.ApiClient(), null, AccountCenterManager.Instance.Logger);

            // The predicates read the fields each time they are queried. ExecuteUpgradeAsync calls
            // RaiseCanExecuteChanged after filling the fields, so bound buttons re-check them.
            ResetPasswordCommand = new RelayCommand(ExecuteResetPassword, () => !string.IsNullOrEmpty(_verifyToken));
            CopyCommand = new RelayCommand(ExecuteCopy, () => !string.IsNullOrEmpty(_initialPassword));
            BackCommand = new RelayCommand(ExecuteBack);
            HelpCommand = new RelayCommand(ExecuteHelp);

            // Registered here and removed in Dispose. Until then, LanguageManager keeps calling
            // this instance on every language change.
            LanguageManager.AddLanguageChangedHandler(OnLanguageChanged);

            // 自动执行升级请求
            _ = ExecuteUpgradeAsync();
        }

        /// <summary>
        /// ProductName is recomputed on each read, so raising its change notification is enough for
        /// bindings to show the name in the new culture.
        /// </summary>
        private void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            OnPropertyChanged(nameof(ProductName));
        }

        public string AccountText
        {
            get => _accountText;
            set
            {
                _accountText = value;
                OnPropertyChanged();
            }
        }

        public string InitialPassword
        {
            get => _initialPassword;
            set
            {
                _initialPassword = value;
                OnPropertyChanged();
            }
        }

        private void ClearErrorIfNeeded()
        {
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                ErrorMessage = string.Empty;
            }
        }

        public string ProductName
        {
            get
            {
                // Resolved with the current culture, or en-US when none is set. A blank result
                // falls back to a fixed product name.
                var productName = ProductDisplayResolver.ResolveProductName(
                    ConfigManager.Instance.Product,
                    LanguageManager.CurrentCultureInfo ?? new System.Globalization.CultureInfo("en-US"));

                return !string.IsNullOrWhiteSpace(productName)
                    ? productName
                    : "UltData";
            }
        }

        public string GetAccessToken() => _accessToken;

        public ICommand ResetPasswordCommand { get; }
        public ICommand CopyCommand { get; }
        public ICommand BackCommand { get; }
        public ICommand HelpCommand { get; }

        /// <summary>
        /// 执行升级请求
        /// </summary>
        private async Task ExecuteUpgradeAsync()
        {
            // Started from the constructor without being awaited, so failures inside the try reach
            // the user only through ErrorMessage. The finally block resets IsLoading on every
            // outcome.
            IsLoading = true;
            ErrorMessage = string.Empty;
            AccountCenterManager.Instance.Logger.Debug("Upgrade flow started.");

            try
            {
                var result = await _accountService.UpgradeUserAsync(_accessToken, _pid);

                if (result.Success && result.Data != null)
                {
                    AccountCenterManager.Instance.Logger.Debug("Upgrade flow completed successfully.");
                    InitialPassword = result.Data.Password;
                    _verifyToken = result.Data.VerifyToken;
                    // A success without a verify token still shows the password, still allows
                    // copying it and still saves the cache. ResetPasswordCommand stays disabled,
                    // and the upgrade-failed message is shown.
                    if (string.IsNullOrWhiteSpace(_verifyToken))
                    {
                        ErrorMessage = LanguageManager.GetString("Lang_Global_UpgradeFailed") ?? "Upgrade failed, please try again.";
                    }
                    // 写入本地缓存并调用 SyncLoginState，使账户中心状态与升级结果一致
                    var loginData = new LoginData
                    {
                        AccessToken = _accessToken,
                        Password = InitialPassword,
                        RememberPassword = true,
                        UserInfo = new UserInfo { Email = _accountText }
                    };
                    // Not awaited, so IsLoading turns off and the commands update without waiting
                    // for the cache write and the sync.
                    _ = SaveUpgradeCacheAndSyncAsync(loginData);

                    ((RelayCommand)ResetPasswordCommand).RaiseCanExecuteChanged();
                    ((RelayCommand)CopyCommand).RaiseCanExecuteChanged();
                }
                else
                {
                    AccountCenterManager.Instance.Logger.Warn("Upgrade flow returned a non-success response.");
                    ErrorMessage = ErrorMessageResolver.ResolveUpgradeError(result.Code, result.Message);
                }
            }
            catch (TaskCanceledException)
            {
                // A TaskCanceledException is reported as a timeout, the same as a
                // TimeoutException. Any other exception is reported as a network error.
                AccountCenterManager.Instance.Logger.Warn("Upgrade flow timed out.");
                ErrorMessage = ErrorMessageResolver.ResolveTimeoutError();
            }
            catch (TimeoutException)
            {
                AccountCenterManager.Instance.Logger.Warn("Upgrade flow timed out.");
                ErrorMessage = ErrorMessageResolver.ResolveTimeoutError();
            }
            catch (Exception)
            {
                AccountCenterManager.Instance.Logger.Warn("Upgrade flow failed due to a network error.");
                ErrorMessage = ErrorMessageResolver.ResolveNetworkError();
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// 升级成功后写入 tokenCache、保存记住密码状态，并刷新用户与权限后同步登录状态
        /// </summary>
        private async Task SaveUpgradeCacheAndSyncAsync(LoginData data)
        {
            try
            {
                var tokenData = new TokenCacheData
                {
                    AccessToken = data.AccessToken,
                    Username = data.UserInfo?.Email,
                    PasswordOrRegCode = data.Password,
                    UserInfo = data.UserInfo,
                    Pid = _pid
                };
                var cacheService = new Services.Services.LocalCacheService();

                // The old token cache is cleared first, so the new entry replaces whatever was
                // cached before.
                await cacheService.ClearTokenCacheAsync();
                await cacheService.WriteTokenCacheAsync(tokenData);

                // ExecuteUpgradeAsync always passes RememberPassword true, so on this path the
                // password is always remembered.
                if (data.RememberPassword)
                {
                    await cacheService.SaveRememberedPasswordAsync(data.UserInfo?.Email, data.Password);
                }

                var userInfo = data.UserInfo;
                UserPermissions[] permissions = null;
                try
                {
                    // User info and permissions are fetched in parallel. If either call throws,
                    // WhenAll throws before userInfo is reassigned, so the sync goes ahead with
                    // the email-only UserInfo and null permissions. A null user from a successful
                    // call also keeps the email-only one.
                    var taskUser = _accountService.GetUserInfoAsync(data.AccessToken);
                    var taskPerm = _accountService.GetUserPermissionsAsync(data.AccessToken);
                    await Task.WhenAll(taskUser, taskPerm);
                    var freshUser = await taskUser;
                    userInfo = freshUser ?? data.UserInfo;
                    permissions = await taskPerm;
                }
                catch (Exception ex)
                {
                    AccountCenterManager.Instance.Logger.Warn($"SaveUpgradeCacheAndSyncAsync fetch permissions failed: {ex.Message}");
                }

                // Runs even when the fetch above failed. Only a failure in the cache steps skips
                // it, through the outer catch.
                AccountCenterManager.Instance.SyncLoginState(
                    RegisterResultCode.REGISTER_RESULT_SUCCESS,
                    userInfo,
                    permissions,
                    data.AccessToken);
            }
            catch (Exception ex)
            {
                AccountCenterManager.Instance.Logger.Error("SaveUpgradeCacheAndSyncAsync failed", ex);
            }
        }

        private void ExecuteResetPassword()
        {
            // The analytics event fires on every invocation, before the guard, even when no
            // navigation follows.
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_AccountUpgradePage", "Click_UpgradeSuccess_Reset");

            if (_mainViewModel != null && !string.IsNullOrEmpty(_verifyToken))
            {
                ClearErrorIfNeeded();
                // The verify token from the upgrade response is passed on to the reset page.
                var vm = new PasswordResetViewModel(_mainViewModel, AccountText, null, null, true, _verifyToken);
                _mainViewModel.NavigateToIfCurrent(this, vm);
            }
        }

        private void ExecuteCopy()
        {
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_AccountUpgradePage", "Click_UpgradeSuccess_Copy");

            if (!string.IsNullOrEmpty(InitialPassword))
            {
                // Clipboard.SetText throws if another process holds the clipboard; nothing was
                // copied then, so no success is shown.
                try
                {
                    Clipboard.SetText(InitialPassword);
                }
                catch (System.Runtime.InteropServices.ExternalException)
                {
                    return;
                }
                ClearErrorIfNeeded();
                SuccessMessage = LanguageManager.GetString("Lang_Global_Copiedsuccessfully") ?? "Copied successfully!";
            }
        }

        private void ExecuteBack()
        {
            if (_mainViewModel != null)
            {
                // Builds the same login data as the upgrade success path. If the upgrade failed,
                // Password is null here.
                var data = new LoginData
                {
                    AccessToken = _accessToken,
                    Password = InitialPassword,
                    RememberPassword = true,
                    UserInfo = new UserInfo { Email = _accountText }
                };
                var vm = new LoginSuccessViewModel(_mainViewModel, data, null, null, null);
                _mainViewModel.NavigateToIfCurrent(this, vm);
            }
        }

        private void ExecuteHelp()
        {
            if (_mainViewModel != null)
            {
                var vm = new LoginHelpViewModel(_mainViewModel, AccountText);
                _mainViewModel.NavigateToIfCurrent(this, vm);
            }
        }

        public override void Dispose()
        {
            // Removes the handler added in the constructor before the base cleanup runs.
            LanguageManager.RemoveLanguageChangedHandler(OnLanguageChanged);
            base.Dispose();
        }
    }
}
