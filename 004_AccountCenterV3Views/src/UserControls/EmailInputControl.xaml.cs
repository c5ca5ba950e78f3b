/*
 * Wraps a text box for entering an email address with a pop-up list of domain suggestions and a
 * format check. Every change to Text clears the error state and rebuilds Suggestions from the
 * fixed domain list, matching whatever follows the at sign. The pop-up can be walked with the
 * arrow keys and picked with Enter or a mouse press. Losing focus, or pressing Enter while the
 * pop-up is closed, commits the text: it is trimmed and checked with StringUtils.IsValidEmail,
 * then either ErrorMessage is set and ValidationFailed raised, or TextCommitted is raised. Setting
 * ErrorMessage, from inside or through a binding, recomputes HasError and raises
 * ValidationStateChanged for hosting views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using AccountCenterV3.Services;
using AccountCenterV3.Utils;
using AccountCenterV3.Utils.Helpers;
using AccountCenterV3.Views.Helpers;
using AccountCenterV3.Views.Languages;

namespace AccountCenterV3.Views.UserControls
{
    public partial class EmailInputControl : UserControl
    {
        private static readonly string[] Domains =
            new[] { "@gmail.com", "@yahoo.com", "@outlook.com", "@hotmail.com" };

        #region Dependency Properties
        /// <summary>
        /// Binds two-way by default, so a bound source follows the typing, and its change callback
        /// resets the error and refreshes the suggestions.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(EmailInputControl),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        /// <summary>
        /// The default is looked up in the language table once, when the type is registered, and
        /// falls back to the English text if that lookup returns null.
        /// </summary>
        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.Register("PlaceholderText", typeof(string), typeof(EmailInputControl),
                new PropertyMetadata(LanguageManager.GetString("Lang_Reg_Pleaseenteryouremail") ?? "Please enter your email"));

        /// <summary>
        /// When false, CommitText skips the format check and always takes the success branch,
        /// raising TextCommitted.
        /// </summary>
        public static readonly DependencyProperty ValidateOnLostFocusProperty =
            DependencyProperty.Register("ValidateOnLostFocus", typeof(bool), typeof(EmailInputControl),
                new PropertyMetadata(true));

        /// <summary>
        /// OnErrorMessageChanged keeps this in step with ErrorMessage, but OnTextChanged and
        /// CommitText also write it directly.
        /// </summary>
        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.Register("HasError", typeof(bool), typeof(EmailInputControl),
                new PropertyMetadata(false));

        /// <summary>
        /// Binds two-way so a binding source can push a message in, and any value that is not blank
        /// turns HasError on.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof(string), typeof(EmailInputControl),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnErrorMessageChanged));

        public static readonly DependencyProperty IsSuggestionsOpenProperty =
            DependencyProperty.Register("IsSuggestionsOpen", typeof(bool), typeof(EmailInputControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Refreshes always assign a new list rather than changing the existing one, so the
        /// property change reaches bindings.
        /// </summary>
        public static readonly DependencyProperty SuggestionsProperty =
            DependencyProperty.Register("Suggestions", typeof(List<string>), typeof(EmailInputControl),
                new PropertyMetadata(null));
        #endregion

        #region Routed Events
        /// <summary>
        /// Raised after a commit that passed the check or skipped it, including when the text is
        /// empty or only whitespace.
        /// </summary>
        public static readonly RoutedEvent TextCommittedEvent =
            EventManager.RegisterRoutedEvent("TextCommitted", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(EmailInputControl));

        public static readonly RoutedEvent ValidationFailedEvent =
            EventManager.RegisterRoutedEvent("ValidationFailed", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(EmailInputControl));

        /// <summary>
        /// Raised only for Enter with the pop-up closed or empty, after CommitText has run,
        /// whichever way the check went.
        /// </summary>
        public static readonly RoutedEvent EnterPressedEvent =
            EventManager.RegisterRoutedEvent("EnterPressed", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(EmailInputControl));
        #endregion

        #region Properties (Wrappers)
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string PlaceholderText
        {
            get { return (string)GetValue(PlaceholderTextProperty); }
            set { SetValue(PlaceholderTextProperty, value); }
        }

        public bool ValidateOnLostFocus
        {
            get { return (bool)GetValue(ValidateOnLostFocusProperty); }
            set { SetValue(ValidateOnLostFocusProperty, value); }
        }

        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value); }
        }

        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public bool IsSuggestionsOpen
        {
            get { return (bool)GetValue(IsSuggestionsOpenProperty); }
            set { SetValue(IsSuggestionsOpenProperty, value); }
        }

        public List<string> Suggestions
        {
            get { return (List<string>)GetValue(SuggestionsProperty); }
            set { SetValue(SuggestionsProperty, value); }
        }
        #endregion

        #region Events
        public event RoutedEventHandler TextCommitted
        {
            add { AddHandler(TextCommittedEvent, value); }
            remove { RemoveHandler(TextCommittedEvent, value); }
        }

        public event RoutedEventHandler ValidationFailed
        {
            add { AddHandler(ValidationFailedEvent, value); }
            remove { RemoveHandler(ValidationFailedEvent, value); }
        }

        public event RoutedEventHandler EnterPressed
        {
            add { AddHandler(EnterPressedEvent, value); }
            remove { RemoveHandler(EnterPressedEvent, value); }
        }

        /// <summary>
        /// This is a plain CLR event, not a routed one; it fires from OnErrorMessageChanged, so
        /// only when ErrorMessage actually changes value.
        /// </summary>
        public event EventHandler<RoutedValueEventArgs<bool>> ValidationStateChanged;
        #endregion

        public EmailInputControl()
        {
            InitializeComponent();
            // Gives the control its own empty list, so Suggestions starts non-null instead of
            // taking the null default.
            Suggestions = new List<string>();
        }

        /// <summary>
        /// Moves keyboard focus into the input box and places the caret at the end.
        /// </summary>
        public void FocusInput()
        {
            try
            {
                // If the box is not loaded yet, the method queues itself again at ContextIdle and
                // retries until IsLoaded is true.
                if (!InputBox.IsLoaded)
                {
                    InputBox.Dispatcher.BeginInvoke(new Action(FocusInput), DispatcherPriority.ContextIdle);
                    return;
                }

                InputBox.Focus();
                Keyboard.Focus(InputBox);

                // Puts the caret after the last character so further typing appends to the text.
                InputBox.CaretIndex = (InputBox.Text ?? string.Empty).Length;
            }
            catch (COMException)
            {
                // A COMException while focusing is retried once at ContextIdle without the
                // Keyboard.Focus call, while an InvalidOperationException is ignored with no
                // retry.
                InputBox.Dispatcher.BeginInvoke(new Action(() =>
                {
                    InputBox.Focus();
                    InputBox.CaretIndex = (InputBox.Text ?? string.Empty).Length;
                }), DispatcherPriority.ContextIdle);
            }
            catch (InvalidOperationException)
            {
            }
        }

        #region Dependency Property Changed Handlers
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is EmailInputControl control))
                return;

            // Any edit clears an earlier error, so a message set by CommitText or a binding lasts
            // only until the next change.
            control.HasError = false;
            control.ErrorMessage = string.Empty;
            control.UpdateSuggestions();

            // Asks commands to re-run CanExecute, so buttons bound to commands can update their
            // enabled state as the text changes.
            CommandManagerHelper.InvalidateRequerySuggested();
        }

        private static void OnErrorMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is EmailInputControl control))
                return;

            // Reads the property rather than e.NewValue, and a message made only of whitespace
            // counts as no error.
            control.HasError = !string.IsNullOrWhiteSpace(control.ErrorMessage);
            control.ValidationStateChanged?.Invoke(control, new RoutedValueEventArgs<bool>(control.HasError));
        }
        #endregion

        #region Event Handlers
        private void InputBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Trimming in CommitText reruns UpdateSuggestions, so the popup is closed after it.
            CommitText();
            IsSuggestionsOpen = false;
        }

        /// <summary>
        /// Runs on LostFocus and on Enter while the pop-up is closed.
        /// </summary>
        private void CommitText()
        {
            if (!string.IsNullOrEmpty(Text))
            {
                var trimmed = Text.Trim();
                if (!string.Equals(trimmed, Text, StringComparison.Ordinal))
                {
                    Text = trimmed;
                }
            }

            // Blank text is never flagged and goes to the success branch.
            if (ValidateOnLostFocus && !string.IsNullOrWhiteSpace(Text) && !StringUtils.IsValidEmail(Text))
            {
                // Logging is best effort: any exception from the reason lookup or the logger is
                // ignored, so the error state is still set.
                try
                {
                    var reason = StringUtils.GetEmailValidationFailureReason(Text);
                    AccountCenterManager.Instance.Logger.Warn($"EmailInput validation failed: {reason} (input: {Text})");
                }
                catch { }

                // ErrorMessage's callback then sets HasError from the message and raises
                // ValidationStateChanged, but only if the message text differs from before.
                HasError = true;
                ErrorMessage = LanguageManager.GetString("Lang_Global_InvalidEmailaddress") ?? "Email format error";

                RaiseEvent(new RoutedEventArgs(ValidationFailedEvent, this));
            }
            else
            {
                // Clearing the message to empty makes OnErrorMessageChanged report false whenever
                // the earlier message was not empty.
                HasError = false;
                ErrorMessage = string.Empty;

                RaiseEvent(new RoutedEventArgs(TextCommittedEvent, this));
            }
        }
        #endregion

        #region Suggestion Logic
        /// <summary>
        /// Called from OnTextChanged, so it runs on every change to Text.
        /// </summary>
        private void UpdateSuggestions()
        {
            // Without an at sign there is nothing to complete, so the list is emptied and the
            // pop-up closed.
            if (string.IsNullOrEmpty(Text) || !Text.Contains("@"))
            {
                IsSuggestionsOpen = false;
                Suggestions = new List<string>();
                return;
            }

            var parts = Text.Split(new[] { '@' });
            var prefix = parts[0];
            var typedDomain = (parts.Length > 1 ? "@" + parts[1] : "@");

            var filtered = Domains
                .Where(d => d.StartsWith(typedDomain, StringComparison.OrdinalIgnoreCase))
                .Select(d => prefix + d)
                .ToList();

            Suggestions = filtered;
            IsSuggestionsOpen = filtered.Any() && filtered.First() != Text;

            if (IsSuggestionsOpen && SuggestionListBox != null)
            {
                // Preselects the first suggestion so Enter accepts it without using the arrow
                // keys.
                SuggestionListBox.SelectedIndex = 0;
                SuggestionListBox.ScrollIntoView(SuggestionListBox.SelectedItem);
            }
        }

        /// <summary>
        /// As a preview handler it sees keys before the text box does, and the keys are only taken
        /// over while the pop-up has items.
        /// </summary>
        private void InputBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (IsSuggestionsOpen && SuggestionListBox.Items.Count > 0)
            {
                if (e.Key == Key.Down)
                {
                    // Wraps around: with 4 items, index 3 moves to 0.
                    SuggestionListBox.SelectedIndex = (SuggestionListBox.SelectedIndex + 1) % SuggestionListBox.Items.Count;
                    SuggestionListBox.ScrollIntoView(SuggestionListBox.SelectedItem);
                    e.Handled = true;
                }
                else if (e.Key == Key.Up)
                {
                    // Wraps the other way: index 0, or -1 when nothing is selected, moves to the
                    // last item.
                    SuggestionListBox.SelectedIndex = SuggestionListBox.SelectedIndex <= 0 ? SuggestionListBox.Items.Count - 1 : SuggestionListBox.SelectedIndex - 1;
                    SuggestionListBox.ScrollIntoView(SuggestionListBox.SelectedItem);
                    e.Handled = true;
                }
                else if (e.Key == Key.Return)
                {
                    // With no selection, Enter is left unhandled and neither commits nor raises
                    // EnterPressed.
                    if (SuggestionListBox.SelectedItem != null)
                    {
                        Text = SuggestionListBox.SelectedItem as string;
                        IsSuggestionsOpen = false;

                        // Picking a suggestion does not commit; the check waits for LostFocus or
                        // the next Enter.
                        InputBox.CaretIndex = (InputBox.Text ?? string.Empty).Length;

                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Escape)
                {
                    IsSuggestionsOpen = false;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Return)
            {
                // CommitText runs first, so EnterPressed handlers see the trimmed text and the
                // current error state.
                CommitText();
                RaiseEvent(new RoutedEventArgs(EnterPressedEvent, this));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handling the preview press keeps the bubbling mouse-down from reaching the item, so the
        /// list box does not act on it itself.
        /// </summary>
        private void SuggestionItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBoxItem item && item.DataContext is string suggestion)
            {
                Text = suggestion;
                IsSuggestionsOpen = false;

                InputBox.CaretIndex = (InputBox.Text ?? string.Empty).Length;

                e.Handled = true;
            }
        }
        #endregion
    }
}
