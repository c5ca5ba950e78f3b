/*
 * Each time the view loads with a LoginHelpViewModel as its DataContext, it sends one analytics
 * event through AccountCenterManager; the view model is only type-checked.
 */
using System.Windows;
using System.Windows.Controls;
using AccountCenterV3.Services;
using AccountCenterV3.Views.ViewModels;

namespace AccountCenterV3.Views.UserControls
{
    public partial class LoginHelpView : UserControl
    {
        public LoginHelpView()
        {
            InitializeComponent();
            this.Loaded += UserControl_Loaded;
        }
        /// <summary>
        /// The null-conditional call skips the event when no manager instance exists.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is LoginHelpViewModel viewModel)
            {
                AccountCenterManager.Instance?.SafeFireGaEvent(
                    "AccountV3_LoginHelpPage",
                    "Show_LoginHelp");
            }
        }


    }
}
