/*
 * Drives a password reset screen. It requests an emailed verification code, runs a 60-second
 * resend countdown, submits the new password, and then tries an automatic login before moving to
 * the next page. A second mode, the upgrade flow, skips the code step and resets with the token
 * given to the constructor. Property setters raise change notifications and re-query the commands'
 * CanExecute, so the format-error flags, loading state and sending state set whether the buttons
 * are enabled. The countdown timer ticks off the UI thread and sends its display updates through
 * the dispatcher, and every navigation goes through NavigateToIfCurrent with this instance as the
 * page expected to be current.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using AccountCenterV3.Models;
using AccountCenterV3.Services;
using AccountCenterV3.Services.Clients;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Services.Services;
using AccountCenterV3.Utils.Helpers;
using AccountCenterV3.Views.Helpers;
using AccountCenterV3.Views.Languages;

namespace AccountCenterV3.Views.ViewModels
{
    /// <summary>
    /// ErrorMessage, SuccessMessage, WarningMessage and IsLoading are not declared in this class,
    /// so they come from BaseViewModel.
    /// </summary>
    public class PasswordResetViewModel : BaseViewModel
    {
        private readonly MainViewModel _mainViewModel;
        private readonly AccountService _accountService;
        private readonly PasswordResetService _passwordResetService;
        
        private string _email;
        private string _verificationCode;
        private string _newPassword;
        private string _countdownText;
        /// <summary>
        /// In the upgrade flow this holds the verifyToken passed to the constructor. In the normal
        /// flow a successful send-code response replaces it, and it is then sent together with the
        /// code in PasswordResetRequest.
        /// </summary>
        private string _token;
        /// <summary>
        /// Stays null until a send succeeds. While it is null, ValidateInputs skips the expiry
        /// check entirely.
        /// </summary>
        private DateTime? _codeSentTime; // Tracks when the code was sent for the 30m expiration
        
        private bool _isSendCodeEnabled;
        /// <summary>
        /// Remaining seconds shown on the send button. StartCountdown sets it on the UI thread and
        /// the timer handler decrements it on the timer's thread.
        /// </summary>
        private int _countdownSeconds;
        private System.Timers.Timer _countdownTimer;
        private System.Windows.Media.Brush _buttonBackground;
        private bool _hasEmailFormatError;
        private bool _hasVerificationCodeFormatError;
        private bool _hasPasswordFormatError;
        /// <summary>
        /// One delegate instance, created in the constructor. StartCountdown subscribes it to each
        /// new timer and CleanupCountdownTimer removes it.
        /// </summary>
        private readonly ElapsedEventHandler _countdownElapsedHandler;
        private bool _isUpgradeFlow;
        /// <summary>
        /// True while a send request is in flight. It disables the send command so a second click
        /// cannot start a second request.
        /// </summary>
        private bool _isSendingCode;

        /// <summary>
        /// An empty email leaves the field blank. When a service is null, a default instance is
        /// built on a new ApiClient. isUpgradeFlow together with verifyToken selects the
        /// token-based reset with no code entry.
        /// </summary>
        public PasswordResetViewModel(MainViewModel mainViewModel, string email = "", AccountService accountService = null, PasswordResetService passwordResetService = null, bool isUpgradeFlow = false, string verifyToken = null)
        {
            _mainViewModel = mainViewModel;
            _email = email;
            _isUpgradeFlow = isUpgradeFlow;
            _token = verifyToken;
            _verificationCode = string.Empty;
            
            _accountService = accountService ?? new AccountService(new ApiClient(), null, AccountCenterManager.Instance.Logger);
            _passwordResetService = passwordResetService ?? new PasswordResetService(new ApiClient(), null);
            
            IsSendCodeEnabled = true;
            // The English text is used only when the language lookup returns null.
            CountdownText = LanguageManager.GetString("Lang_Reg_Send") ?? "Get Code";
            ButtonBackground = GetSafeBrush("Ac_Brush_PrimaryButtonBackgroundNormal");

            _countdownElapsedHandler = CountdownTimer_Elapsed;

            // Sending is allowed only outside the upgrade flow, with a non-empty email that has no
            // format error, and only while no countdown is running and no request is pending.
            SendVerificationCodeCommand = new RelayCommand(async () => await ExecuteSendCodeAsync(), () => !_isUpgradeFlow && !string.IsNullOrEmpty(Email) && IsSendCodeEnabled && !IsSendingCode && !HasEmailFormatError);
            // Whether reset is allowed is decided in CanExecuteReset, which checks different
            // fields in each mode.
            ResetPasswordCommand = new RelayCommand(async () => await ExecuteResetAsync(), CanExecuteReset);
            BackCommand = new RelayCommand(async () => await ExecuteBackAsync());
            HelpCommand = new RelayCommand(ExecuteHelp);
        }

        public bool IsUpgradeFlow => _isUpgradeFlow;
        /// <summary>
        /// In the upgrade flow the account shown is the email passed to the constructor.
        /// </summary>
        public string UpgradeAccount => _email;
        public bool ShowBackToLoginLink => true;
        /// <summary>
        /// The bottom help link is hidden in the upgrade flow. The back-to-login link is shown in
        /// both modes.
        /// </summary>
        public bool ShowBottomHelpLink => !_isUpgradeFlow;

        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                OnPropertyChanged(nameof(Email));
                OnPropertyChanged(nameof(IsEmailEmpty));
                // Any edit clears a shown error so that an old server message does not stay on
                // screen. The check skips the assignment when the message is already empty.
                if (!string.IsNullOrEmpty(ErrorMessage)) ErrorMessage = string.Empty;
                // The email affects the CanExecute of both the send and reset commands, so a
                // general requery is requested here instead of raising a single command.
                CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        public string VerificationCode
        {
            get => _verificationCode;
            set
            {
                _verificationCode = value;
                OnPropertyChanged(nameof(VerificationCode));
                if (!string.IsNullOrEmpty(ErrorMessage)) ErrorMessage = string.Empty;
                (ResetPasswordCommand as RelayCommand)?.RaiseCanExecuteChanged();
            }
        }

        public string NewPassword
        {
            get => _newPassword;
            set
            {
                _newPassword = value;
                OnPropertyChanged(nameof(NewPassword));
                OnPropertyChanged(nameof(IsPasswordEmpty));
                if (!string.IsNullOrEmpty(ErrorMessage)) ErrorMessage = string.Empty;
                (ResetPasswordCommand as RelayCommand)?.RaiseCanExecuteChanged();
            }
        }

        public bool IsEmailEmpty => string.IsNullOrEmpty(Email);
        public bool IsPasswordEmpty => string.IsNullOrEmpty(NewPassword);

        public bool HasEmailFormatError
        {
            get => _hasEmailFormatError;
            set
            {
                // Returns early when the value is unchanged, so repeated reports of the same state
                // raise no notification and no command requery.
                if (_hasEmailFormatError == value) return;
                _hasEmailFormatError = value;
                OnPropertyChanged(nameof(HasEmailFormatError));
                (SendVerificationCodeCommand as RelayCommand)?.RaiseCanExecuteChanged();
                (ResetPasswordCommand as RelayCommand)?.RaiseCanExecuteChanged();
            }
        }

        public bool HasVerificationCodeFormatError
        {
            get => _hasVerificationCodeFormatError;
            set
            {
                if (_hasVerificationCodeFormatError == value) return;
                _hasVerificationCodeFormatError = value;
                OnPropertyChanged(nameof(HasVerificationCodeFormatError));
                (ResetPasswordCommand as RelayCommand)?.RaiseCanExecuteChanged();
            }
        }

        public bool HasPasswordFormatError
        {
            get => _hasPasswordFormatError;
            set
            {
                if (_hasPasswordFormatError == value) return;
                _hasPasswordFormatError = value;
                OnPropertyChanged(nameof(HasPasswordFormatError));
                (ResetPasswordCommand as RelayCommand)?.RaiseCanExecuteChanged();
            }
        }

        public string CountdownText
        {
            get => _countdownText;
            set { _countdownText = value; OnPropertyChanged(nameof(CountdownText)); }
        }

        public bool IsSendCodeEnabled
        {
            get => _isSendCodeEnabled;
            set
            {
                // Set to false while the countdown runs and back to true when it reaches zero.
                // This is what locks the send button between requests.
                _isSendCodeEnabled = value;
                OnPropertyChanged(nameof(IsSendCodeEnabled));
                (SendVerificationCodeCommand as RelayCommand)?.RaiseCanExecuteChanged();
            }
        }

        public bool IsSendingCode
        {
            get => _isSendingCode;
            set
            {
                _isSendingCode = value;
                OnPropertyChanged(nameof(IsSendingCode));
                (SendVerificationCodeCommand as RelayCommand)?.RaiseCanExecuteChanged();
            }
        }

        public System.Windows.Media.Brush ButtonBackground
        {
            get => _buttonBackground;
            set { _buttonBackground = value; OnPropertyChanged(nameof(ButtonBackground)); }
        }

        public ICommand SendVerificationCodeCommand { get; }
        public ICommand ResetPasswordCommand { get; }
        public ICommand BackCommand { get; }
        public ICommand HelpCommand { get; }

        /// <summary>
        /// Looks up a brush in the running application's resources. It returns the fallback, or
        /// Transparent when no fallback is given, if there is no Application, the key is missing,
        /// or the resource is not a Brush.
        /// </summary>
        private static System.Windows.Media.Brush GetSafeBrush(string resourceKey, System.Windows.Media.Brush fallbackBrush = null)
        {
            var app = System.Windows.Application.Current;
            if (app != null && app.TryFindResource(resourceKey) is System.Windows.Media.Brush brush)
            {
                return brush;
            }

            return fallbackBrush ?? System.Windows.Media.Brushes.Transparent;
        }

        /// <summary>
        /// Sends the code request. On success it stores the returned token and the send time and
        /// starts the countdown; on failure it maps the result to a localized message.
        /// IsSendingCode is reset in finally, so the send command becomes available again after any
        /// outcome.
        /// </summary>
        private async Task ExecuteSendCodeAsync()
        {
            // The click event is reported before validation, so it is logged even when the email
            // is empty.
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_ResetPasswordPage", "Click_ResetPwd_GetCode");

            // An empty email stops here with an error message. No request is sent and no
            // Trigger_GetCode event is reported.
            if (string.IsNullOrEmpty(Email))
            {
                ErrorMessage = LanguageManager.GetString("Lang_Global_InvalidEmailaddress") ?? "Invalid Email address";
                return;
            }

            IsSendingCode = true;
            ErrorMessage = "";

            var stopwatch = Stopwatch.StartNew();
            var gaReported = false;
            // Reports the Trigger_GetCode result at most once. For example, if something throws
            // after the success report, such as while starting the countdown, the catch block's
            // failure report is suppressed by gaReported.
            Action<bool, string> fireTriggerGa = (success, errorLabel) =>
            {
                if (gaReported) return;
                gaReported = true;
                AccountCenterManager.Instance?.SafeFireGaEvent(
                    "AccountV3_ResetPasswordPage",
                    "Trigger_GetCode",
                    GaEventHelper.BuildResultLabels(success, errorLabel));
            };

            try
            {
                var req = new CaptchaRequest { Email = Email, Type = 2, Scene = 3 };
                var result = await _passwordResetService.SendVerificationCodeAsync(req, CancellationToken.None);

                stopwatch.Stop();

                if (result.Success)
                {
                    fireTriggerGa(true, null);
                    AccountCenterManager.Instance.Logger.Debug("Password reset code request completed successfully.");
                    // A new send overwrites any earlier token, so only the latest code's token
                    // goes with the reset request.
                    _token = result.Token;
                    // Local time is recorded here, matching the DateTime.Now comparison in
                    // ValidateInputs.
                    _codeSentTime = DateTime.Now; // Record send time
                    // The countdown is started before the success message is set, so the send
                    // button is locked as soon as the response arrives.
                    StartCountdown();
                    SuccessMessage = LanguageManager.GetString("Lang_Global_VerificationCodeSent") ?? "The verification code has been sent to your email, please check it.";
                }
                else
                {
                    AccountCenterManager.Instance.Logger.Warn("Password reset code request returned a non-success response.");
                    fireTriggerGa(false, ErrorMessageResolver.ResolveGaErrorLabel(result.Code));
                    ErrorMessage = ErrorMessageResolver.ResolveSendCodeError(result.Code, result.ErrorMessage);
                }
            }
            catch (TaskCanceledException)
            {
                // The request is given CancellationToken.None, so a cancellation can only come
                // from inside the service. It is reported like a timeout, with the GA label for
                // 408.
                AccountCenterManager.Instance.Logger.Warn("Password reset code request timed out.");
                ErrorMessage = ErrorMessageResolver.ResolveTimeoutError();
                fireTriggerGa(false, ErrorMessageResolver.ResolveGaErrorLabel(408));
            }
            catch (TimeoutException)
            {
                AccountCenterManager.Instance.Logger.Warn("Password reset code request timed out.");
                ErrorMessage = ErrorMessageResolver.ResolveTimeoutError();
                fireTriggerGa(false, ErrorMessageResolver.ResolveGaErrorLabel(408));
            }
            catch (Exception)
            {
                // Any other exception is treated as a network failure, labeled with -1. This catch
                // must stay after the two specific ones, or they would never be reached.
                AccountCenterManager.Instance.Logger.Warn("Password reset code request failed due to a network error.");
                ErrorMessage = ErrorMessageResolver.ResolveNetworkError();
                fireTriggerGa(false, ErrorMessageResolver.ResolveGaErrorLabel(-1));
            }
            finally
            {
                IsSendingCode = false;
            }
        }

        /// <summary>
        /// Validates the input, submits the reset for the current mode, and reports a Trigger event
        /// whose page and action names depend on the mode. On success it hands over to the
        /// auto-login step. IsLoading keeps the reset button disabled for the whole call.
        /// </summary>
        private async Task ExecuteResetAsync()
        {
            var actionName = _isUpgradeFlow ? "Click_UpgradeResetPwd_OK" : "Click_ResetPwd_Reset";
            var pageName = _isUpgradeFlow ? "AccountV3_AccountUpgradePage" : "AccountV3_ResetPasswordPage";
            // The click is reported before validation, so failed validations are counted as clicks
            // too.
            AccountCenterManager.Instance?.SafeFireGaEvent(pageName, actionName);
            
            if (!ValidateInputs())
            {
                return;
            }

            // CanExecuteReset reads IsLoading, so the command is re-queried explicitly right after
            // it changes.
            IsLoading = true;
            (ResetPasswordCommand as RelayCommand)?.RaiseCanExecuteChanged();
            ErrorMessage = "";

            var stopwatch = Stopwatch.StartNew();

            try
            {
                PasswordResetResult result;

                if (_isUpgradeFlow)
                {
                    // The upgrade flow sends the token, the new password and the email, with no
                    // verification code.
                    result = await _passwordResetService.ResetPasswordV2Async(_token, NewPassword, Email, CancellationToken.None);
                }
                else
                {
                    // If no code was sent on this page, Token still holds the constructor's
                    // verifyToken, which is null by default.
                    var resetRequest = new PasswordResetRequest
                    {
                        Email = Email,
                        VerificationCode = VerificationCode,
                        NewPassword = NewPassword,
                        Token = _token 
                    };
                    result = await _passwordResetService.ResetPasswordAsync(resetRequest, CancellationToken.None);
                }

                stopwatch.Stop();

                var triggerAction = _isUpgradeFlow ? "Trigger_OK" : "Trigger_Reset";
                var triggerPage = _isUpgradeFlow ? "AccountV3_AccountUpgradePage" : "AccountV3_ResetPasswordPage";
                // The result label is built from result.Code on both success and failure.
                AccountCenterManager.Instance?.SafeFireGaEvent(triggerPage, triggerAction, GaEventHelper.BuildResultLabels(result.Success, ErrorMessageResolver.ResolveGaErrorLabel(result.Code)));

                if (result.Success)
                {
                    AccountCenterManager.Instance.Logger.Debug("Password reset submission completed successfully.");
                    await ShowSuccessAndBackToLoginAsync();
                }
                else
                {
                    AccountCenterManager.Instance.Logger.Warn("Password reset submission returned a non-success response.");
                    // Code 401512, or a message that reads as a same-as-old-password complaint, is
                    // shown as a warning instead of an error. The text comes from
                    // ResolveServerError in both cases.
                    if (result.Code == 401512 || IsSamePasswordWarning(result.ErrorMessage))
                    {
                        WarningMessage = ErrorMessageResolver.ResolveServerError(result.Code, result.ErrorMessage);
                    }
                    else
                    {
                        ErrorMessage = ErrorMessageResolver.ResolveServerError(result.Code, result.ErrorMessage);
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // A timeout reports the same Trigger event as a server reply, labeled with 408,
                // using the mode-dependent page and action names.
                AccountCenterManager.Instance.Logger.Warn("Password reset submission timed out.");
                ErrorMessage = ErrorMessageResolver.ResolveTimeoutError();
                var timeoutTriggerAction = _isUpgradeFlow ? "Trigger_OK" : "Trigger_Reset";
                var timeoutTriggerPage = _isUpgradeFlow ? "AccountV3_AccountUpgradePage" : "AccountV3_ResetPasswordPage";
                AccountCenterManager.Instance?.SafeFireGaEvent(timeoutTriggerPage, timeoutTriggerAction, GaEventHelper.BuildResultLabels(false, ErrorMessageResolver.ResolveGaErrorLabel(408)));
            }
            catch (TimeoutException)
            {
                AccountCenterManager.Instance.Logger.Warn("Password reset submission timed out.");
                ErrorMessage = ErrorMessageResolver.ResolveTimeoutError();
                var timeoutTriggerAction = _isUpgradeFlow ? "Trigger_OK" : "Trigger_Reset";
                var timeoutTriggerPage = _isUpgradeFlow ? "AccountV3_AccountUpgradePage" : "AccountV3_ResetPasswordPage";
                AccountCenterManager.Instance?.SafeFireGaEvent(timeoutTriggerPage, timeoutTriggerAction, GaEventHelper.BuildResultLabels(false, ErrorMessageResolver.ResolveGaErrorLabel(408)));
            }
            catch (Exception)
            {
                // Other exceptions are reported as network failures with the label for -1.
                AccountCenterManager.Instance.Logger.Warn("Password reset submission failed due to a network error.");
                ErrorMessage = ErrorMessageResolver.ResolveNetworkError();
                var networkTriggerAction = _isUpgradeFlow ? "Trigger_OK" : "Trigger_Reset";
                var networkTriggerPage = _isUpgradeFlow ? "AccountV3_AccountUpgradePage" : "AccountV3_ResetPasswordPage";
                AccountCenterManager.Instance?.SafeFireGaEvent(networkTriggerPage, networkTriggerAction, GaEventHelper.BuildResultLabels(false, ErrorMessageResolver.ResolveGaErrorLabel(-1)));
            }
            finally
            {
                // This runs only after ShowSuccessAndBackToLoginAsync finishes, so on success the
                // button stays disabled through the two-second delay, the login and the
                // navigation.
                IsLoading = false;
                (ResetPasswordCommand as RelayCommand)?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Disposes any earlier timer first, so only one timer is ever ticking. The display shows
        /// "60s" at once. Timer.AutoReset is true by default, so the 1000 ms interval repeats until
        /// the timer is stopped.
        /// </summary>
        private void StartCountdown()
        {
            CleanupCountdownTimer();
            _countdownSeconds = 60;
            IsSendCodeEnabled = false;
            CountdownText = $"{_countdownSeconds}s";
            ButtonBackground = GetSafeBrush("Ac_Brush_PrimaryButtonBackgroundDisabled");

            _countdownTimer = new System.Timers.Timer(1000);
            _countdownTimer.Elapsed += _countdownElapsedHandler;
            _countdownTimer.Start();
        }

        /// <summary>
        /// Runs on submit and sets ErrorMessage to the first check that fails. In the normal flow
        /// it requires a code and applies the local 30-minute expiry; both modes require a
        /// password. Example: code sent at 10:00 and submitted at 10:31 gives 31 minutes, more than
        /// 30, so the expired message is shown. At exactly 30 minutes the check passes, because the
        /// comparison is strictly greater.
        /// </summary>
        private bool ValidateInputs()
        {
            if (!_isUpgradeFlow)
            {
                if (string.IsNullOrEmpty(VerificationCode))
                {
                    ErrorMessage = LanguageManager.GetString("Lang_Global_Invalidverificationcode") ?? "Invalid verification code";
                    return false;
                }

                // Local expiration check
                if (_codeSentTime.HasValue)
                {
                    var timeElapsed = DateTime.Now - _codeSentTime.Value;
                    if (timeElapsed.TotalMinutes > 30) // Code validity time = 30m
                    {
                        ErrorMessage = LanguageManager.GetString("Lang_Global_VerificationCodeErrorOrExpired") ?? "The verification code is wrong or has expired, please resend code and try again.";
                        return false;
                    }
                }
            }

            if (string.IsNullOrEmpty(NewPassword))
            {
                // The fallback text shown here is the field's label.
                ErrorMessage = LanguageManager.GetString("Lang_Global_Newpassword") ?? "New password";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses IsNullOrWhiteSpace, which is stricter than the IsNullOrEmpty checks in
        /// ValidateInputs, so input made only of spaces keeps the button disabled. In the upgrade
        /// flow only the token and the password format error are checked; the email and code format
        /// errors are ignored.
        /// </summary>
        private bool CanExecuteReset()
        {
            if (IsLoading || string.IsNullOrWhiteSpace(Email) || string.IsNullOrWhiteSpace(NewPassword))
            {
                return false;
            }

            if (_isUpgradeFlow)
            {
                return !string.IsNullOrWhiteSpace(_token) && !HasPasswordFormatError;
            }

            if (HasEmailFormatError || HasVerificationCodeFormatError || HasPasswordFormatError)
            {
                return false;
            }

            return !string.IsNullOrWhiteSpace(VerificationCode);
        }

        /// <summary>
        /// Called to report the view's validation state. Each setter re-queries the commands that
        /// depend on that flag.
        /// </summary>
        public void SetEmailFormatErrorState(bool hasError)
        {
            HasEmailFormatError = hasError;
        }

        public void SetVerificationCodeFormatErrorState(bool hasError)
        {
            HasVerificationCodeFormatError = hasError;
        }

        public void SetPasswordFormatErrorState(bool hasError)
        {
            HasPasswordFormatError = hasError;
        }

        /// <summary>
        /// Stops the countdown and returns to password entry with the email filled in. When there
        /// is no main view model, only the cleanup happens.
        /// </summary>
        private void GoBackToLogin()
        {
            Cleanup();
            if (_mainViewModel != null)
            {
                var loginVm = new PasswordInputViewModel(_mainViewModel, Email);
                _mainViewModel.NavigateToIfCurrent(this, loginVm);
            }
        }

        /// <summary>
        /// Shows the success message for two seconds, then logs in with the new password.
        /// ConfigureAwait(true) resumes on the captured context, so the property updates and
        /// navigation that follow run there.
        /// </summary>
        private async Task ShowSuccessAndBackToLoginAsync()
        {
            SuccessMessage = LanguageManager.GetString("Lang_Global_Passwordresetsuccessful") ?? "Password reset successful";
            await Task.Delay(TimeSpan.FromSeconds(2)).ConfigureAwait(true);

            // After reset success, auto-login with the new password.
            // If login fails in the upgrade flow, redirect to LoginSuccessViewModel with the cached token.
            try
            {
                var loginResult = await _accountService.LoginAsync(Email, NewPassword, _mainViewModel.ProductId, CancellationToken.None);
                // Only code 200 with non-null Data counts as a login. Any other result, or an
                // exception, falls through to the mode-specific fallback below.
                if (loginResult?.Code == 200 && loginResult.Data != null)
                {
                    AccountCenterManager.Instance.Logger.Debug("Automatic login after password reset completed successfully.");
                    
                    // The new password is copied into the login data passed to
                    // LoginSuccessViewModel.
                    loginResult.Data.Password = NewPassword; 
                    // In the normal flow this is false.
                    loginResult.Data.RememberPassword = _isUpgradeFlow; // For upgrade flow, set true to trigger LoginSuccess's Remember Me logic

                    var cacheManager = new Services.Services.LocalCacheService();
                    // The token cache is cleared before moving to the success page with the fresh
                    // login data.
                    await cacheManager.ClearTokenCacheAsync(CancellationToken.None);

                    _mainViewModel.NavigateToIfCurrent(this, new LoginSuccessViewModel(_mainViewModel, loginResult.Data));
                    return;
                }
            }
            catch (Exception ex)
            {
                AccountCenterManager.Instance.Logger.Warn($"Automatic login after password reset failed: {ex.Message}");
            }

            // In the upgrade flow a failed login still goes to the success page. It uses the
            // cached access token, which stays empty if the cache is missing or cannot be read,
            // together with the new password.
            if (_isUpgradeFlow)
            {
                string cachedToken = string.Empty;
                try
                {
                    var cacheManager = new Services.Services.LocalCacheService();
                    var tokenCache = await cacheManager.ReadTokenCacheAsync(CancellationToken.None);
                    if (tokenCache != null)
                    {
                        cachedToken = tokenCache.AccessToken ?? string.Empty;
                    }
                }
                catch (Exception) { /* best-effort */ }

                var fallbackLoginData = new LoginData
                {
                    AccessToken = cachedToken,
                    UserInfo = new UserInfo { Email = Email ?? string.Empty },
                    Password = NewPassword,
                    RememberPassword = true
                };
                _mainViewModel.NavigateToIfCurrent(this, new LoginSuccessViewModel(_mainViewModel, fallbackLoginData));
                return;
            }

            // In the normal flow a failed auto-login sends the user back to password entry, where
            // they can sign in by hand.
            GoBackToLogin();
        }

        /// <summary>
        /// The click is reported with the reset-page name in both modes. Cleanup runs first so the
        /// countdown stops before leaving the page.
        /// </summary>
        private async Task ExecuteBackAsync()
        {
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_ResetPasswordPage", "Click_ResetPwd_Return");
            Cleanup();
            
            if (_mainViewModel != null)
            {
                if (_isUpgradeFlow)
                {
                    // Back from upgrade flow returns to the LoginSuccessViewModel
                    string cachedToken = string.Empty;
                    // Unlike the post-reset fallback, going back restores the password stored in
                    // the cache, not the new one, since no reset happened.
                    string cachedPwd = string.Empty;
                    try
                    {
                        var cacheManager = new Services.Services.LocalCacheService();
                        var tokenCache = await cacheManager.ReadTokenCacheAsync(CancellationToken.None);
                        if (tokenCache != null)
                        {
                            cachedToken = tokenCache.AccessToken ?? string.Empty;
                            cachedPwd = tokenCache.PasswordOrRegCode ?? string.Empty;
                        }
                    }
                    catch (Exception) { /* best-effort */ }

                    var loginData = new LoginData
                    {
                        AccessToken = cachedToken,
                        UserInfo = new UserInfo { Email = Email ?? string.Empty },
                        Password = cachedPwd,
                        RememberPassword = true
                    };
                    _mainViewModel.NavigateToIfCurrent(this, new LoginSuccessViewModel(_mainViewModel, loginData));
                    return;
                }

                // The normal flow returns to email entry with the current address filled in.
                var vm = new EmailInputViewModel(_mainViewModel);
                vm.Email = Email;
                _mainViewModel.NavigateToIfCurrent(this, vm);
            }
        }

        private void ExecuteHelp()
        {
            if (_mainViewModel != null)
            {
                // Opens login help with the current email filled in.
                var vm = new LoginHelpViewModel(_mainViewModel, Email);
                _mainViewModel.NavigateToIfCurrent(this, vm);
            }
        }

        /// <summary>
        /// Can be called more than once: after the first call the timer field is null and the
        /// cleanup returns at once.
        /// </summary>
        public void Cleanup()
        {
            CleanupCountdownTimer();
        }

        public override void Dispose()
        {
            Cleanup();
            base.Dispose();
        }

        /// <summary>
        /// Removes the handler, stops and disposes the timer, then clears the field so the next
        /// StartCountdown builds a new one.
        /// </summary>
        private void CleanupCountdownTimer()
        {
            if (_countdownTimer == null)
            {
                return;
            }

            _countdownTimer.Elapsed -= _countdownElapsedHandler;
            _countdownTimer.Stop();
            _countdownTimer.Dispose();
            _countdownTimer = null;
        }

        /// <summary>
        /// Runs on the timer's thread, not the UI thread. Starting from 60, the first tick shows
        /// "59s". The sixtieth tick reaches 0, stops the timer and restores the button's text,
        /// color and enabled state.
        /// </summary>
        private void CountdownTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _countdownSeconds--;
            if (_countdownSeconds <= 0)
            {
                // The field is checked because cleanup may already have cleared it.
                if (_countdownTimer != null)
                {
                    _countdownTimer.Stop();
                }

                // The bound properties are changed on the UI thread through the dispatcher,
                // because this handler runs elsewhere.
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    IsSendCodeEnabled = true;
                    CountdownText = LanguageManager.GetString("Lang_Reg_Send") ?? "Get Code";
                    ButtonBackground = GetSafeBrush("Ac_Brush_PrimaryButtonBackgroundNormal");
                }));
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    // The closure reads _countdownSeconds when it runs, not when it was queued, so
                    // a late update shows the current value.
                    CountdownText = $"{_countdownSeconds}s";
                }));
            }
        }

        /// <summary>
        /// Decides whether a server message says the new password matches the old one. The English
        /// checks run on a lowercased copy, while the three Chinese phrases are matched against the
        /// original text. Example: "New password cannot be the same as the old one" contains both
        /// "same" and "password", so it returns true.
        /// </summary>
        private static bool IsSamePasswordWarning(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return false;
            }

            var normalized = message.ToLowerInvariant();
            return (normalized.Contains("same") && normalized.Contains("password")) ||
                   normalized.Contains("same as old") ||
                   normalized.Contains("same as before") ||
                   message.Contains("与原密码") ||
                   message.Contains("密码一致") ||
                   message.Contains("密码相同");
        }
    }
}
