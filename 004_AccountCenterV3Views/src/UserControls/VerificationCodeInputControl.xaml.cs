/*
 * A WPF input control for a verification code that keeps its text box limited to digits and at
 * most six characters, filtering at the keystroke, paste and text-change stages. Dependency
 * properties carry the text, the send-code button state, the countdown and the error display, and
 * a host view model can bind to them. When the box loses focus or Return is pressed, CommitText
 * trims the text and, if validation is on and the text is not blank, checks for exactly six
 * digits. It then raises the bubbling CommitRequested or ValidationFailed event. Any change to
 * ErrorMessage recomputes HasError and fires ValidationStateChanged, so the error flag follows the
 * message.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AccountCenterV3.Views.Helpers;

namespace AccountCenterV3.Views.UserControls
{
    /// <summary>
    /// Verification code input with optional Send code button.
    /// </summary>
    public partial class VerificationCodeInputControl : UserControl
    {
        /// <summary>
        /// Binds two-way by default, so when CommitText writes back a trimmed value, the binding
        /// source receives it without the binding needing Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                nameof(Text),
                typeof(string),
                typeof(VerificationCodeInputControl),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// The default is computed once, when the static field is initialised. It uses whatever
        /// language is current at that moment, and it falls back to the English literal when the
        /// lookup returns null.
        /// </summary>
        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.Register(
                nameof(PlaceholderText),
                typeof(string),
                typeof(VerificationCodeInputControl),
                new PropertyMetadata(Languages.LanguageManager.GetString("Lang_Reg_Verificationcode") ?? "Verification code"));

        public static readonly DependencyProperty CountdownTextProperty =
            DependencyProperty.Register(
                nameof(CountdownText),
                typeof(string),
                typeof(VerificationCodeInputControl),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty SendCodeCommandProperty =
            DependencyProperty.Register(
                nameof(SendCodeCommand),
                typeof(ICommand),
                typeof(VerificationCodeInputControl),
                new PropertyMetadata(null));

        public static readonly DependencyProperty IsSendCodeEnabledProperty =
            DependencyProperty.Register(
                nameof(IsSendCodeEnabled),
                typeof(bool),
                typeof(VerificationCodeInputControl),
                new PropertyMetadata(true));

        public static readonly DependencyProperty IsSendingCodeProperty =
            DependencyProperty.Register(
                nameof(IsSendingCode),
                typeof(bool),
                typeof(VerificationCodeInputControl),
                new PropertyMetadata(false));

        public static readonly DependencyProperty ErrorTextProperty =
            DependencyProperty.Register(
                nameof(ErrorText),
                typeof(string),
                typeof(VerificationCodeInputControl),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ShowInlineErrorProperty =
            DependencyProperty.Register(
                nameof(ShowInlineError),
                typeof(bool),
                typeof(VerificationCodeInputControl),
                new PropertyMetadata(false));

        /// <summary>
        /// Defaults to true. CommitText reads it on both paths, so turning it off skips validation
        /// for Return as well as for lost focus.
        /// </summary>
        public static readonly DependencyProperty ValidateOnLostFocusProperty =
            DependencyProperty.Register(
                nameof(ValidateOnLostFocus),
                typeof(bool),
                typeof(VerificationCodeInputControl),
                new PropertyMetadata(true));

        /// <summary>
        /// TextChanged and CommitText also write this directly. Those direct writes do not raise
        /// ValidationStateChanged; only a change to ErrorMessage does.
        /// </summary>
        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.Register(
                nameof(HasError),
                typeof(bool),
                typeof(VerificationCodeInputControl),
                new PropertyMetadata(false));

        /// <summary>
        /// Two-way, with a change callback that keeps HasError in step. The callback runs only when
        /// the effective value actually changes, so setting the same message twice raises nothing.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register(
                nameof(ErrorMessage),
                typeof(string),
                typeof(VerificationCodeInputControl),
                new FrameworkPropertyMetadata(
                    string.Empty,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnErrorMessageChanged));

        public static readonly DependencyProperty ShowSendCodeButtonProperty =
            DependencyProperty.Register(
                nameof(ShowSendCodeButton),
                typeof(bool),
                typeof(VerificationCodeInputControl),
                new PropertyMetadata(true));

        /// <summary>
        /// The default puts 10 units of space on the left of the send button and none elsewhere.
        /// </summary>
        public static readonly DependencyProperty SendButtonMarginProperty =
            DependencyProperty.Register(
                nameof(SendButtonMargin),
                typeof(Thickness),
                typeof(VerificationCodeInputControl),
                new PropertyMetadata(new Thickness(10, 0, 0, 0)));

        public static readonly DependencyProperty ShowNudgeProperty =
            DependencyProperty.Register(
                nameof(ShowNudge),
                typeof(bool),
                typeof(VerificationCodeInputControl),
                new PropertyMetadata(false));

        public static readonly DependencyProperty NudgeTextProperty =
            DependencyProperty.Register(
                nameof(NudgeText),
                typeof(string),
                typeof(VerificationCodeInputControl),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Raised when a commit is accepted: either validation is off, the text is blank, or the
        /// text is exactly six digits.
        /// </summary>
        public static readonly RoutedEvent CommitRequestedEvent = EventManager.RegisterRoutedEvent(
            name: "CommitRequested",
            routingStrategy: RoutingStrategy.Bubble,
            handlerType: typeof(RoutedEventHandler),
            ownerType: typeof(VerificationCodeInputControl));

        /// <summary>
        /// Raised only when validation is enabled and non-blank text fails the six-digit check.
        /// </summary>
        public static readonly RoutedEvent ValidationFailedEvent = EventManager.RegisterRoutedEvent(
            name: "ValidationFailed",
            routingStrategy: RoutingStrategy.Bubble,
            handlerType: typeof(RoutedEventHandler),
            ownerType: typeof(VerificationCodeInputControl));

        /// <summary>
        /// IsMatch is true if the input contains at least one character outside 0-9. The keystroke
        /// filter and the paste filter share this one compiled instance.
        /// </summary>
        private static readonly Regex NonDigitRegex = new Regex(@"[^0-9]+", RegexOptions.Compiled);

        public event RoutedEventHandler CommitRequested
        {
            add { AddHandler(CommitRequestedEvent, value); }
            remove { RemoveHandler(CommitRequestedEvent, value); }
        }

        public event RoutedEventHandler ValidationFailed
        {
            add { AddHandler(ValidationFailedEvent, value); }
            remove { RemoveHandler(ValidationFailedEvent, value); }
        }

        /// <summary>
        /// A plain CLR event, not a routed one. It is raised from OnErrorMessageChanged and carries
        /// the HasError value just computed.
        /// </summary>
        public event EventHandler<RoutedValueEventArgs<bool>> ValidationStateChanged;

        public VerificationCodeInputControl()
        {
            InitializeComponent();
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string PlaceholderText
        {
            get => (string)GetValue(PlaceholderTextProperty);
            set => SetValue(PlaceholderTextProperty, value);
        }

        public string CountdownText
        {
            get => (string)GetValue(CountdownTextProperty);
            set => SetValue(CountdownTextProperty, value);
        }

        public ICommand SendCodeCommand
        {
            get => (ICommand)GetValue(SendCodeCommandProperty);
            set => SetValue(SendCodeCommandProperty, value);
        }

        public bool IsSendCodeEnabled
        {
            get => (bool)GetValue(IsSendCodeEnabledProperty);
            set => SetValue(IsSendCodeEnabledProperty, value);
        }

        public bool IsSendingCode
        {
            get => (bool)GetValue(IsSendingCodeProperty);
            set => SetValue(IsSendingCodeProperty, value);
        }

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

        public bool ShowInlineError
        {
            get => (bool)GetValue(ShowInlineErrorProperty);
            set => SetValue(ShowInlineErrorProperty, value);
        }

        public bool ValidateOnLostFocus
        {
            get => (bool)GetValue(ValidateOnLostFocusProperty);
            set => SetValue(ValidateOnLostFocusProperty, value);
        }

        public bool HasError
        {
            get => (bool)GetValue(HasErrorProperty);
            set => SetValue(HasErrorProperty, value);
        }

        public string ErrorMessage
        {
            get => (string)GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }

        public bool ShowSendCodeButton
        {
            get => (bool)GetValue(ShowSendCodeButtonProperty);
            set => SetValue(ShowSendCodeButtonProperty, value);
        }

        public Thickness SendButtonMargin
        {
            get => (Thickness)GetValue(SendButtonMarginProperty);
            set => SetValue(SendButtonMarginProperty, value);
        }

        public bool ShowNudge
        {
            get => (bool)GetValue(ShowNudgeProperty);
            set => SetValue(ShowNudgeProperty, value);
        }

        public string NudgeText
        {
            get => (string)GetValue(NudgeTextProperty);
            set => SetValue(NudgeTextProperty, value);
        }

        private static void OnErrorMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Static callbacks receive the owner as a DependencyObject, so the cast is needed
            // before instance members can be reached.
            if (!(d is VerificationCodeInputControl control))
                return;

            // A message made only of whitespace counts as no error. For example, "  " gives
            // HasError false, while "bad" gives true.
            control.HasError = !string.IsNullOrWhiteSpace(control.ErrorMessage);
            control.ValidationStateChanged?.Invoke(control, new RoutedValueEventArgs<bool>(control.HasError));
        }

        private void VerificationCodeTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            CommitText();
        }

        private void VerificationCodeTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Return commits but is not marked handled, so the key still reaches the text box and any
        /// ancestors that listen for it.
        /// </summary>
        private void VerificationCodeTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                CommitText();
            }

            // No spaces inside field
            if (e.Key == Key.Space)
            {
                // Swallowing Space keeps it out of the box. The TextChanged filter would strip it
                // anyway, so this avoids the insert-then-remove round trip.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Rejects a keystroke whose composed text has any non-digit. For example, "a" sets Handled
        /// to true and the character is dropped, while "5" passes through.
        /// </summary>
        private void VerificationCodeTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // disallow non-digit keystrokes
            e.Handled = NonDigitRegex.IsMatch(e.Text ?? string.Empty);
        }

        /// <summary>
        /// The final filter, which catches text that got past the preview handlers. For example,
        /// raw "12a34567" is reduced to "1234567" and then cut to "123456". Because that differs
        /// from the raw text, the box is rewritten. The rewrite raises TextChanged again, but on
        /// that pass the raw text already equals the filtered text, so it does not loop.
        /// </summary>
        private void VerificationCodeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender is TextBox tb))
                return;

            var raw = tb.Text ?? string.Empty;

            // allow digits only
            var filtered = Regex.Replace(raw, "[^0-9]", string.Empty);
            if (filtered.Length > 6)
                filtered = filtered.Substring(0, 6);

            if (!string.Equals(raw, filtered, StringComparison.Ordinal))
            {
                // Keeps the caret where it was, clamped to the new length. For example, a caret at
                // 8 in "12a34567" ends at 6 in "123456".
                var caret = tb.CaretIndex;
                tb.Text = filtered;
                tb.CaretIndex = Math.Min(caret, tb.Text.Length);
            }

            // clear inline error while typing
            HasError = false;
            // Clearing the message goes through OnErrorMessageChanged. If an error was showing,
            // ValidationStateChanged fires with false, so any edit to the text hides a previous
            // error.
            ErrorMessage = string.Empty;
        }

        /// <summary>
        /// Commits the current text with three outcomes. " 123456" is trimmed to "123456" and
        /// raises CommitRequested. "12345" sets a localised error and raises ValidationFailed. An
        /// empty or blank value clears any error and raises CommitRequested without validating.
        /// </summary>
        private void CommitText()
        {
            if (!string.IsNullOrEmpty(Text))
            {
                // Text is written back only when trimming changed it, which avoids a needless
                // property change that would travel back through the binding.
                var trimmed = Text.Trim();
                if (!string.Equals(trimmed, Text, StringComparison.Ordinal))
                    Text = trimmed;
            }

            // With validation off, even non-blank invalid text commits and clears any existing
            // error.
            if (!ValidateOnLostFocus || string.IsNullOrWhiteSpace(Text))
            {
                HasError = false;
                ErrorMessage = string.Empty;
                RaiseEvent(new RoutedEventArgs(CommitRequestedEvent, this));
                return;
            }

            // The pattern requires exactly six digits and nothing else. Five or seven characters
            // fail, and so does any non-digit.
            var isValid = Regex.IsMatch(Text, @"^\d{6}$");
            if (!isValid)
            {
                HasError = true;
                // Setting the message also triggers OnErrorMessageChanged, which fires
                // ValidationStateChanged with true. The literal is used when the language lookup
                // returns null.
                ErrorMessage = Languages.LanguageManager.GetString("Lang_Global_Invalidverificationcode") ?? "Verification code error";
                RaiseEvent(new RoutedEventArgs(ValidationFailedEvent, this));
            }
            else
            {
                HasError = false;
                ErrorMessage = string.Empty;
                RaiseEvent(new RoutedEventArgs(CommitRequestedEvent, this));
            }
        }

        /// <summary>
        /// A paste is checked as a whole rather than filtered. Data with no string form is
        /// cancelled. A string containing any non-digit, such as "123 456", is rejected entirely.
        /// "1234567" is accepted here and then cut to six characters by TextChanged.
        /// </summary>
        private void VerificationCodeTextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (!e.DataObject.GetDataPresent(typeof(string)))
            {
                e.CancelCommand();
                return;
            }

            var text = e.DataObject.GetData(typeof(string)) as string ?? string.Empty;
            if (NonDigitRegex.IsMatch(text))
            {
                e.CancelCommand();
            }
        }
    }
}
