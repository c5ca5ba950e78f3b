/*
 * Code-behind that loads the payment window's XAML and drags the window when the left button is
 * pressed on its title bar.
 */
using System.Windows;
using System.Windows.Input;

namespace IxdeNia.Views
{
    /// <summary>
    /// 扫码支付窗口（360 与官网购物车两种视图模型）
    /// </summary>
    public partial class BuyProductComboPayView : Window
    {
        public BuyProductComboPayView()
        {
            InitializeComponent();
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
