/*
 * Registration view that forwards the validation state of its email, verification code and
 * password controls to a RegisterViewModel through ValidationStateChanged, reports an analytics
 * event on Loaded and puts focus in the email field. The controls are the named XAML fields and
 * are used directly. Each forwarding delegate is kept in a field so Unloaded can remove that same
 * instance. Attaching first removes any earlier delegate, so a second Loaded does not subscribe
 * twice.
 */
using System.Windows;
using System.Windows.Controls;
using AccountCenterV3.Services;
using AccountCenterV3.Views.Helpers;
using AccountCenterV3.Views.ViewModels;

namespace AccountCenterV3.Views.UserControls
{
    public partial class RegisterView : UserControl
    {
        /// <summary>
        /// One delegate per input control, kept so the exact instance can be removed with -=.
        /// </summary>
        private System.EventHandler<RoutedValueEventArgs<bool>> _emailValidationChangedHandler;
        private System.EventHandler<RoutedValueEventArgs<bool>> _verificationValidationChangedHandler;
        private System.EventHandler<RoutedValueEventArgs<bool>> _passwordValidationChangedHandler;

        public RegisterView()
        {
            InitializeComponent();
            Loaded += RegisterView_Loaded;
            Unloaded += RegisterView_Unloaded;
        }

        private void RegisterView_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is RegisterViewModel)
            {
                AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_RegistrationPage", "Show_RegisterPopup");
            }

            // Deferred to Input priority so wiring and focusing run after this Loaded pass has
            // finished.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                AttachValidationBridge();
                if (EmailInputControl != null)
                {
                    EmailInputControl.FocusInput();
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Each removal is skipped when its delegate was never created or its control is null.
        /// </summary>
        private void RegisterView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_emailValidationChangedHandler != null && EmailInputControl != null)
            {
                EmailInputControl.ValidationStateChanged -= _emailValidationChangedHandler;
            }

            if (_verificationValidationChangedHandler != null && VerificationCodeInputControl != null)
            {
                VerificationCodeInputControl.ValidationStateChanged -= _verificationValidationChangedHandler;
            }

            if (_passwordValidationChangedHandler != null && PasswordInputControl != null)
            {
                PasswordInputControl.ValidationStateChanged -= _passwordValidationChangedHandler;
            }
        }

        /// <summary>
        /// For each of the three controls it removes the old delegate, adds a new one that sends
        /// the flag to the view model, and then sends the current HasError, because the event fires
        /// only on later changes.
        /// </summary>
        private void AttachValidationBridge()
        {
            if (!(DataContext is RegisterViewModel vm))
            {
                return;
            }

            if (_emailValidationChangedHandler != null)
            {
                EmailInputControl.ValidationStateChanged -= _emailValidationChangedHandler;
            }

            _emailValidationChangedHandler = (s, args) =>
            {
                vm.SetEmailFormatErrorState(args.Value);
            };

            // From here on, every change to the email control's ErrorMessage reaches
            // SetEmailFormatErrorState.
            EmailInputControl.ValidationStateChanged += _emailValidationChangedHandler;
            vm.SetEmailFormatErrorState(EmailInputControl.HasError);

            if (_verificationValidationChangedHandler != null)
            {
                VerificationCodeInputControl.ValidationStateChanged -= _verificationValidationChangedHandler;
            }

            _verificationValidationChangedHandler = (s, args) =>
            {
                vm.SetVerificationCodeFormatErrorState(args.Value);
            };

            VerificationCodeInputControl.ValidationStateChanged += _verificationValidationChangedHandler;
            vm.SetVerificationCodeFormatErrorState(VerificationCodeInputControl.HasError);

            if (_passwordValidationChangedHandler != null)
            {
                PasswordInputControl.ValidationStateChanged -= _passwordValidationChangedHandler;
            }

            _passwordValidationChangedHandler = (s, args) =>
            {
                vm.SetPasswordFormatErrorState(args.Value);
            };

            PasswordInputControl.ValidationStateChanged += _passwordValidationChangedHandler;
            vm.SetPasswordFormatErrorState(PasswordInputControl.HasError);
        }
    }
}
