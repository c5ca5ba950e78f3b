/*
 * Password entry control whose two-way bindable Text is kept equal to HiddenPasswordBox.Password,
 * with the value checked whenever either HiddenPasswordBox or VisiblePasswordBox loses focus. A
 * private _isSyncing flag stops the Text change callback and the PasswordChanged handler from
 * feeding each other. Setting ErrorMessage drives HasError and raises ValidationStateChanged,
 * which host views listen to. Each commit ends in one bubbling routed event, TextCommitted or
 * ValidationFailed. The eye toggle flips IsPasswordVisible, moves focus to the matching box and
 * can report an analytics event.
 */
using System.Windows;
using AccountCenterV3.Utils.Helpers;
using System.Windows.Controls;
using AccountCenterV3.Services;
using AccountCenterV3.Views.Helpers;
using AccountCenterV3.Utils;
using AccountCenterV3.Views.Languages;

namespace AccountCenterV3.Views.UserControls
{
    public partial class PasswordInputControl : UserControl
    {
        /// <summary>
        /// Set while Text and HiddenPasswordBox.Password are being copied into each other; each
        /// side checks it first, so a write from one side does not come back as a second change and
        /// loop.
        /// </summary>
        private bool _isSyncing;

        /// <summary>
        /// Analytics category and action for the eye toggle; ToggleVisibility_Click sends nothing
        /// if either is null or empty, so clearing one turns reporting off for this instance.
        /// </summary>
        public static readonly DependencyProperty GaCategoryProperty =
            DependencyProperty.Register(
                nameof(GaCategory),
                typeof(string),
                typeof(PasswordInputControl),
                new PropertyMetadata("AccountV3_EnterPasswordPage"));

        public static readonly DependencyProperty GaActionProperty =
            DependencyProperty.Register(
                nameof(GaAction),
                typeof(string),
                typeof(PasswordInputControl),
                new PropertyMetadata("Click_PwdLoginPopup_EyeIcon"));

        public string GaCategory
        {
            get => (string)GetValue(GaCategoryProperty);
            set => SetValue(GaCategoryProperty, value);
        }

        public string GaAction
        {
            get => (string)GetValue(GaActionProperty);
            set => SetValue(GaActionProperty, value);
        }

        public PasswordInputControl()
        {
            InitializeComponent();
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Binds two-way by default, so a binding on Text gets typed and trimmed values back
        /// without setting Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                nameof(Text),
                typeof(string),
                typeof(PasswordInputControl),
                new FrameworkPropertyMetadata(
                    string.Empty,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnTextChanged));

        public string PlaceholderText
        {
            get => (string)GetValue(PlaceholderTextProperty);
            set => SetValue(PlaceholderTextProperty, value);
        }

        /// <summary>
        /// The default is read from LanguageManager once, when this static field is initialized, so
        /// a later language switch does not change it; a null lookup falls back to the English
        /// literal.
        /// </summary>
        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.Register(
                nameof(PlaceholderText),
                typeof(string),
                typeof(PasswordInputControl),
                new PropertyMetadata(LanguageManager.GetString("Lang_Reg_Pleaseenteryourpassword") ?? "Please enter your password"));

        public bool ValidateOnLostFocus
        {
            get => (bool)GetValue(ValidateOnLostFocusProperty);
            set => SetValue(ValidateOnLostFocusProperty, value);
        }

        /// <summary>
        /// When false, CommitText only trims and raises TextCommitted, with no strength check.
        /// </summary>
        public static readonly DependencyProperty ValidateOnLostFocusProperty =
            DependencyProperty.Register(
                nameof(ValidateOnLostFocus),
                typeof(bool),
                typeof(PasswordInputControl),
                new PropertyMetadata(true));

        public bool IsPasswordVisible
        {
            get => (bool)GetValue(IsPasswordVisibleProperty);
            set => SetValue(IsPasswordVisibleProperty, value);
        }

        public static readonly DependencyProperty IsPasswordVisibleProperty =
            DependencyProperty.Register(
                nameof(IsPasswordVisible),
                typeof(bool),
                typeof(PasswordInputControl),
                new PropertyMetadata(false));

        public bool HasError
        {
            get => (bool)GetValue(HasErrorProperty);
            set => SetValue(HasErrorProperty, value);
        }

        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.Register(
                nameof(HasError),
                typeof(bool),
                typeof(PasswordInputControl),
                new PropertyMetadata(false));

        public string ErrorMessage
        {
            get => (string)GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }

        /// <summary>
        /// Its change callback is the only place HasError is derived from the message and
        /// ValidationStateChanged is raised.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register(
                nameof(ErrorMessage),
                typeof(string),
                typeof(PasswordInputControl),
                new FrameworkPropertyMetadata(
                    string.Empty,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnErrorMessageChanged));

        public bool EnableRegCodeBypass
        {
            get => (bool)GetValue(EnableRegCodeBypassProperty);
            set => SetValue(EnableRegCodeBypassProperty, value);
        }

        /// <summary>
        /// When true, CommitText accepts without a strength check any input whose length is 25 or
        /// 32 once hyphens are removed.
        /// </summary>
        public static readonly DependencyProperty EnableRegCodeBypassProperty =
            DependencyProperty.Register(
                nameof(EnableRegCodeBypass),
                typeof(bool),
                typeof(PasswordInputControl),
                new PropertyMetadata(false));

        public string PasswordRuleErrorKey
        {
            get => (string)GetValue(PasswordRuleErrorKeyProperty);
            set => SetValue(PasswordRuleErrorKeyProperty, value);
        }

        /// <summary>
        /// LanguageManager key for the message shown after a failed strength check; if it resolves
        /// to null, the built-in key and then a literal are tried.
        /// </summary>
        public static readonly DependencyProperty PasswordRuleErrorKeyProperty =
            DependencyProperty.Register(
                nameof(PasswordRuleErrorKey),
                typeof(string),
                typeof(PasswordInputControl),
                new PropertyMetadata("Lang_PwdReset_PasswordStrengthError"));

        public bool ShowPasswordRuleHint
        {
            get => (bool)GetValue(ShowPasswordRuleHintProperty);
            set => SetValue(ShowPasswordRuleHintProperty, value);
        }

        public static readonly DependencyProperty ShowPasswordRuleHintProperty =
            DependencyProperty.Register(
                nameof(ShowPasswordRuleHint),
                typeof(bool),
                typeof(PasswordInputControl),
                new PropertyMetadata(true));

        public static readonly RoutedEvent TextCommittedEvent =
            EventManager.RegisterRoutedEvent(
                nameof(TextCommitted),
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(PasswordInputControl));

        public event RoutedEventHandler TextCommitted
        {
            add => AddHandler(TextCommittedEvent, value);
            remove => RemoveHandler(TextCommittedEvent, value);
        }

        public static readonly RoutedEvent ValidationFailedEvent =
            EventManager.RegisterRoutedEvent(
                nameof(ValidationFailed),
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(PasswordInputControl));

        public event RoutedEventHandler ValidationFailed
        {
            add => AddHandler(ValidationFailedEvent, value);
            remove => RemoveHandler(ValidationFailedEvent, value);
        }

        /// <summary>
        /// Raised from OnErrorMessageChanged with the new HasError value; WPF calls that callback
        /// only when ErrorMessage actually changes, so repeating the same message, or clearing an
        /// empty one, raises nothing.
        /// </summary>
        public event System.EventHandler<Helpers.RoutedValueEventArgs<bool>> ValidationStateChanged;

        /// <summary>
        /// Handles outside writes to Text, such as bindings or the trim in CommitText: it copies
        /// the value into HiddenPasswordBox and then clears any error, because the value that was
        /// checked is gone.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is PasswordInputControl control))
            {
                return;
            }

            // A change that started in HiddenPasswordBox_PasswordChanged already sits in the box;
            // returning here also skips the error reset below, so that handler does the reset
            // itself.
            if (control._isSyncing)
            {
                return;
            }

            control._isSyncing = true;
            // A null Text is written as an empty string, and the comparison skips a write that
            // would only raise PasswordChanged again.
            var newText = control.Text ?? string.Empty;
            if (control.HiddenPasswordBox.Password != newText)
            {
                control.HiddenPasswordBox.Password = newText;
            }
            control._isSyncing = false;

            // Runs after _isSyncing is cleared; emptying ErrorMessage goes through
            // OnErrorMessageChanged, which derives HasError again and notifies listeners if the
            // message was not already empty.
            control.HasError = false;
            control.ErrorMessage = string.Empty;
            CommandManagerHelper.InvalidateRequerySuggested();
        }

        /// <summary>
        /// HasError is true only when the message has visible characters; a message of " " gives
        /// false, and the event arguments carry that value.
        /// </summary>
        private static void OnErrorMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is PasswordInputControl control))
            {
                return;
            }

            control.HasError = !string.IsNullOrWhiteSpace(control.ErrorMessage);
            control.ValidationStateChanged?.Invoke(control, new Helpers.RoutedValueEventArgs<bool>(control.HasError));
        }

        /// <summary>
        /// Copies the typed password into Text with _isSyncing set, so OnTextChanged returns at
        /// once instead of writing the box again; that early return skips its error reset, so the
        /// error is cleared here and editing removes an old message.
        /// </summary>
        private void HiddenPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (_isSyncing)
            {
                return;
            }

            _isSyncing = true;
            Text = HiddenPasswordBox.Password;
            _isSyncing = false;
            HasError = false;
            ErrorMessage = string.Empty;
        }

        private void HiddenPasswordBox_LostFocus(object sender, RoutedEventArgs e)
        {
            CommitText();
        }

        private void VisiblePasswordBox_LostFocus(object sender, RoutedEventArgs e)
        {
            CommitText();
        }

        private void ToggleVisibility_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(GaCategory) && !string.IsNullOrEmpty(GaAction))
            {
                AccountCenterManager.Instance?.SafeFireGaEvent(GaCategory, GaAction);
            }
            IsPasswordVisible = !IsPasswordVisible;
            // Focus moves in a later dispatcher pass at Input priority, so it runs after this
            // click handler and the IsPasswordVisible change have finished.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (IsPasswordVisible)
                {
                    VisiblePasswordBox.Focus();
                    // The caret goes to the end so typing carries on after the existing
                    // characters; a null Text counts as length 0.
                    VisiblePasswordBox.CaretIndex = (VisiblePasswordBox.Text ?? string.Empty).Length;
                }
                else
                {
                    HiddenPasswordBox.Focus();
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Called from both boxes' LostFocus handlers. It trims the text and then either accepts it
        /// or rejects it; each path raises exactly one of TextCommitted or ValidationFailed.
        /// </summary>
        private void CommitText()
        {
            if (!string.IsNullOrEmpty(Text))
            {
                var trimmed = Text.Trim();
                // The ordinal comparison writes only when whitespace was really removed, for
                // example "  abc " becomes "abc"; the write goes through OnTextChanged, which
                // updates HiddenPasswordBox and clears errors.
                if (!string.Equals(trimmed, Text, System.StringComparison.Ordinal))
                {
                    Text = trimmed;
                }
            }

            // Blank input, or input with validation turned off, counts as committed rather than
            // failed, so an empty field shows no error.
            if (!ValidateOnLostFocus || string.IsNullOrWhiteSpace(Text))
            {
                HasError = false;
                ErrorMessage = string.Empty;
                RaiseEvent(new RoutedEventArgs(TextCommittedEvent, this));
                return;
            }

            // Example: "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY" has 29 characters and 25 once hyphens are
            // removed, so it qualifies when the bypass is enabled.
            var cleaned = Text.Replace("-", string.Empty);
            var isRegCode = cleaned.Length == 25 || cleaned.Length == 32;
            if (EnableRegCodeBypass && isRegCode)
            {
                HasError = false;
                ErrorMessage = string.Empty;
                RaiseEvent(new RoutedEventArgs(TextCommittedEvent, this));
                return;
            }

            // SecurityUtils decides the strength rule; the failure reason is only logged, together
            // with the length and not the text itself.
            if (!SecurityUtils.ValidatePasswordStrength(Text))
            {
                // Any exception while building or writing the log entry is swallowed, so the error
                // state and event below still happen.
                try
                {
                    var reason = SecurityUtils.GetPasswordValidationFailureReason(Text);
                    AccountCenterManager.Instance.Logger.Warn($"PasswordInput validation failed: {reason} (length: {Text?.Length ?? 0})");
                }
                catch
                {
                }
                // HasError is set first; assigning ErrorMessage then makes its callback derive
                // HasError from the message and raise ValidationStateChanged(true) when the
                // message changes.
                HasError = true;
                ErrorMessage = LanguageManager.GetString(PasswordRuleErrorKey)
                    ?? LanguageManager.GetString("Lang_PwdReset_PasswordStrengthError")
                    ?? "Password format error";
                RaiseEvent(new RoutedEventArgs(ValidationFailedEvent, this));
                return;
            }

            HasError = false;
            ErrorMessage = string.Empty;
            RaiseEvent(new RoutedEventArgs(TextCommittedEvent, this));
        }
    }
}
