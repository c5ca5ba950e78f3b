/*
 * A user control bound to the shared logon view model: on load it may start an automatic logon,
 * which happens at most once in the process, a mouse press anywhere on it opens registration, and
 * its grid is re-clipped to a circle whenever it resizes.
 */
using CommonRegister.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CommonRegister.Helpers
{
    /// <summary>
    /// Control_CommonRgLoginUser.xaml 的交互逻辑
    /// </summary>
    public partial class CommonRg_LoginUser : UserControl
    {
        //////////////////////////////////////////////////////////////////////////
        #region 私有变量
        protected static bool _isInvokeAutoLogon;
        #endregion
        //////////////////////////////////////////////////////////////////////////
        #region 构造函数

        public CommonRg_LoginUser()
        {
            InitializeComponent();

            this.DataContext = ViewModelLocator.Instance.LogonViewModel;
        }

        #endregion
        //////////////////////////////////////////////////////////////////////////
        #region 事件回调

        private void CommonRg_LoginUser_Loaded(object sender, RoutedEventArgs e)
        {
            // _isInvokeAutoLogon is static, so only the first load of any instance can start auto
            // logon. It is set before AutoLogon runs, so later loads skip it.
            if (!_isInvokeAutoLogon && NewRegisterBuyHelper.IsAutoLogonOnLoginUserLoaded)
            {
                _isInvokeAutoLogon = true;
                NewRegisterBuyHelper.AutoLogon();
            }
        }

        /// <summary>
        /// PreviewMouseDown tunnels, so a press on any child element also opens registration, and
        /// it does so before the child handles the press.
        /// </summary>
        private void CommonRg_LoginUser_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            NewRegisterBuyHelper.ShowRegister();
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the circular clip matched to the current size.
            CommonRegister.HelpersInternal.ViewHelper.ClipCircle(sender as FrameworkElement);
        }

        #endregion
    }
}
