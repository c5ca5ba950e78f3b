/*
 * Code-behind for the purchase-success window; pressing the left mouse button on the title bar
 * drags the window through DragMove.
 */
using System.Windows;
using System.Windows.Input;

namespace IxdeNia.Views
{
    /// <summary>
    /// 购买成功：订单号与注册码
    /// </summary>
    public partial class ActivationAndOrderDetailView : Window
    {
        public ActivationAndOrderDetailView()
        {
            InitializeComponent();
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
