/*
 * Each time the view loads with a GoogleAuthPollingViewModel as its DataContext, it sends one
 * analytics event through AccountCenterManager; the view model is only type-checked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using AccountCenterV3.Services;
using AccountCenterV3.Views.ViewModels;

namespace AccountCenterV3.Views.UserControls
{
    public partial class GoogleAuthPollingView : UserControl
    {
        public GoogleAuthPollingView()
        {
            InitializeComponent();

            this.Loaded += UserControl_Loaded;
        }
        /// <summary>
        /// Loaded can fire again if the view is shown again, so the event may be sent more than
        /// once.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is GoogleAuthPollingViewModel viewModel)
            {
                AccountCenterManager.Instance?.SafeFireGaEvent(
                    "AccountV3_GoogleLoginPage",
                    "Show_GoogleAuth");
            }
        }

    }
}
