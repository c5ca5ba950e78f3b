/*
 * Hosts the upgrade-success screen and, on each Loaded, reports a show event through the account
 * center manager.
 */
using AccountCenterV3.Services;
using AccountCenterV3.Views.ViewModels;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace AccountCenterV3.Views.UserControls
{
    /// <summary>
    /// UpgradeSuccessView.xaml 的交互逻辑
    /// </summary>
    public partial class UpgradeSuccessView : UserControl
    {
        public UpgradeSuccessView()
        {
            InitializeComponent();
            this.Loaded += UserControl_Loaded;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Other data contexts send no event, and the call is skipped when Instance is null.
            if (this.DataContext is UpgradeSuccessViewModel)
            {
                AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_AccountUpgradePage", "Show_UpgradeSuccess", null);
            }
        }
    }
}
