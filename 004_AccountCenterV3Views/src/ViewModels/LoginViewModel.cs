/*
 * Drives a login form: it holds the typed email and password, enables LoginCommand only when both
 * are non-blank and the view has reported no format errors, and on execution calls
 * AccountService.LoginAsync. Editing either field clears the previous status and error text and
 * asks for the command's enabled state to be rechecked. A response with code 200 and data sets
 * IsLoggedIn, merges the access token, credentials and user info into the local token cache, and
 * also stores the password through the cache service's remember-password call when RememberMe is
 * checked. Any other response, or any exception, becomes a StatusMessage produced by
 * ErrorMessageResolver.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using AccountCenterV3.Models;
using AccountCenterV3.Services;
using AccountCenterV3.Services.Clients;
using AccountCenterV3.Services.Services;
using AccountCenterV3.Utils.Helpers;
using AccountCenterV3.Views.Helpers;

namespace AccountCenterV3.Views.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        private readonly AccountService _accountService;
        private string _email;
        private string _password;
        private bool _rememberMe;
        private string _statusMessage;
        private bool _isLoggedIn;
        private bool _hasEmailFormatError;
        private bool _hasPasswordFormatError;

        public LoginViewModel(AccountService accountService = null)
        {
            // When no service is injected, one is built over a new ApiClient with a null second
            // argument and the shared manager's logger.
            _accountService = accountService ?? new AccountService(new ApiClient(), null, AccountCenterManager.Instance.Logger);
            
            // The async lambda lets the command run ExecuteLogin, while CanExecuteLogin decides
            // whether the command is enabled.
            LoginCommand = new RelayCommand(async () => await ExecuteLogin(), CanExecuteLogin);
            
            // 初始化时清空
            Email = string.Empty;
            // Assigning through the setters rather than the fields raises change notifications and
            // a requery, so the command starts disabled.
            Password = string.Empty;
        }

        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                // Notify first so bindings see the new text before the status is reset.
                OnPropertyChanged(nameof(Email));
                // 输入时清空状态
                if (!string.IsNullOrEmpty(StatusMessage))
                    StatusMessage = string.Empty;
                if (!string.IsNullOrEmpty(ErrorMessage))
                    ErrorMessage = string.Empty;
                // CanExecuteLogin reads Email, so the command's enabled state must be rechecked
                // after every edit.
                Utils.Helpers.CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
                // 输入时清空状态
                if (!string.IsNullOrEmpty(StatusMessage))
                    StatusMessage = string.Empty;
                if (!string.IsNullOrEmpty(ErrorMessage))
                    ErrorMessage = string.Empty;
                // Same requery as for Email, since CanExecuteLogin also reads Password.
                Utils.Helpers.CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        public bool RememberMe
        {
            get => _rememberMe;
            set
            {
                _rememberMe = value;
                OnPropertyChanged(nameof(RememberMe));
            }
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set
            {
                _statusMessage = value;
                OnPropertyChanged(nameof(StatusMessage));
            }
        }

        public bool IsLoggedIn
        {
            get => _isLoggedIn;
            set
            {
                _isLoggedIn = value;
                OnPropertyChanged(nameof(IsLoggedIn));
            }
        }

        public ICommand LoginCommand { get; }

        public bool HasEmailFormatError
        {
            get => _hasEmailFormatError;
            set
            {
                // The equality guard skips notification and requery when the view reports the same
                // state again.
                if (_hasEmailFormatError == value)
                    return;
                _hasEmailFormatError = value;
                OnPropertyChanged(nameof(HasEmailFormatError));
                Utils.Helpers.CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        public bool HasPasswordFormatError
        {
            get => _hasPasswordFormatError;
            set
            {
                if (_hasPasswordFormatError == value)
                    return;
                _hasPasswordFormatError = value;
                OnPropertyChanged(nameof(HasPasswordFormatError));
                Utils.Helpers.CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        private bool CanExecuteLogin()
        {
            return !string.IsNullOrWhiteSpace(Email) && 
                   !string.IsNullOrWhiteSpace(Password) &&
                   !HasEmailFormatError &&
                   !HasPasswordFormatError;
        }

        public void SetEmailFormatErrorState(bool hasError)
        {
            // Called by the view after it validates the email format; true disables LoginCommand
            // through CanExecuteLogin.
            HasEmailFormatError = hasError;
        }

        public void SetPasswordFormatErrorState(bool hasError)
        {
            HasPasswordFormatError = hasError;
        }

        private async Task ExecuteLogin()
        {
            try
            {
                // Set before the await so the text is visible while the request is in flight.
                StatusMessage = "Logging in...";

                var result = await _accountService.LoginAsync(Email, Password, 1);

                // Both conditions are required; a 200 response with null Data goes to the error
                // branch and is resolved like a failure.
                if (result.Code == 200 && result.Data != null)
                {
                    IsLoggedIn = true;
                    StatusMessage = "Login successful!";
                    
                    // Save token
                    var cacheService = new LocalCacheService();
                    // The existing cache is read first so fields not assigned below are kept; a
                    // null read starts from a fresh TokenCacheData.
                    var tokenData = await cacheService.ReadTokenCacheAsync() ?? new TokenCacheData();
                    tokenData.AccessToken = result.Data.AccessToken;
                    tokenData.Username = Email;
                    tokenData.PasswordOrRegCode = Password;
                    tokenData.UserInfo = result.Data.UserInfo;
                    // IsLoggedIn is already true here, so if this write throws, the catch replaces
                    // the success text with the network error while IsLoggedIn stays true.
                    await cacheService.WriteTokenCacheAsync(tokenData);

                    // 记住密码（仅在勾选时保存）
                    if (RememberMe)
                    {
                        // Runs only after the token cache write has completed.
                        await cacheService.SaveRememberedPasswordAsync(Email, Password);
                    }
                }
                else
                {
                    // 使用错误解析器解析并显示错误信息
                    StatusMessage = ErrorMessageResolver.ResolveLoginError(result.Code, result.Message);
                }
            }
            catch (Exception)
            {
                // 使用错误解析器解析网络错误
                StatusMessage = ErrorMessageResolver.ResolveNetworkError();
            }
        }
    }
}
