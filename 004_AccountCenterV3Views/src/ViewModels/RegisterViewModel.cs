/*
 * Runs the registration page: it holds the email, verification code and password the view binds
 * to, sends a code, then registers and logs in. A successful send stores the token the service
 * returns and starts a 60-second countdown on a System.Timers.Timer. That timer re-enables the
 * send button by posting back to the dispatcher. Registration needs that token: it passes the
 * token to the account service, then logs in with the same credentials and navigates to the
 * login-success page. Each input setter clears stale messages and calls
 * CommandManagerHelper.InvalidateRequerySuggested, so the CanExecute predicates run again. The
 * agreement and login lines are rebuilt as rich-text segments at construction and on each language
 * change, and Dispose stops both timers and unhooks that handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using AccountCenterV3.Services;
using AccountCenterV3.Services.Clients;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Services.Services;
using AccountCenterV3.Utils;
using AccountCenterV3.Utils.Config;
using AccountCenterV3.Utils.Helpers;
using AccountCenterV3.Views.Helpers;
using AccountCenterV3.Views.Languages;
using FontWeight = System.Windows.FontWeight;
using FontWeights = System.Windows.FontWeights;
using TextDecorations = System.Windows.TextDecorations;

namespace AccountCenterV3.Views.ViewModels
{
    /// <summary>
    /// 注册页面ViewModel
    /// </summary>
    public class RegisterViewModel : BaseViewModel
    {
        private readonly MainViewModel _mainViewModel;
        private readonly AccountService _accountService;
        private readonly IPasswordResetService _passwordResetService;
        private readonly ILocalCacheService _localCacheService;
        
        private string _email;
        private string _verificationCode;
        private string _password;
        /// <summary>
        /// Token returned by the last successful send. It is cleared at the start of every send,
        /// ExecuteRegisterAsync requires it, and the nudge logic reads it to tell whether a code
        /// was already sent.
        /// </summary>
        private string _verificationToken;
        private string _statusMessage;
        /// <summary>
        /// Local time of the last successful send. It stays null until the first one, and while it
        /// is null the 30-minute expiry check in ExecuteRegisterAsync is skipped.
        /// </summary>
        private DateTime? _codeSentTime;
        private string _countdownText;
        private bool _isSendCodeEnabled;
        /// <summary>
        /// Seconds left in the countdown. StartCountdown sets it and CountdownTimer_Elapsed
        /// decrements it on the timer's thread.
        /// </summary>
        private int _countdownSeconds;
        private System.Timers.Timer _countdownTimer;
        private Brush _sendCodeButtonBackground;
        /// <summary>
        /// One delegate created in the constructor, so the same instance is attached in
        /// StartCountdown and detached in CleanupCountdownTimer.
        /// </summary>
        private readonly ElapsedEventHandler _countdownElapsedHandler;
        private ObservableCollection<RichTextSegment> _agreementSegments;
        private ObservableCollection<RichTextSegment> _loginSegments;
        /// <summary>
        /// Created lazily on first need and then reused. It is restarted on every qualifying email
        /// edit and stops itself after one tick.
        /// </summary>
        private DispatcherTimer _getCodeNudgeTimer;
        private bool _showGetCodeNudge;
        private bool _hasEmailFormatError;
        private bool _hasVerificationCodeFormatError;
        private bool _hasPasswordFormatError;
        private bool _isSendingCode;

        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email
        {
            get => _email;
            set
            {
                // Raises IsEmailEmpty too, because that value is derived from Email and has no
                // field of its own to notify for it.
                _email = value;
                OnPropertyChanged(nameof(Email));
                OnPropertyChanged(nameof(IsEmailEmpty));

                // Edits clear old error and status text, but only when there is text to clear.
                if (!string.IsNullOrEmpty(ErrorMessage))
                    ErrorMessage = string.Empty;
                if (!string.IsNullOrEmpty(StatusMessage))
                    StatusMessage = string.Empty;
                // Each keystroke hides the nudge and restarts its 2-second wait, so the hint
                // appears only once typing pauses on a valid address.
                UpdateGetCodeNudgeState();
                // Makes both commands re-evaluate, since both depend on Email being non-blank.
                CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// 验证码
        /// </summary>
        public string VerificationCode
        {
            get => _verificationCode;
            set
            {
                _verificationCode = value;
                OnPropertyChanged(nameof(VerificationCode));

                // Same clearing rule as Email: typing a code removes the message left by the last
                // attempt.
                if (!string.IsNullOrEmpty(ErrorMessage))
                    ErrorMessage = string.Empty;
                if (!string.IsNullOrEmpty(StatusMessage))
                    StatusMessage = string.Empty;
                CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));

                // Same clearing rule as the other inputs.
                if (!string.IsNullOrEmpty(ErrorMessage))
                    ErrorMessage = string.Empty;
                if (!string.IsNullOrEmpty(StatusMessage))
                    StatusMessage = string.Empty;
                CommandManagerHelper.InvalidateRequerySuggested();
                // IsPasswordEmpty is computed from Password, so its notification has to follow
                // every assignment.
                OnPropertyChanged(nameof(IsPasswordEmpty));
            }
        }

        /// <summary>
        /// IsPasswordEmpty 属性
        /// </summary>
        public bool IsPasswordEmpty => string.IsNullOrEmpty(Password);

        /// <summary>
        /// 判断主文本框是否为空（用于IsEmptyStateTrigger触发器）
        /// </summary>
        public bool IsEmailEmpty => string.IsNullOrEmpty(Email);

        /// <summary>
        /// Set by the view through SetEmailFormatErrorState. Both CanExecuteGetCode and
        /// CanExecuteRegister refuse while it is true.
        /// </summary>
        public bool HasEmailFormatError
        {
            get => _hasEmailFormatError;
            set
            {
                // The equality guard skips both the notification and the command requery when the
                // flag does not change.
                if (_hasEmailFormatError == value) return;
                _hasEmailFormatError = value;
                OnPropertyChanged(nameof(HasEmailFormatError));
                CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Set by the view. Only CanExecuteRegister reads it.
        /// </summary>
        public bool HasVerificationCodeFormatError
        {
            get => _hasVerificationCodeFormatError;
            set
            {
                if (_hasVerificationCodeFormatError == value) return;
                _hasVerificationCodeFormatError = value;
                OnPropertyChanged(nameof(HasVerificationCodeFormatError));
                CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Set by the view. Only CanExecuteRegister reads it, and ExecuteRegisterAsync itself
        /// checks only that the password is not blank.
        /// </summary>
        public bool HasPasswordFormatError
        {
            get => _hasPasswordFormatError;
            set
            {
                if (_hasPasswordFormatError == value) return;
                _hasPasswordFormatError = value;
                OnPropertyChanged(nameof(HasPasswordFormatError));
                CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// 状态消息
        /// </summary>
        public string StatusMessage
        {
            get => _statusMessage;
            set
            {
                _statusMessage = value;
                OnPropertyChanged(nameof(StatusMessage));
            }
        }

        public ObservableCollection<RichTextSegment> AgreementSegments
        {
            get => _agreementSegments;
            private set => SetProperty(ref _agreementSegments, value);
        }

        public ObservableCollection<RichTextSegment> LoginSegments
        {
            get => _loginSegments;
            private set => SetProperty(ref _loginSegments, value);
        }

        /// <summary>
        /// 是否忙碌中
        /// </summary>
        public bool IsBusy
        {
            // Has no field of its own. It reads and writes the base class's IsLoading, so both
            // names change together.
            get => IsLoading;
            set
            {
                IsLoading = value;
                OnPropertyChanged(nameof(IsBusy));
                // Requery disables both commands for as long as a registration is running.
                CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// True only while a send request is running. Both CanExecute predicates refuse during that
        /// time, so register and resend cannot overlap a send.
        /// </summary>
        public bool IsSendingCode
        {
            get => _isSendingCode;
            set
            {
                _isSendingCode = value;
                OnPropertyChanged(nameof(IsSendingCode));
                CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// 倒计时文本
        /// </summary>
        public string CountdownText
        {
            // Also serves as the send button's label: "Get Code" when idle and "59s", "58s" and so
            // on during the countdown.
            get => _countdownText;
            set
            {
                _countdownText = value;
                OnPropertyChanged(nameof(CountdownText));
            }
        }

        /// <summary>
        /// 发送验证码按钮是否可用
        /// </summary>
        public bool IsSendCodeEnabled
        {
            // False for the length of the countdown, and CanExecuteGetCode requires it.
            // UpdateGetCodeNudgeState also reads it to suppress the hint.
            get => _isSendCodeEnabled;
            set
            {
                _isSendCodeEnabled = value;
                OnPropertyChanged(nameof(IsSendCodeEnabled));
                CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// 发送验证码按钮背景画刷
        /// </summary>
        public Brush SendCodeButtonBackground
        {
            get => _sendCodeButtonBackground;
            set
            {
                _sendCodeButtonBackground = value;
                OnPropertyChanged(nameof(SendCodeButtonBackground));
            }
        }

        /// <summary>
        /// Set false on every email edit and set true only by the nudge timer's tick.
        /// </summary>
        public bool ShowGetCodeNudge
        {
            get => _showGetCodeNudge;
            set
            {
                _showGetCodeNudge = value;
                OnPropertyChanged(nameof(ShowGetCodeNudge));
            }
        }

        /// <summary>
        /// 注册命令
        /// </summary>
        public ICommand RegisterCommand { get; }

        /// <summary>
        /// 获取验证码命令
        /// </summary>
        public ICommand GetCodeCommand { get; }

        /// <summary>
        /// 返回命令
        /// </summary>
        public ICommand BackCommand { get; }

        /// <summary>
        /// Starts true in the constructor, which writes the field directly, so no change
        /// notification is raised at construction.
        /// </summary>
        private bool _isAgreementChecked;
        /// <summary>
        /// 是否已勾选同意用户协议
        /// </summary>
        public bool IsAgreementChecked
        {
            get => _isAgreementChecked;
            set
            {
                _isAgreementChecked = value;
                OnPropertyChanged(nameof(IsAgreementChecked));
                CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// 帮助命令
        /// </summary>
        public ICommand HelpCommand { get; }

        /// <summary>
        /// 服务条款命令
        /// </summary>
        public ICommand TermsCommand { get; }

        /// <summary>
        /// 隐私政策命令
        /// </summary>
        public ICommand PrivacyCommand { get; }

        /// <summary>
        /// 安全获取 Brush 资源（找不到时返回 fallback 或 Transparent）
        /// </summary>
        private static Brush GetSafeBrush(string resourceKey, Brush fallbackBrush = null)
        {
            // Returns the application resource when Application.Current exists and the key
            // resolves to a Brush. Otherwise it returns the fallback, or Transparent when no
            // fallback is given, so callers never receive null.
            var app = Application.Current;
            if (app?.TryFindResource(resourceKey) is Brush b) return b;
            return fallbackBrush ?? Brushes.Transparent;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public RegisterViewModel(MainViewModel mainViewModel, string email = "")
        {
            _mainViewModel = mainViewModel;
            _email = email;
            _password = string.Empty;
            _verificationCode = string.Empty;
            
            // 初始化服务
            _accountService = new AccountService(new ApiClient(), null, AccountCenterManager.Instance.Logger);
            _passwordResetService = new PasswordResetService(new ApiClient(), null);
            _localCacheService = new Services.Services.LocalCacheService();

            // 初始化倒计时处理器
            _countdownElapsedHandler = CountdownTimer_Elapsed;
            // 初始化倒计时相关属性
            _isAgreementChecked = true; // 默认勾选
            // The button label starts as the localized send text, with an English fallback when
            // the key is missing.
            CountdownText = LanguageManager.GetString("Lang_Reg_Send") ?? "Get Code";
            IsSendCodeEnabled = true;
            // The normal background is set here. StartCountdown switches it to the disabled brush,
            // and the timer's final tick switches it back.
            SendCodeButtonBackground = GetSafeBrush("Ac_Brush_PrimaryButtonBackgroundNormal");
            
            // 初始化命令
            RegisterCommand = new RelayCommand(async () => await ExecuteRegisterAsync(), CanExecuteRegister);
            // Both async commands pair with a predicate that the property setters refresh through
            // InvalidateRequerySuggested.
            GetCodeCommand = new RelayCommand(async () => await ExecuteGetCodeAsync(), CanExecuteGetCode);
            BackCommand = new RelayCommand(ExecuteBack);
            HelpCommand = new RelayCommand(ExecuteHelp);
            TermsCommand = new RelayCommand(ExecuteTerms);
            PrivacyCommand = new RelayCommand(ExecutePrivacy);
            
            // This runs after the commands are assigned because the hyperlink segments capture
            // BackCommand, TermsCommand and PrivacyCommand. Building the segments earlier would
            // embed null commands.
            UpdateAgreementText();
            UpdateLoginText();

            // 监听语言变化
            LanguageManager.AddLanguageChangedHandler(OnLanguageChanged);
        }
        
        /// <summary>
        /// 语言变化处理
        /// </summary>
        private void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            // Only the segment lists are rebuilt here. The countdown button label is set from the
            // language string when the countdown resets.
            UpdateAgreementText();
            UpdateLoginText();
        }

        private void UpdateLoginText()
        {
            // The template marks where the login link goes with %1, and each string has an English
            // fallback.
            var template = LanguageManager.GetString("Lang_Reg_Alreadyhaveanaccount") ?? "Already have an account? %1";
            var loginText = LanguageManager.GetString("Lang_Reg_Login") ?? "Log in";

            var segments = new ObservableCollection<RichTextSegment>();

            // Ordinal search, so the placeholder is matched exactly whatever the current culture.
            var placeholderIndex = template.IndexOf("%1", StringComparison.Ordinal);
            if (placeholderIndex >= 0)
            {
                var before = template.Substring(0, placeholderIndex);
                // Adding 2 skips the two-character placeholder. For the fallback template, before
                // becomes "Already have an account? " and after is empty, so only two segments are
                // added.
                var after = template.Substring(placeholderIndex + 2);

                if (!string.IsNullOrEmpty(before))
                    segments.Add(new RichTextSegment
                    {
                        Text = before,
                        ForegroundResourceKey = "Ac_Brush_TextSecondaryBrush",
                        FontSizeResourceKey = "Ac_Size_CaptionFontSize"
                    });

                // The inline link is bold, uses the brand colour, and runs BackCommand, the same
                // action as the page's back button.
                segments.Add(new RichTextSegment
                {
                    Text = loginText,
                    IsHyperlink = true,
                    Command = BackCommand,
                    ForegroundResourceKey = "Ac_Brush_BrandColorBrush",
                    FontSizeResourceKey = "Ac_Size_CaptionFontSize",
                    FontWeight = FontWeights.Bold
                });

                if (!string.IsNullOrEmpty(after))
                    segments.Add(new RichTextSegment
                    {
                        Text = after,
                        ForegroundResourceKey = "Ac_Brush_TextSecondaryBrush",
                        FontSizeResourceKey = "Ac_Size_CaptionFontSize"
                    });
            }
            else
            {
                // If the template has no placeholder, the whole text is shown plain and there is
                // no login link.
                segments.Add(new RichTextSegment
                {
                    Text = template,
                    ForegroundResourceKey = "Ac_Brush_TextSecondaryBrush",
                    FontSizeResourceKey = "Ac_Size_CaptionFontSize"
                });
            }

            // Replacing the whole collection raises a single property change for the view instead
            // of one per item.
            LoginSegments = segments;
        }

        private void UpdateAgreementText()
        {
            // All three strings fall back to empty. An empty template has no placeholders, so it
            // ends in the plain-text branch with an empty segment.
            var template = LanguageManager.GetString("Lang_Reg_Pleasereadtheand") ?? string.Empty;
            var userAgreement = LanguageManager.GetString("Lang_Reg_UserAgreement") ?? string.Empty;
            var privacyPolicy = LanguageManager.GetString("Lang_Reg_PrivacyPolicy") ?? string.Empty;

            // 根据占位符顺序拼接文本片段，实现内嵌超链接效果
            var idx1 = template.IndexOf("%1", StringComparison.Ordinal);
            var idx2 = template.IndexOf("%2", StringComparison.Ordinal);
            var segments = new ObservableCollection<RichTextSegment>();

            // The split happens only when %1 appears before %2. A missing placeholder or a
            // reversed order falls through to plain text.
            if (idx1 >= 0 && idx2 > idx1)
            {
                // 假设模板形如：Before %1 Between %2 After
                var before = template.Substring(0, idx1);
                // Worked example: for "Read the %1 and %2", idx1 is 9 and idx2 is 16. before is
                // "Read the ", between is Substring(11, 5), which is " and ", and after is
                // Substring(18), which is empty and so skipped.
                var between = template.Substring(idx1 + 2, idx2 - (idx1 + 2));
                var after = template.Substring(idx2 + 2);

                if (!string.IsNullOrEmpty(before))
                    segments.Add(new RichTextSegment
                    {
                        Text = before,
                        ForegroundResourceKey = "Ac_Brush_TextSecondaryBrush",
                        FontSizeResourceKey = "Ac_Size_CaptionFontSize"
                    });

                // The first link is underlined, uses the hyperlink brush and opens the terms
                // through TermsCommand.
                segments.Add(new RichTextSegment
                {
                    Text = userAgreement,
                    IsHyperlink = true,
                    Command = TermsCommand,
                    ForegroundResourceKey = "Ac_Brush_HyperlinkTextNormal",
                    FontSizeResourceKey = "Ac_Size_CaptionFontSize",
                    TextDecorations = TextDecorations.Underline
                });

                if (!string.IsNullOrEmpty(between))
                    segments.Add(new RichTextSegment
                    {
                        Text = between,
                        ForegroundResourceKey = "Ac_Brush_TextSecondaryBrush",
                        FontSizeResourceKey = "Ac_Size_CaptionFontSize"
                    });

                // The second link opens the privacy policy through PrivacyCommand. Empty between
                // and after pieces are skipped, but both links are always added.
                segments.Add(new RichTextSegment
                {
                    Text = privacyPolicy,
                    IsHyperlink = true,
                    Command = PrivacyCommand,
                    ForegroundResourceKey = "Ac_Brush_HyperlinkTextNormal",
                    FontSizeResourceKey = "Ac_Size_CaptionFontSize",
                    TextDecorations = TextDecorations.Underline
                });

                if (!string.IsNullOrEmpty(after))
                    segments.Add(new RichTextSegment
                    {
                        Text = after,
                        ForegroundResourceKey = "Ac_Brush_TextSecondaryBrush",
                        FontSizeResourceKey = "Ac_Size_CaptionFontSize"
                    });
            }
            else
            {
                // 兜底：模板异常时直接显示普通文本
                segments.Add(new RichTextSegment
                {
                    Text = template,
                    ForegroundResourceKey = "Ac_Brush_TextSecondaryBrush",
                    FontSizeResourceKey = "Ac_Size_CaptionFontSize"
                });
            }

            // Setting the property through SetProperty notifies the view that the whole collection
            // was replaced.
            AgreementSegments = segments;
        }

        /// <summary>
        /// 判断是否可以执行获取验证码
        /// </summary>
        private bool CanExecuteGetCode()
        {
            // All five conditions must hold. IsSendCodeEnabled stays false for the whole
            // countdown, and the format flag comes from the view's own validation.
            return !IsBusy
                   && !IsSendingCode
                   && IsSendCodeEnabled
                   && !string.IsNullOrWhiteSpace(Email)
                   && !HasEmailFormatError;
        }

        /// <summary>
        /// 获取验证码
        /// </summary>
        private async Task ExecuteGetCodeAsync()
        {
            // The click event is fired before any work, so every press is counted, including ones
            // that later fail.
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_RegistrationPage", "Click_GetCode");

            // The flag limits the result event to one firing per call, whichever branch or catch
            // block reaches it.
            bool triggerGaReported = false;
            Action<bool, string> fireGetCodeResultGa = (success, errorLabel) =>
            {
                if (triggerGaReported)
                {
                    return;
                }

                triggerGaReported = true;
                AccountCenterManager.Instance?.SafeFireGaEvent(
                    "AccountV3_RegistrationPage",
                    "Trigger_GetCode",
                    GaEventHelper.BuildResultLabels(success, errorLabel));
            };

            try
            {
                // 开始发送
                IsSendingCode = true;
                ErrorMessage = string.Empty;
                // The old token is dropped before the request, so a failed resend leaves no token
                // and registration will refuse until a later send succeeds.
                _verificationToken = string.Empty;
                
                // 构造注册验证码发送请求
                var captchaRequest = new CaptchaRequest
                {
                    Email = Email,
                    Type = 2, // 邮箱验证码类型
                    Scene = 1 // 场景值1
                };

                // 使用PasswordResetService发送验证码到 EmailCaptcha
                var result = await _passwordResetService.SendVerificationCodeAsync(captchaRequest, CancellationToken.None);
                
                // On success the send time and token are recorded, the nudge is hidden and the
                // countdown starts before the confirmation message is shown.
                if (result.Success)
                {
                    fireGetCodeResultGa(true, null);
                    _codeSentTime = DateTime.Now;
                    _verificationToken = result.Token;
                    ShowGetCodeNudge = false;
                    StartCountdown();
                    SuccessMessage = LanguageManager.GetString("Lang_Global_VerificationCodeSent") ?? "The verification code has been sent to your email, please check it.";
                }
                else
                {
                    // The failure label comes from the result code, whatever message is shown to
                    // the user.
                    fireGetCodeResultGa(false, ErrorMessageResolver.ResolveGaErrorLabel(result.Code));

                    // An already-registered email is shown as a warning rather than an error, and
                    // no countdown starts.
                    if (ErrorMessageResolver.IsEmailAlreadyRegistered(result.Code, result.ErrorMessage))
                    {
                        WarningMessage = LanguageManager.GetString("Lang_Global_Thisaccountalreadyexists") ?? "This account already exists";
                    }
                    else
                    {
                        ErrorMessage = ErrorMessageResolver.ResolveSendCodeError(result.Code, result.ErrorMessage);
                    }
                }
            }
            catch (TaskCanceledException)
            {
                ErrorMessage = ErrorMessageResolver.ResolveTimeoutError();
                fireGetCodeResultGa(false, ErrorMessageResolver.ResolveGaErrorLabel((int)System.Net.HttpStatusCode.RequestTimeout));
            }
            catch (TimeoutException)
            {
                ErrorMessage = ErrorMessageResolver.ResolveTimeoutError();
                fireGetCodeResultGa(false, ErrorMessageResolver.ResolveGaErrorLabel((int)System.Net.HttpStatusCode.RequestTimeout));
            }
            catch (Exception)
            {
                ErrorMessage = ErrorMessageResolver.ResolveNetworkError();
                fireGetCodeResultGa(false, ErrorMessageResolver.ResolveGaErrorLabel(-1));
            }
            finally
            {
                // 结束发送
                IsSendingCode = false;
            }
        }

        /// <summary>
        /// 判断是否可以执行注册
        /// </summary>
        private bool CanExecuteRegister()
        {
            // Unlike CanExecuteGetCode, this does not require a token or an expired countdown. The
            // token is checked inside ExecuteRegisterAsync instead.
            if (IsBusy || IsSendingCode)
                return false;

            if (string.IsNullOrWhiteSpace(Email))
                return false;

            if (string.IsNullOrWhiteSpace(VerificationCode))
                return false;

            if (string.IsNullOrWhiteSpace(Password))
                return false;

            // The agreement must be ticked, and none of the three view-reported format flags may
            // be set.
            if (!IsAgreementChecked)
                return false;

            if (HasEmailFormatError || HasVerificationCodeFormatError || HasPasswordFormatError)
                return false;

            return true;
        }

        /// <summary>
        /// 执行注册 - 直接操作
        /// </summary>
        private async Task ExecuteRegisterAsync()
        {
            // Fired on every press, before validation.
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_RegistrationPage", "Click_RegPop_Reg");

            // The code is written back only when trimming changes it, so the setter's clearing and
            // requery run only when needed. For example, " 1234 " becomes "1234".
            if (!string.IsNullOrEmpty(VerificationCode))
            {
                var trimmedCode = VerificationCode.Trim();
                if (!string.Equals(trimmedCode, VerificationCode, StringComparison.Ordinal))
                    VerificationCode = trimmedCode;
            }

            // These checks repeat parts of CanExecuteRegister so that calling the command directly
            // still shows a specific message instead of doing nothing.
            if (!IsAgreementChecked)
            {
                ErrorMessage = LanguageManager.GetString("Lang_Global_PleasereadandagreetotheUserAgreementandPrivacyPolicy") ?? "Please read and agree to the User Agreement and Privacy Policy";
                return;
            }

            // Checked after trimming, so a code of only spaces is now empty and rejected here.
            if (string.IsNullOrWhiteSpace(VerificationCode))
            {
                ErrorMessage = LanguageManager.GetString("Lang_Global_Invalidverificationcode") ?? "Invalid verification code";
                return;
            }

            // 验证验证码有效期（30分钟）
            if (_codeSentTime.HasValue && (DateTime.Now - _codeSentTime.Value).TotalMinutes > 30)
            {
                ErrorMessage = LanguageManager.GetString("Lang_Global_VerificationCodeErrorOrExpired") ?? "The verification code is wrong or has expired, please resend code and try again.";
                return;
            }

            // 基础密码校验
            if (string.IsNullOrWhiteSpace(Password))
            {
                // Only blankness is checked here. Any stricter rule reaches this method only
                // through HasPasswordFormatError, which gates the command.
                ErrorMessage = LanguageManager.GetString("Lang_PwdReset_PasswordStrengthError") ?? "The password must be 8-100 characters, containing at least two combinations of numbers, letters, and symbols";
                return;
            }

            // 验证验证Token
            if (string.IsNullOrWhiteSpace(_verificationToken))
            {
                // Reached when no send has succeeded in this view model, or when the last send
                // failed and cleared the token.
                ErrorMessage = LanguageManager.GetString("Lang_Global_VerificationCodeErrorOrExpired") ?? "Verification code error or expired.";
                return;
            }

            // Timing starts after validation. The reported value is seconds with one decimal, so
            // 2345 ms becomes "2.3".
            var stopwatch = Stopwatch.StartNew();
            bool registerGaReported = false;
            // Fires the Trigger_Reg event at most once with the elapsed time. On the exception
            // paths the stopwatch is still running when it is read.
            Action<bool, string> fireRegisterGa = (success, errorLabel) =>
            {
                if (registerGaReported)
                {
                    return;
                }

                registerGaReported = true;
                AccountCenterManager.Instance?.SafeFireGaEvent(
                    "AccountV3_RegistrationPage",
                    "Trigger_Reg",
                    GaEventHelper.BuildTimedResultLabels(success, (stopwatch.ElapsedMilliseconds / 1000.0).ToString("F1"), errorLabel));
            };

            try
            {
                // IsBusy stays true through the login call and the two-second delay below, so both
                // commands stay disabled until the finally block.
                IsBusy = true;
                StatusMessage = string.Empty;
                ErrorMessage = string.Empty;

                var productId = _mainViewModel.ProductId;
                // The brand id is passed only when the configured product has one greater than
                // zero; otherwise null is sent.
                var result = await _accountService.RegisterAsync(
                    Email,
                    Password,
                    VerificationCode,
                    _verificationToken,
                    productId,
                    ConfigManager.Instance.Product?.BrandId > 0 ? ConfigManager.Instance.Product.BrandId : (int?)null,
                    CancellationToken.None);

                stopwatch.Stop();

                // A null result counts as a failure. Its event label uses -1, and the message
                // lookups use code 0 and a null message.
                if (result == null || !result.Success)
                {
                    fireRegisterGa(false, result == null
                        ? ErrorMessageResolver.ResolveGaErrorLabel(-1)
                        : ErrorMessageResolver.ResolveGaErrorLabel(result.Code));

                    var serverMessage = result?.Message;
                    // As with sending, an already-registered email ends as a warning and the
                    // method returns.
                    if (ErrorMessageResolver.IsEmailAlreadyRegistered(result?.Code ?? 0, serverMessage))
                    {
                        WarningMessage = LanguageManager.GetString("Lang_Global_Thisaccountalreadyexists") ?? "This account already exists";
                        return;
                    }

                    ErrorMessage = ErrorMessageResolver.ResolveServerError(
                        result?.Code ?? 0,
                        serverMessage);
                    return;
                }

                // Registration success is reported before the login attempt, so a later login
                // failure is not counted as a failed registration.
                fireRegisterGa(true, null);

                // 接口未返回 Data，通过 Email + Password 登录获取登录信息
                var loginResult = await _accountService.LoginAsync(Email, Password, _mainViewModel.ProductId, CancellationToken.None);
                // Login counts only if it returns code 200 with data and a non-blank access token.
                // Otherwise the network error is shown and the page stays open, even though the
                // account now exists.
                if (loginResult == null || loginResult.Code != (int)HttpStatusCode.OK || loginResult.Data == null || string.IsNullOrWhiteSpace(loginResult.Data.AccessToken))
                {
                    ErrorMessage = ErrorMessageResolver.ResolveNetworkError();
                    return;
                }

                SuccessMessage = LanguageManager.GetString("Lang_Global_RegistrationsuccessfulLoggingin") ?? "Registration successful. Logging in...";
                // ConfigureAwait(true) resumes on the UI context, so the navigation below runs on
                // the dispatcher after the success message has been visible for two seconds.
                await Task.Delay(TimeSpan.FromSeconds(2)).ConfigureAwait(true);


                // 登录成功后跳转到登录成功页面
                loginResult.Data.Password = Password;
                // The typed password is copied into the login data, and remember-password is
                // forced on before the data is handed to LoginSuccessViewModel.
                loginResult.Data.RememberPassword = true; // 注册成功，默认记住
                _mainViewModel.NavigateToIfCurrent(this, new LoginSuccessViewModel(
                    _mainViewModel,
                    loginResult.Data,
                    null,
                    null,
                    null));
            }
            catch (TaskCanceledException)
            {
                ErrorMessage = ErrorMessageResolver.ResolveTimeoutError();
                fireRegisterGa(false, ErrorMessageResolver.ResolveGaErrorLabel((int)System.Net.HttpStatusCode.RequestTimeout));
            }
            catch (TimeoutException)
            {
                ErrorMessage = ErrorMessageResolver.ResolveTimeoutError();
                fireRegisterGa(false, ErrorMessageResolver.ResolveGaErrorLabel((int)System.Net.HttpStatusCode.RequestTimeout));
            }
            catch (Exception)
            {
                ErrorMessage = ErrorMessageResolver.ResolveNetworkError();
                fireRegisterGa(false, ErrorMessageResolver.ResolveGaErrorLabel(-1));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Entry point for the view's own validation. It sets the flag, and the setter triggers the
        /// command requery.
        /// </summary>
        public void SetEmailFormatErrorState(bool hasError)
        {
            HasEmailFormatError = hasError;
        }

        /// <summary>
        /// Same pattern for the verification code flag.
        /// </summary>
        public void SetVerificationCodeFormatErrorState(bool hasError)
        {
            HasVerificationCodeFormatError = hasError;
        }

        /// <summary>
        /// Same pattern for the password flag.
        /// </summary>
        public void SetPasswordFormatErrorState(bool hasError)
        {
            HasPasswordFormatError = hasError;
        }

        /// <summary>
        /// 执行帮助 - 直接操作
        /// </summary>
        private void ExecuteHelp()
        {
            // Opens the help page with an empty string as its second argument.
            _mainViewModel.NavigateToIfCurrent(this, new LoginHelpViewModel(_mainViewModel, ""));
        }

        /// <summary>
        /// 执行服务条款 - 直接操作
        /// </summary>
        private void ExecuteTerms()
        {
            // Fires the click event, then passes a link key, the terms URL and two labels to
            // NotifyExternalLinkRequest. That manager decides how the link is opened.
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_RegistrationPage", "Click_Agreement");
            AccountCenterManager.Instance?.NotifyExternalLinkRequest(
                "dcc_link_terms",
                "https://www.vendor.example/terms-and-conditions.html",
                "tc",
                "Register");
        }

        /// <summary>
        /// 执行隐私政策 - 直接操作
        /// </summary>
        private void ExecutePrivacy()
        {
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_RegistrationPage", "Click_Privacy");
            // The current product id is added as the pid parameter on the privacy link request.
            var currentPid = _mainViewModel.ProductId;

            AccountCenterManager.Instance.NotifyExternalLinkRequest(
                "privacy_link",
                "https://www.vendor.example/privacy.html",
                "p",
                "RegisterView.Privacy",
                new System.Collections.Generic.Dictionary<string, string>
                {
                    { "pid", currentPid.ToString() }
                });
        }

        /// <summary>
        /// 执行返回 - 直接操作
        /// </summary>
        private void ExecuteBack()
        {
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_RegistrationPage", "Click_Reg_GoLogin");
            // A new email-input page is created with the typed email already filled in, so going
            // back keeps the user's input.
            var emailInputViewModel = new EmailInputViewModel(_mainViewModel);
            emailInputViewModel.Email = Email; // 保留已输入的邮箱
            _mainViewModel.NavigateToIfCurrent(this, emailInputViewModel);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public override void Dispose()
        {
            // Stops the countdown and nudge timers, then removes the handler from LanguageManager,
            // which is called statically, so language changes stop rebuilding segments on this
            // instance.
            CleanupCountdownTimer();
            StopGetCodeNudgeTimer();
            LanguageManager.RemoveLanguageChangedHandler(OnLanguageChanged);
            base.Dispose();
        }

        /// <summary>
        /// 开始倒计时
        /// </summary>
        private void StartCountdown()
        {
            // 清理旧的计时器
            CleanupCountdownTimer();
            
            // The cleanup call just above disposes any running timer first, so a resend restarts
            // from 60 instead of leaving two timers decrementing the same counter.
            _countdownSeconds = 60;
            // The button is disabled and labelled "60s" before the first tick. The disabled brush
            // is applied next.
            IsSendCodeEnabled = false; // 立即禁用按钮
            CountdownText = $"{_countdownSeconds}s"; // 显示60s
            
            // 使用 Static 资源 - 设置为disabled状态背景色
            SendCodeButtonBackground = GetSafeBrush("Ac_Brush_PrimaryButtonBackgroundDisabled");

            // Fires every 1000 ms on a thread-pool thread. Each tick takes one second off, so the
            // 60th tick brings the count to 0 and restores the button.
            _countdownTimer = new System.Timers.Timer(1000);
            _countdownTimer.Elapsed += _countdownElapsedHandler;
            _countdownTimer.Start();
        }

        private void UpdateGetCodeNudgeState()
        {
            // Every call hides the nudge first. It can reappear only when the timer's tick fires
            // later.
            ShowGetCodeNudge = false;

            // No nudge while a send is running or during the countdown.
            if (!IsSendCodeEnabled || IsSendingCode)
            {
                StopGetCodeNudgeTimer();
                return;
            }

            // The wait starts only when no token exists yet and the email is non-blank and passes
            // StringUtils.IsValidEmail.
            if (string.IsNullOrWhiteSpace(_verificationToken) &&
                !string.IsNullOrWhiteSpace(Email) &&
                Utils.StringUtils.IsValidEmail(Email))
            {
                // Created once, so the Tick handler is attached only once no matter how many times
                // the email changes.
                if (_getCodeNudgeTimer == null)
                {
                    _getCodeNudgeTimer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromSeconds(2)
                    };
                    _getCodeNudgeTimer.Tick += (s, e) =>
                    {
                        // The timer stops itself first, so it acts as a one-shot timer.
                        StopGetCodeNudgeTimer();

                        // The conditions are checked again because the send state or the email may
                        // have changed during the 2-second wait.
                        if (string.IsNullOrWhiteSpace(_verificationToken) &&
                            IsSendCodeEnabled &&
                            !IsSendingCode &&
                            Utils.StringUtils.IsValidEmail(Email))
                        {
                            ShowGetCodeNudge = true;
                        }
                    };
                }

                // Stop followed by Start restarts the full 2-second interval, so each keystroke
                // postpones the nudge.
                _getCodeNudgeTimer.Stop();
                _getCodeNudgeTimer.Start();
                return;
            }

            // An invalid or blank email, or an existing token, cancels any pending nudge.
            StopGetCodeNudgeTimer();
        }

        private void StopGetCodeNudgeTimer()
        {
            // Does nothing before the timer is first created. The timer object is kept for reuse
            // rather than disposed.
            _getCodeNudgeTimer?.Stop();
        }

        /// <summary>
        /// 清理倒计时资源
        /// </summary>
        private void CleanupCountdownTimer()
        {
            // Does nothing when no countdown timer exists. Otherwise it detaches the handler,
            // stops and disposes the timer, and clears the field, so StartCountdown always begins
            // from a fresh timer.
            if (_countdownTimer != null)
            {
                _countdownTimer.Elapsed -= _countdownElapsedHandler;
                _countdownTimer.Stop();
                _countdownTimer.Dispose();
                _countdownTimer = null;
            }
        }

        /// <summary>
        /// 倒计时处理
        /// </summary>
        private void CountdownTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on the timer's thread, which is why all UI-bound properties below are set
            // through Dispatcher.BeginInvoke.
            _countdownSeconds--;
            
            // At zero the timer is stopped but kept. The next StartCountdown or Dispose disposes
            // it through CleanupCountdownTimer.
            if (_countdownSeconds <= 0)
            {
                if (_countdownTimer != null)
                {
                    _countdownTimer.Stop();
                }
                
                // Restores the enabled state, the localized send label and the normal brush, then
                // re-evaluates the nudge because the send button is available again.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    IsSendCodeEnabled = true;
                    CountdownText = LanguageManager.GetString("Lang_Reg_Send") ?? "Get Code";
                    SendCodeButtonBackground = GetSafeBrush("Ac_Brush_PrimaryButtonBackgroundNormal");
                    UpdateGetCodeNudgeState();
                }));
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Updates the button label to the seconds left, for example "42s".
                    CountdownText = $"{_countdownSeconds}s";
                }));
            }
        }
    }
}
