using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AccountCenterV3.Models;
using AccountCenterV3.Services;
using AccountCenterV3.Services.Clients;
using AccountCenterV3.Services.Services;
using AccountCenterV3.Utils.Config;
using AccountCenterV3.Utils.Helpers;
using AccountCenterV3.Views.Helpers;
using AccountCenterV3.Views.Languages;

namespace AccountCenterV3.Views.ViewModels
{
    /// <summary>
    /// 登录成功页（个人中心）：
    /// - 新登录时写入 token 缓存、记住密码并通知账号中心
    /// - 加载账号信息与权益
    /// - 登出后请求回到登录窗口
    /// </summary>
    public class LoginSuccessViewModel : BaseViewModel
    {
        private readonly MainViewModel _mainViewModel;
        private readonly AccountService _accountService;
        private readonly ILocalCacheService _localCacheService;
        private LoginData _loginData;
        private UserPermissions[] _userPermissions;
        private bool _isToastCentered;

        public LoginSuccessViewModel(LoginData loginData)
            : this(null, loginData)
        {
        }

        /// <summary>
        /// The profile page of this version lists no goods or orders, so the product and order
        /// services a caller may pass are not used.
        /// </summary>
        public LoginSuccessViewModel(MainViewModel mainViewModel, LoginData loginData, AccountService accountService = null, ProductService productService = null, OrderService orderService = null)
        {
            _mainViewModel = mainViewModel;
            _loginData = loginData;
            _accountService = accountService ?? new AccountService(new ApiClient(), null, AccountCenterManager.Instance.Logger);
            _localCacheService = new LocalCacheService();
            Privileges = new ObservableCollection<PrivilegeInfoItem>();
            LogoutCommand = new RelayCommand(async () => await ExecuteLogoutAsync(), () => !IsLoading);
        }

        /// <summary>
        /// Raised after a logout; the profile window closes and opens the sign-in window.
        /// </summary>
        public event EventHandler LogoutRequested;

        public LoginData LoginData
        {
            get => _loginData;
            set
            {
                _loginData = value;
                OnPropertyChanged(nameof(LoginData));
                OnPropertyChanged(nameof(Email));
            }
        }

        public string Email => LoginData?.UserInfo?.Email ?? string.Empty;

        public UserPermissions[] UserPermissions
        {
            get => _userPermissions;
            private set => SetProperty(ref _userPermissions, value);
        }

        /// <summary>
        /// One display row per permission, filled as the product's PrivilegeDisplay settings allow.
        /// </summary>
        public ObservableCollection<PrivilegeInfoItem> Privileges { get; }

        public bool IsComboProduct => ConfigManager.Instance.Product?.IsComboProduct == true;

        public bool IsToastCentered
        {
            get => _isToastCentered;
            set => SetProperty(ref _isToastCentered, value);
        }

        public ICommand LogoutCommand { get; }

        /// <summary>
        /// A LoginData that carries the typed password comes from a sign-in made in the sign-in
        /// window: its session is cached, the password remembered when asked, and the account
        /// center told. Otherwise the session is already known and only loaded.
        /// </summary>
        public async Task InitializeAsync()
        {
            var data = LoginData;
            if (data == null || string.IsNullOrWhiteSpace(data.AccessToken))
            {
                return;
            }

            IsLoading = true;
            try
            {
                try
                {
                    await LoadAccountAsync();
                }
                catch (Exception ex)
                {
                    // The sign-in itself stands; the page keeps the user it was given.
                    AccountCenterManager.Instance.Logger.Warn($"Profile page could not load the account: {ex.Message}");
                    ErrorMessage = ErrorMessageResolver.ResolveNetworkError();
                }

                if (!string.IsNullOrEmpty(data.Password))
                {
                    await SaveSessionAsync(data);
                    AccountCenterManager.Instance.NotifyLoginSuccess(data.UserInfo, UserPermissions, data.AccessToken);
                }

                if (!string.IsNullOrWhiteSpace(data.PendingSuccessMessage))
                {
                    SuccessMessage = data.PendingSuccessMessage;
                    data.PendingSuccessMessage = null;
                }
            }
            catch (Exception ex)
            {
                AccountCenterManager.Instance.Logger.Error("Profile page initialization failed.", ex);
            }
            finally
            {
                IsLoading = false;
                CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Reloads the account and its permissions when the open window is shown again.
        /// </summary>
        public async Task RefreshForWindowOpenAsync()
        {
            if (string.IsNullOrWhiteSpace(LoginData?.AccessToken))
            {
                return;
            }

            try
            {
                await LoadAccountAsync();
            }
            catch (Exception ex)
            {
                AccountCenterManager.Instance.Logger.Warn($"Profile page refresh failed: {ex.Message}");
            }
        }

        private async Task LoadAccountAsync()
        {
            var token = LoginData.AccessToken;
            var userTask = _accountService.GetUserInfoAsync(token);
            var permissionsTask = _accountService.GetUserPermissionsAsync(token);
            await Task.WhenAll(userTask, permissionsTask);

            // A null user from the service keeps the one the sign-in brought.
            var userInfo = await userTask;
            if (userInfo != null)
            {
                LoginData.UserInfo = userInfo;
                OnPropertyChanged(nameof(Email));
            }

            UserPermissions = await permissionsTask ?? new UserPermissions[0];
            FillPrivileges();
        }

        private void FillPrivileges()
        {
            var display = ConfigManager.Instance.Product?.PrivilegeDisplay;
            Privileges.Clear();
            foreach (var permission in UserPermissions)
            {
                Privileges.Add(new PrivilegeInfoItem
                {
                    // ExpireTime is in Unix seconds; 0 means the permission never expires.
                    ExpiryDate = display?.ShowExpiryDate == false
                        ? null
                        : permission.ExpireTime <= 0
                            ? LanguageManager.GetString("Lang_UserCenter_Permanent")
                            : DateTimeOffset.FromUnixTimeSeconds(permission.ExpireTime).LocalDateTime.ToString("d", CultureInfo.CurrentCulture),
                    PcLimit = display?.ShowPcLimit == false ? null : $"{permission.Pcs}/{permission.TotalPcs}",
                    DeviceLimit = display?.ShowDeviceLimit == false ? null : $"{permission.Devices}/{permission.TotalDevices}"
                });
            }
        }

        /// <summary>
        /// Writes the token cache that the sign-in window and the other products of the brand
        /// read, and keeps the password when the user asked for it.
        /// </summary>
        private async Task SaveSessionAsync(LoginData data)
        {
            var productId = _mainViewModel?.ProductId ?? AccountCenterManager.Instance.GetMainProductPid();
            var tokenData = new TokenCacheData
            {
                AccessToken = data.AccessToken,
                RefreshToken = data.RefreshToken,
                ExpiresIn = data.ExpiresIn,
                CacheTime = DateTime.UtcNow,
                Username = data.UserInfo?.Email,
                PasswordOrRegCode = data.Password,
                UserInfo = data.UserInfo,
                Permissions = UserPermissions?.FirstOrDefault(),
                Pid = productId
            };
            await _localCacheService.WriteTokenCacheAsync(tokenData);

            if (data.RememberPassword)
            {
                await _localCacheService.SaveRememberedPasswordAsync(data.UserInfo?.Email, data.Password);
            }
        }

        private async Task ExecuteLogoutAsync()
        {
            var data = LoginData;
            IsLoading = true;
            try
            {
                if (!string.IsNullOrWhiteSpace(data?.AccessToken))
                {
                    // The local session ends even when the server cannot be told.
                    try
                    {
                        await _accountService.LogoutAsync(data.AccessToken);
                    }
                    catch (Exception ex)
                    {
                        AccountCenterManager.Instance.Logger.Warn($"Logout request failed: {ex.Message}");
                    }
                }

                await _localCacheService.ClearTokenCacheAsync();
            }
            finally
            {
                IsLoading = false;
            }

            AccountCenterManager.Instance.NotifyLoginFailed(RegisterResultCode.REGISTER_RESULT_USER_LOGOUT, data?.UserInfo, "User logout");
            LogoutRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
