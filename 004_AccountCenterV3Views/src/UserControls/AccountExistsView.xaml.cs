/*
 * Code-behind for the account-exists page. Each time the control is loaded, it fires the GA event
 * for the upgrade page through AccountCenterManager, but only when the DataContext is an
 * AccountExistsViewModel; any other data context reports nothing.
 */
using System.Windows;
using System.Windows.Controls;
using AccountCenterV3.Services;
using AccountCenterV3.Utils.Config;
using AccountCenterV3.Views.Languages;
using AccountCenterV3.Views.ViewModels;

namespace AccountCenterV3.Views.UserControls
{
    /// <summary>
    /// 账号已存在页面视图，UserControl 加载时上报引导升级创建账号页面 GA 事件
    /// </summary>
    public partial class AccountExistsView : UserControl
    {
        public AccountExistsView()
        {
            InitializeComponent();
            Loaded += UserControl_Loaded;
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is AccountExistsViewModel)
            {
                // If Instance is null, the null-conditional call skips the event.
                AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_AccountUpgradePage", "Show_AccountExists");
            }
        }
    }
}
