/*
 * Runs the password-entry step of sign-in. The constructor builds the services and starts loading
 * any remembered password for the given email. ExecuteLoginAsync sends the email and password
 * through AccountService and reads the response code. From that code it either moves to another
 * page through MainViewModel.NavigateToIfCurrent, shows a dialog, or sets ErrorMessage. IsBusy and
 * HasPasswordFormatError together decide whether LoginCommand can run, and editing either field
 * clears stale messages. Failures after the empty-password check store a result code and a reason,
 * which the finally block reports once through NotifyLoginFailed.
 */
using AccountCenterV3.Utils.Helpers;
using System.Windows.Input;
using System;
using System.Threading.Tasks;
using AccountCenterV3.Services.Services;
using AccountCenterV3.Services;
using AccountCenterV3.Services.Clients;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Models;
using AccountCenterV3.Views.Languages;

namespace AccountCenterV3.Views.ViewModels
{
    using Views = AccountCenterV3.Views;

    /// <summary>
    /// Page view model for the password step, created with the email chosen earlier and the shared
    /// MainViewModel used for every page change.
    /// </summary>
    public class PasswordInputViewModel : BaseViewModel
    {
        private readonly MainViewModel _mainViewModel;
        private readonly AccountService _accountService;
        /// <summary>
        /// Stores and reads the remembered email/password pair and the token cache that login may
        /// clear.
        /// </summary>
        private readonly AccountCenterV3.Services.Services.ILocalCacheService _localCacheService;
        private string _email;
        private string _password;
        private bool _isUpgradeFlow;
        private string _statusMessage;
        /// <summary>
        /// Set from outside through SetPasswordFormatErrorState; while true, LoginCommand cannot
        /// run.
        /// </summary>
        private bool _hasPasswordFormatError;

        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                OnPropertyChanged(nameof(Email));
                // Any edit to the email hides earlier error and status text so it no longer
                // describes the current input.
                if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    ErrorMessage = string.Empty;
                }
                if (!string.IsNullOrEmpty(StatusMessage))
                {
                    StatusMessage = string.Empty;
                }
                // Makes WPF check LoginCommand's CanExecute again after the input changes.
                CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                // Messages are cleared before the change notifications, so the view gets the
                // cleared text and the new password in the same update.
                if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    ErrorMessage = string.Empty;
                }
                if (!string.IsNullOrEmpty(StatusMessage))
                {
                    StatusMessage = string.Empty;
                }
                OnPropertyChanged(nameof(Password));
                // IsPasswordEmpty is computed, so it needs its own notification whenever Password
                // changes.
                OnPropertyChanged(nameof(IsPasswordEmpty));
                CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        public bool IsPasswordEmpty => string.IsNullOrEmpty(Password);

        /// <summary>
        /// Starts as true, but LoadRememberedPasswordAsync sets it again once the cache has been
        /// read.
        /// </summary>
        private bool _rememberPassword = true;

        public bool RememberPassword
        {
            get => _rememberPassword;
            set
            {
                _rememberPassword = value;
                OnPropertyChanged(nameof(RememberPassword));
                
                // Only unchecking triggers work here. The cleanup is not awaited, and it catches
                // its own exceptions, so the setter returns at once.
                if (!value)
                {
                    // Clean up immediately when user disables the Remember Password checkbox
                    _ = ClearRememberedPasswordIfExistsAsync();
                }
            }
        }

        /// <summary>
        /// Removes the stored pair only when it belongs to the email on this page (compared
        /// case-insensitively), so a password remembered for another account stays. Errors are
        /// logged as warnings and never reach the user.
        /// </summary>
        private async Task ClearRememberedPasswordIfExistsAsync()
        {
            try
            {
                var remembered = await _localCacheService.GetRememberedPasswordAsync();
                // Item1 holds the remembered email and Item2 the password, as
                // LoadRememberedPasswordAsync also reads them.
                if (remembered != null && string.Equals(remembered.Item1, _email, StringComparison.OrdinalIgnoreCase))
                {
                    await _localCacheService.ClearRememberedPasswordAsync();
                }
            }
            catch (Exception ex)
            {
                AccountCenterManager.Instance.Logger.Warn($"Clear remembered password failed: {ex.Message}");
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

        /// <summary>
        /// Wraps the base IsLoading flag so that toggling it also refreshes LoginCommand's enabled
        /// state.
        /// </summary>
        public bool IsBusy
        {
            get => IsLoading;
            set
            {
                IsLoading = value;
                OnPropertyChanged(nameof(IsBusy));
                CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        public bool HasPasswordFormatError
        {
            get => _hasPasswordFormatError;
            set
            {
                // The equality guard skips repeated notifications and command requeries when the
                // same state is set again.
                if (_hasPasswordFormatError == value)
                {
                    return;
                }
                _hasPasswordFormatError = value;
                OnPropertyChanged(nameof(HasPasswordFormatError));
                CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        public ICommand LoginCommand { get; }
        public ICommand ForgotPasswordCommand { get; }
        public ICommand SwitchAccountCommand { get; }
        public ICommand RememberPasswordClickCommand { get; }

        public PasswordInputViewModel(MainViewModel mainViewModel, string email, bool isUpgradeFlow = false)
        {
            _mainViewModel = mainViewModel;
            _email = email;
            _isUpgradeFlow = isUpgradeFlow;
            // Each page instance creates its own AccountService and cache service instead of
            // sharing them.
            _accountService = new AccountService(new ApiClient(), null, AccountCenterManager.Instance.Logger);
            _localCacheService = new AccountCenterV3.Services.Services.LocalCacheService();

            // The login button is disabled during a request and while a format error is flagged;
            // both setters requery so the button updates.
            LoginCommand = new RelayCommand(async () => await ExecuteLoginAsync(), () => !IsBusy && !HasPasswordFormatError);
            ForgotPasswordCommand = new RelayCommand(ExecuteForgotPassword);
            SwitchAccountCommand = new RelayCommand(ExecuteSwitchAccount);
            RememberPasswordClickCommand = new RelayCommand(ExecuteRememberPasswordClick);

            // Started without awaiting, so Password and RememberPassword may be filled after the
            // view has already bound; their setters send notifications when that happens.
            _ = LoadRememberedPasswordAsync();
        }

        /// <summary>
        /// Only records an analytics event; the checkbox value itself changes through the
        /// RememberPassword setter.
        /// </summary>
        private void ExecuteRememberPasswordClick()
        {
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_EnterPasswordPage", "Click_PwdLoginPopup_Remember");
        }

        private async Task LoadRememberedPasswordAsync()
        {
            var remembered = await _localCacheService.GetRememberedPasswordAsync();
            // Pre-fills only when the remembered entry matches this email. In the else branch,
            // setting RememberPassword to false also starts the cleanup, but that cleanup finds no
            // match and deletes nothing.
            if (remembered != null && string.Equals(remembered.Item1, _email, StringComparison.OrdinalIgnoreCase))
            {
                // Assigning through the property also clears messages and refreshes
                // IsPasswordEmpty and the command.
                Password = remembered.Item2;
                RememberPassword = true;
            }
            else
            {
                RememberPassword = false;
            }
        }

        private void ExecuteForgotPassword()
        {
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_EnterPasswordPage", "Click_PwdLoginPopup_Forgot");
            AccountCenterManager.Instance.Logger.Debug("Password input page navigated to password reset flow.");
            // The email typed here carries over to the reset page.
            _mainViewModel.NavigateToIfCurrent(this, new PasswordResetViewModel(_mainViewModel, Email));
        }

        private void ExecuteSwitchAccount()
        {
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_EnterPasswordPage", "Click_PwdLoginPopup_Switch");
            AccountCenterManager.Instance.Logger.Debug("Password input page switched back to email input flow.");
            _mainViewModel.NavigateToIfCurrent(this, new EmailInputViewModel(_mainViewModel));
        }

        private async Task ExecuteLoginAsync()
        {
            // The label records whether Remember Password was ticked at the moment of the click.
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_EnterPasswordPage", "Click_PwdLoginPopup_Login", new System.Collections.Generic.Dictionary<string, string>
            {
                { "Label1", RememberPassword ? "Rem" : "NotRem" }
            });

            // Empty or whitespace-only input stops here, before IsBusy is set and before the try
            // block, so no login-failed notification is sent for it.
            if (string.IsNullOrWhiteSpace(Password))
            {
                ErrorMessage = LanguageManager.GetString("Lang_Reg_Pleaseenteryourpassword") ?? "Please enter your password";
                return;
            }

            // Input counts as a registration code when, after removing hyphens only, it is 25 or
            // 32 characters long. Example: a 29-character value with four hyphens becomes 25
            // characters and takes the upgrade-inspection path. Any ordinary password of those
            // lengths takes the same path.
            var cleanPass = Password.Replace("-", "");
            bool isRegCode = cleanPass.Length == 25 || cleanPass.Length == 32;
            
            // The timer covers the cache check and the login call. It is stopped only after
            // LoginAsync returns, so the exception handlers read a timer that is still running.
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_UserLogin", "Trigger_ManualLogin");

            // These stay null on success; each failure path fills both so the finally block can
            // report them.
            RegisterResultCode? failureResultCode = null;
            string failureDebugReason = null;

            try
            {
                AccountCenterManager.Instance.Logger.Debug("Password login flow started.");
                // Setting IsBusy disables LoginCommand until the finally block, which blocks a
                // second submit while this one is in progress.
                IsBusy = true;
                StatusMessage = string.Empty;
                ErrorMessage = string.Empty;

                try
                {
                    // If the cached token was stored for a different password or code (compared
                    // case-insensitively), that cache is dropped before logging in. If this step
                    // fails, the failure is logged and login still goes ahead.
                    var oldCache = await _localCacheService.ReadTokenCacheAsync();
                    if (oldCache != null && !string.IsNullOrEmpty(oldCache.PasswordOrRegCode) &&
                        !string.Equals(oldCache.PasswordOrRegCode, Password, StringComparison.OrdinalIgnoreCase))
                    {
                        await _localCacheService.ClearTokenCacheAsync();
                    }
                }
                catch (Exception ex)
                {
                    AccountCenterManager.Instance.Logger.Warn($"Clear old device cache failed: {ex.Message}");
                }

                var result = await _accountService.LoginAsync(Email, Password, _mainViewModel.ProductId);
                stopwatch.Stop();

                // Sends the two result events. Elapsed time is given in seconds with one decimal,
                // e.g. 1234 ms gives "1.2".
                Action<bool, string> trackResult = (success, errorCode) =>
                {
                    AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_UserLogin", "Result_ManualLogin", Views.Helpers.GaEventHelper.BuildSuccessFailLabels(success));
                    AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_EnterPasswordPage", "Trigger_Login", Views.Helpers.GaEventHelper.BuildTimedResultLabels(success, (stopwatch.ElapsedMilliseconds / 1000.0).ToString("F1"), errorCode));
                };

                // A null response is treated as a network failure, using the generic label for
                // code -1.
                if (result == null)
                {
                    AccountCenterManager.Instance.Logger.Warn("Password login flow returned a null response.");
                    trackResult(false, Views.Helpers.ErrorMessageResolver.ResolveGaErrorLabel(-1));
                    ErrorMessage = Views.Helpers.ErrorMessageResolver.ResolveNetworkError();
                    failureResultCode = RegisterResultCode.REGISTER_RESULT_NO_NETWORK;
                    failureDebugReason = "Login result is null";
                }
                else if (result.Code == 200)
                {
                    // A 200 response without a usable access token is also treated as a network
                    // failure rather than a success.
                    if (result.Data == null || string.IsNullOrWhiteSpace(result.Data.AccessToken))
                    {
                        AccountCenterManager.Instance.Logger.Warn("Password login succeeded without an access token.");
                        trackResult(false, Views.Helpers.ErrorMessageResolver.ResolveGaErrorLabel(-1));
                        ErrorMessage = Views.Helpers.ErrorMessageResolver.ResolveNetworkError();
                        AccountCenterManager.Instance.Logger.Warn($"Login API returned success but did not include a valid AccessToken.");
                        failureResultCode = RegisterResultCode.REGISTER_RESULT_NO_NETWORK;
                        failureDebugReason = "AccessToken is empty when code is 200";
                    }
                    else
                    {
                        result.Data.Password = Password; // Inject password for local cache
                        // Passes the checkbox state along with the account data to the next page.
                        result.Data.RememberPassword = RememberPassword;

                        // A registration code logs in like a password, but the account's upgrade
                        // status must then be checked before choosing the next page.
                        if (isRegCode)
                        {
                            var upgradeStatus = await _accountService.InspectUserUpgradeStatusAsync(result.Data.AccessToken, _mainViewModel.ProductId);
                            if (upgradeStatus != null && upgradeStatus.Code == 200)
                            {
                                // An account that is not yet upgraded goes to the upgrade-success
                                // page. An account that is already upgraded is recorded as failure
                                // 401562 and sent to the account-exists page.
                                if (!upgradeStatus.IsUpgrade)
                                {
                                    trackResult(true, "Null");
                                    _mainViewModel.NavigateToIfCurrent(this, new UpgradeSuccessViewModel(_mainViewModel, Email, result.Data.AccessToken, _mainViewModel.ProductId));
                                }
                                else
                                {
                                    AccountCenterManager.Instance.Logger.Warn("Password login detected an existing upgraded account.");
                                    trackResult(false, Views.Helpers.ErrorMessageResolver.ResolveGaErrorLabel(401562));
                                    failureResultCode = RegisterResultCode.REGISTER_RESULT_ACCOUNT_EXISTS;
                                    failureDebugReason = $"Error_401562";
                                    _mainViewModel.NavigateToIfCurrent(this, new AccountExistsViewModel(_mainViewModel, Email));
                                }
                            }
                            else
                            {
                                // A null or non-200 inspection result is reported as a network
                                // failure, yet the user is still moved to the account-exists page.
                                AccountCenterManager.Instance.Logger.Warn("Password login upgrade inspection failed.");
                                trackResult(false, Views.Helpers.ErrorMessageResolver.ResolveGaErrorLabel(-1));
                                failureResultCode = RegisterResultCode.REGISTER_RESULT_NO_NETWORK;
                                failureDebugReason = "InspectUserUpgradeStatus failed";
                                _mainViewModel.NavigateToIfCurrent(this, new AccountExistsViewModel(_mainViewModel, Email)); // Fallback
                            }
                        }
                        else
                        {
                            // A normal password login goes straight to the success page with the
                            // full account data.
                            trackResult(true, "Null");
                            _mainViewModel.NavigateToIfCurrent(this, new LoginSuccessViewModel(_mainViewModel, result.Data));
                        }
                    }
                }
                else if (result.Code == 401524)
                {
                    // The two device-limit codes show a dialog instead of setting ErrorMessage, so
                    // the page itself shows no inline error.
                    AccountCenterManager.Instance.Logger.Warn("Password login hit the PC limit.");
                    trackResult(false, Views.Helpers.ErrorMessageResolver.ResolveGaErrorLabel(401524));
                    failureResultCode = RegisterResultCode.REGISTER_RESULT_PC_LIMITED;
                    failureDebugReason = $"Error_401524";
                    AccountCenterManager.Instance?.ShowDeviceLimitExceededDialog(DeviceRegisterStatus.PcLimitExceeded);
                }
                else if (result.Code == 401525)
                {
                    AccountCenterManager.Instance.Logger.Warn("Password login hit the device limit.");
                    trackResult(false, Views.Helpers.ErrorMessageResolver.ResolveGaErrorLabel(401525));
                    failureResultCode = RegisterResultCode.REGISTER_RESULT_DEVICE_LIMITED;
                    failureDebugReason = $"Error_401525";
                    AccountCenterManager.Instance?.ShowDeviceLimitExceededDialog(DeviceRegisterStatus.DeviceLimitExceeded);
                }
                else if (result.Code == 401562)
                {
                    // Same handling as the upgraded-account case on the registration-code path.
                    AccountCenterManager.Instance.Logger.Warn("Password login detected an existing account.");
                    trackResult(false, Views.Helpers.ErrorMessageResolver.ResolveGaErrorLabel(401562));
                    failureResultCode = RegisterResultCode.REGISTER_RESULT_ACCOUNT_EXISTS;
                    failureDebugReason = $"Error_401562";
                    _mainViewModel.NavigateToIfCurrent(this, new AccountExistsViewModel(_mainViewModel, Email));
                }
                else
                {
                    // Any other code is mapped to a result code through AccountCenterManager. Code
                    // 401523 opens the expired-code dialog, and the page moves to password reset
                    // only when that dialog returns true. Every other code gets an inline message
                    // from ResolveLoginError.
                    AccountCenterManager.Instance.Logger.Warn($"Password login returned an unexpected code: {result.Code}");
                    trackResult(false, Views.Helpers.ErrorMessageResolver.ResolveGaErrorLabel(result.Code));
                    failureResultCode = AccountCenterManager.MapApiErrorCodeToRegisterResultCode(result.Code);
                    failureDebugReason = $"Error_{result.Code}";
                    if (result.Code == 401523)
                    {
                        if (AccountCenterManager.Instance?.ShowRegistrationCodeExpiredDialog() == true)
                        {
                            _mainViewModel.NavigateToIfCurrent(this, new PasswordResetViewModel(_mainViewModel, Email));
                        }
                    }
                    else
                    {
                        ErrorMessage = Views.Helpers.ErrorMessageResolver.ResolveLoginError(result.Code, result.Message);
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // A cancelled task is handled as a timeout with GA label 408. The events are fired
                // inline because trackResult is declared later inside the try block and is not in
                // scope here.
                AccountCenterManager.Instance.Logger.Warn("Password login timed out.");
                ErrorMessage = Views.Helpers.ErrorMessageResolver.ResolveTimeoutError();
                failureResultCode = RegisterResultCode.REGISTER_RESULT_TIMEOUT;
                failureDebugReason = "TaskCanceledException";
                AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_UserLogin", "Result_ManualLogin", Views.Helpers.GaEventHelper.BuildSuccessFailLabels(false));
                AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_EnterPasswordPage", "Trigger_Login", Views.Helpers.GaEventHelper.BuildTimedResultLabels(false, (stopwatch.ElapsedMilliseconds / 1000.0).ToString("F1"), Views.Helpers.ErrorMessageResolver.ResolveGaErrorLabel(408)));
            }
            catch (TimeoutException)
            {
                // Same handling as the cancellation case, with its own debug reason.
                AccountCenterManager.Instance.Logger.Warn("Password login timed out.");
                ErrorMessage = Views.Helpers.ErrorMessageResolver.ResolveTimeoutError();
                failureResultCode = RegisterResultCode.REGISTER_RESULT_TIMEOUT;
                failureDebugReason = "TimeoutException";
                AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_UserLogin", "Result_ManualLogin", Views.Helpers.GaEventHelper.BuildSuccessFailLabels(false));
                AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_EnterPasswordPage", "Trigger_Login", Views.Helpers.GaEventHelper.BuildTimedResultLabels(false, (stopwatch.ElapsedMilliseconds / 1000.0).ToString("F1"), Views.Helpers.ErrorMessageResolver.ResolveGaErrorLabel(408)));
            }
            catch (Exception ex)
            {
                // Any other exception shows the network message, and ClassifyException picks the
                // result code from the exception.
                AccountCenterManager.Instance.Logger.Error("Password login failed unexpectedly.", ex);
                ErrorMessage = Views.Helpers.ErrorMessageResolver.ResolveNetworkError();
                failureResultCode = AccountCenterManager.ClassifyException(ex);
                failureDebugReason = "Unexpected exception";
                AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_UserLogin", "Result_ManualLogin", Views.Helpers.GaEventHelper.BuildSuccessFailLabels(false));
                AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_EnterPasswordPage", "Trigger_Login", Views.Helpers.GaEventHelper.BuildTimedResultLabels(false, (stopwatch.ElapsedMilliseconds / 1000.0).ToString("F1"), Views.Helpers.ErrorMessageResolver.ResolveGaErrorLabel(ex)));
            }
            finally
            {
                // Runs on every path after the empty-password check, so each recorded failure is
                // reported exactly once with the email.
                if (failureResultCode.HasValue)
                {
                    AccountCenterManager.Instance.NotifyLoginFailed(failureResultCode.Value, new AccountCenterV3.Models.UserInfo { Email = Email }, failureDebugReason);
                }
                // Always resets busy state, which enables LoginCommand again unless a format error
                // is flagged.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Lets outside validation block or allow login; setting true disables LoginCommand through
        /// the HasPasswordFormatError setter.
        /// </summary>
        public void SetPasswordFormatErrorState(bool hasError)
        {
            HasPasswordFormatError = hasError;
        }
    }
}
