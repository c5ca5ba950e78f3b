/*
 * Password reset view that reports an analytics event on Loaded, chosen by the view model's
 * IsUpgradeFlow, and then forwards validation state from the email, verification code and password
 * controls to a PasswordResetViewModel. The controls are not used as fields; they are found by
 * name in the visual tree under ResetContentHost, and the password control can have one of two
 * names. Attaching and the first focus move are deferred by the dispatcher. Each forwarding
 * delegate is kept in a field so Unloaded can remove the same instance, and attaching replaces any
 * earlier delegate so a second Loaded does not subscribe twice.
 */
using System.Windows;
using System.Windows.Controls;
using AccountCenterV3.Services;
using AccountCenterV3.Views.ViewModels;

namespace AccountCenterV3.Views.UserControls
{
    public partial class PasswordResetView : UserControl
    {
        /// <summary>
        /// One delegate per input control, kept so the same instance can be unsubscribed later.
        /// </summary>
        private System.EventHandler<Helpers.RoutedValueEventArgs<bool>> _emailValidationChangedHandler;
        private System.EventHandler<Helpers.RoutedValueEventArgs<bool>> _verificationValidationChangedHandler;
        private System.EventHandler<Helpers.RoutedValueEventArgs<bool>> _passwordValidationChangedHandler;

        public PasswordResetView()
        {
            InitializeComponent();
            Loaded += PasswordResetView_Loaded;
            Unloaded += PasswordResetView_Unloaded;
        }

        private void PasswordResetView_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is PasswordResetViewModel vm)
            {
                if (vm.IsUpgradeFlow)
                {
                    AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_AccountUpgradePage", "Show_UpgradeResetPwd");
                }
                else
                {
                    AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_ResetPasswordPage", "Show_ResetPwd");
                }
            }

            // Deferred to Input priority so the lookups under ResetContentHost run after this
            // Loaded pass, once the content controls have been built.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                AttachValidationBridge();
                // Sends keyboard focus to the first focusable element in this view.
                MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.First));
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Finds the controls again by name instead of storing them; each delegate is removed only
        /// from a control that is still found under ResetContentHost.
        /// </summary>
        private void PasswordResetView_Unloaded(object sender, RoutedEventArgs e)
        {
            var emailInput = FindDescendantByName<EmailInputControl>(ResetContentHost, "EmailInputControl");
            if (_emailValidationChangedHandler != null && emailInput != null)
            {
                emailInput.ValidationStateChanged -= _emailValidationChangedHandler;
            }

            var verificationInput = FindDescendantByName<VerificationCodeInputControl>(ResetContentHost, "VerificationCodeInputControl");
            if (_verificationValidationChangedHandler != null && verificationInput != null)
            {
                verificationInput.ValidationStateChanged -= _verificationValidationChangedHandler;
            }

            // The password control can have either name; the plain name is tried first.
            var passwordInput = FindDescendantByName<PasswordInputControl>(ResetContentHost, "PasswordInputControl")
                ?? FindDescendantByName<PasswordInputControl>(ResetContentHost, "PasswordInputControlUpgrade");
            if (_passwordValidationChangedHandler != null && passwordInput != null)
            {
                passwordInput.ValidationStateChanged -= _passwordValidationChangedHandler;
            }
        }

        /// <summary>
        /// For each control it finds, it swaps any earlier delegate for one that sends HasError to
        /// the matching view-model setter, then sends the current value so the view model starts in
        /// step.
        /// </summary>
        private void AttachValidationBridge()
        {
            if (!(DataContext is PasswordResetViewModel vm))
            {
                return;
            }

            var emailInput = FindDescendantByName<EmailInputControl>(ResetContentHost, "EmailInputControl");
            if (emailInput != null)
            {
                if (_emailValidationChangedHandler != null)
                {
                    emailInput.ValidationStateChanged -= _emailValidationChangedHandler;
                }

                _emailValidationChangedHandler = (s, args) =>
                {
                    vm.SetEmailFormatErrorState(args.Value);
                };

                emailInput.ValidationStateChanged += _emailValidationChangedHandler;
                vm.SetEmailFormatErrorState(emailInput.HasError);
            }

            var verificationInput = FindDescendantByName<VerificationCodeInputControl>(ResetContentHost, "VerificationCodeInputControl");
            if (verificationInput != null)
            {
                if (_verificationValidationChangedHandler != null)
                {
                    verificationInput.ValidationStateChanged -= _verificationValidationChangedHandler;
                }

                _verificationValidationChangedHandler = (s, args) =>
                {
                    vm.SetVerificationCodeFormatErrorState(args.Value);
                };

                verificationInput.ValidationStateChanged += _verificationValidationChangedHandler;
                vm.SetVerificationCodeFormatErrorState(verificationInput.HasError);
            }
            else
            {
                // If the current content has no verification code control, the view model is told
                // there is no verification error, so an old true value does not stay.
                vm.SetVerificationCodeFormatErrorState(false);
            }

            var passwordInput = FindDescendantByName<PasswordInputControl>(ResetContentHost, "PasswordInputControl")
                ?? FindDescendantByName<PasswordInputControl>(ResetContentHost, "PasswordInputControlUpgrade");
            if (passwordInput != null)
            {
                if (_passwordValidationChangedHandler != null)
                {
                    passwordInput.ValidationStateChanged -= _passwordValidationChangedHandler;
                }

                _passwordValidationChangedHandler = (s, args) =>
                {
                    vm.SetPasswordFormatErrorState(args.Value);
                };

                passwordInput.ValidationStateChanged += _passwordValidationChangedHandler;
                vm.SetPasswordFormatErrorState(passwordInput.HasError);
            }
        }

        /// <summary>
        /// Depth-first search of visual children in which each child is tested before its own
        /// subtree, and the first match on type and exact, case-sensitive Name wins; it returns
        /// null for a null parent or when nothing matches.
        /// </summary>
        private static T FindDescendantByName<T>(DependencyObject parent, string name)
            where T : FrameworkElement
        {
            if (parent == null)
            {
                return null;
            }

            var count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < count; i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                // Both type and name must match; an element with the right name but another type
                // is skipped, and its children are still searched.
                if (child is T typed && string.Equals(typed.Name, name, System.StringComparison.Ordinal))
                {
                    return typed;
                }

                var nested = FindDescendantByName<T>(child, name);
                if (nested != null)
                {
                    return nested;
                }
            }

            return null;
        }
    }
}
