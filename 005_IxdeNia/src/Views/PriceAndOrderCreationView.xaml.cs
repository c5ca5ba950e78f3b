/*
 * Loads the plan and order window and passes the focus events of the phone, verification code and
 * discount code boxes to commands on its view model.
 */
using System.Windows;
using System.Windows.Input;
using IxdeNia.ViewModels;

namespace IxdeNia.Views
{
    /// <summary>
    /// 套餐与下单窗口；输入框的焦点事件交给视图模型的命令
    /// </summary>
    public partial class PriceAndOrderCreationView : Window
    {
        public PriceAndOrderCreationView()
        {
            InitializeComponent();
        }

        private PriceAndOrderCreationViewModel ViewModel
        {
            // Null when the DataContext is not this view model; each handler below then does
            // nothing.
            get { return DataContext as PriceAndOrderCreationViewModel; }
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void PhoneBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Execute is called directly, without checking CanExecute first.
            ViewModel?.PhoneBoxLostFocus.Execute(null);
        }

        private void VerifyCodeBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ViewModel?.VerifyCodeBoxLostFocus.Execute(null);
        }

        private void DiscountCodeBox_GotFocus(object sender, RoutedEventArgs e)
        {
            ViewModel?.DiscountCodeBoxGotFocus.Execute(null);
        }

        private void DiscountCodeBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ViewModel?.DiscountCodeBoxLostFocus.Execute(null);
        }
    }
}
