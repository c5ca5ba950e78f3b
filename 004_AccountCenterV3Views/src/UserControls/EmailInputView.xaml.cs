/*
 * Hosts an EmailInputControl and links it to an EmailInputViewModel taken from DataContext. On
 * load it subscribes a handler that passes each ValidationStateChanged value to
 * SetEmailFormatErrorState, sends the control's current HasError once, then queues focus into the
 * input at Input priority; on unload the handler is removed. EmailInputControl_EnterPressed runs
 * NextCommand when it can execute.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AccountCenterV3.Views.Helpers;
using AccountCenterV3.Views.ViewModels;

namespace AccountCenterV3.Views.UserControls
{
    public partial class EmailInputView : UserControl
    {
        /// <summary>
        /// The delegate is kept in a field so the same instance can be removed on unload or before
        /// subscribing again.
        /// </summary>
        private EventHandler<RoutedValueEventArgs<bool>> _emailValidationChangedHandler;

        public EmailInputView()
        {
            InitializeComponent();

            this.Loaded += EmailInputView_Loaded;
            this.Unloaded += EmailInputView_Unloaded;
        }

        private void EmailInputView_Loaded(object sender, RoutedEventArgs e)
        {
            AttachValidationBridge();

            // Focus is deferred until after the load pass, and FocusInput queues itself again if
            // the box is still not loaded.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                EmailInputControl?.FocusInput();
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void EmailInputView_Unloaded(object sender, RoutedEventArgs e)
        {
            // The field is not cleared, so a later Loaded removes it again in
            // AttachValidationBridge, and removing a handler that is not attached does nothing.
            if (_emailValidationChangedHandler != null && EmailInputControl != null)
            {
                EmailInputControl.ValidationStateChanged -= _emailValidationChangedHandler;
            }
        }

        private void AttachValidationBridge()
        {
            if (EmailInputControl == null)
            {
                return;
            }

            // Removing the old handler first prevents a second subscription when Loaded fires
            // again.
            if (_emailValidationChangedHandler != null)
            {
                EmailInputControl.ValidationStateChanged -= _emailValidationChangedHandler;
            }

            _emailValidationChangedHandler = (s, args) =>
            {
                // DataContext is read on each event, so a view model set after load still receives
                // the updates.
                if (this.DataContext is EmailInputViewModel vm)
                {
                    vm.SetEmailFormatErrorState(args.Value);
                }
            };

            EmailInputControl.ValidationStateChanged += _emailValidationChangedHandler;

            // Sends the current state once, since the event only fires on later changes.
            if (this.DataContext is EmailInputViewModel initialVm)
            {
                initialVm.SetEmailFormatErrorState(EmailInputControl.HasError);
            }
        }

        private void EmailInputControl_EnterPressed(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is EmailInputViewModel viewModel &&
                viewModel.NextCommand != null &&
                viewModel.NextCommand.CanExecute(null))
            {
                viewModel.NextCommand.Execute(null);
            }
        }
    }
}
