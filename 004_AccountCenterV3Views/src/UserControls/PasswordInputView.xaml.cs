/*
 * Hosts PasswordControl and forwards its validation state to a PasswordInputViewModel: on Loaded
 * it reports an analytics view event and subscribes, and on Unloaded it unsubscribes.
 */
using System.Windows;
using System.Windows.Controls;
using AccountCenterV3.Services;
using AccountCenterV3.Views.ViewModels;

namespace AccountCenterV3.Views.UserControls
{
    public partial class PasswordInputView : UserControl
    {
        /// <summary>
        /// The exact delegate is kept because -= only removes a matching instance, and a fresh
        /// lambda would not match.
        /// </summary>
        private System.EventHandler<Helpers.RoutedValueEventArgs<bool>> _passwordValidationChangedHandler;

        public PasswordInputView()
        {
            InitializeComponent();
            Loaded += UserControl_Loaded;
            Unloaded += UserControl_Unloaded;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is PasswordInputViewModel)
            {
                AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_EnterPasswordPage", "Show_PwdLoginPopup");
            }
            AttachValidationBridge();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_passwordValidationChangedHandler != null && PasswordControl != null)
            {
                PasswordControl.ValidationStateChanged -= _passwordValidationChangedHandler;
            }
        }

        private void AttachValidationBridge()
        {
            if (!(DataContext is PasswordInputViewModel vm) || PasswordControl == null)
            {
                return;
            }

            // Loaded can fire again when the view is added back to the tree, so the earlier
            // handler is removed first to avoid double calls.
            if (_passwordValidationChangedHandler != null)
            {
                PasswordControl.ValidationStateChanged -= _passwordValidationChangedHandler;
            }

            _passwordValidationChangedHandler = (s, args) =>
            {
                vm.SetPasswordFormatErrorState(args.Value);
            };

            PasswordControl.ValidationStateChanged += _passwordValidationChangedHandler;
            // Sends the current state straight away, because ValidationStateChanged only fires on
            // later changes.
            vm.SetPasswordFormatErrorState(PasswordControl.HasError);
        }
    }
}
