using System;
using System.Windows;
using iCareFone.DiscountPopup.ViewModels;
using iCareFone.DiscountPopup.Services;

namespace iCareFone.DiscountPopup.Views
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 弹窗显示服务
        /// </summary>
        private IPopupDisplayService _popupDisplayService;

        /// <summary>
        /// 无参数构造函数
        /// </summary>
        public MainWindow()
        {
            // InitializeComponent must run first so that the DiscountPopup control named in XAML
            // exists before InitializeSharedViewModel assigns its DataContext.
            InitializeComponent();
            
            // 创建主视图模型并设置为窗口的数据上下文
            var mainViewModel = new MainViewModel();
            // The window gets a MainViewModel, while the popup control keeps its own
            // DiscountPopupViewModel (see InitializeSharedViewModel), so bindings inside the popup do
            // not resolve against this object.
            DataContext = mainViewModel;
            
            // 初始化插件
            mainViewModel.InitializeCommand.Execute(null);
            
            // 绑定窗口关闭事件
            Closing += OnClosing;
            
            // 初始化弹窗服务
            InitializePopupService();
            
            // 初始化共享弹窗视图模型并设置到控件
            InitializeSharedViewModel();
        }

        /// <summary>
        /// 初始化共享弹窗视图模型
        /// </summary>
        private void InitializeSharedViewModel()
        {
            // The control's own view model, which its close and buy handlers, language and timer use.
            var viewModel = (DiscountPopupViewModel)DiscountPopup.DataContext;
            
            // 只设置DiscountPopup控件的DataContext
            DiscountPopup.DataContext = viewModel;

            // 触发初始化
            // The product id is the first command-line argument; without one no plans are loaded.
            var args = Environment.GetCommandLineArgs();
            viewModel.WindowLoadedCommand.Execute(args.Length > 1 && int.TryParse(args[1], out var pid) ? pid : (object)null);
        }

        /// <summary>
        /// 初始化弹窗服务
        /// </summary>
        private void InitializePopupService()
        {
            // 创建弹窗显示服务实例
            _popupDisplayService = new PopupDisplayService();
            // These handlers are attached to a PopupDisplayService created here, separate from the
            // ones the view models create for themselves.
            _popupDisplayService.PopupShowRequested += OnPopupShowRequested;
            _popupDisplayService.PopupCloseRequested += OnPopupCloseRequested;
            _popupDisplayService.PopupTransitionRequested += OnPopupTransitionRequested;

            // 重置动画设置
            var settingsService = new SettingsService();
            // A new SettingsService instance is created only for this reset and is not kept
            // afterwards.
            settingsService.ResetAnimationSettings();
        }

        /// <summary>
        /// 显示弹窗事件处理
        /// </summary>
        private void OnPopupShowRequested(object sender, EventArgs e)
        {
            // Showing also re-runs WindowLoadedCommand, so each request sends another Show event
            // and increments the show count.
            ShowDiscountPopup();
        }

        /// <summary>
        /// 关闭弹窗事件处理
        /// </summary>
        private void OnPopupCloseRequested(object sender, EventArgs e)
        {
            // The window closes, since HideDiscountPopup detaches OnClosing first.
            HideDiscountPopup();
        }

        /// <summary>
        /// 弹窗过渡事件处理
        /// </summary>
        private void OnPopupTransitionRequested(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 窗口关闭事件处理
        /// </summary>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // 阻止窗口关闭，改为显示弹窗
            ShowDiscountPopup();
            
            // 取消默认的关闭行为
            e.Cancel = true;
        }

        /// <summary>
        /// 显示折扣弹窗按钮点击事件
        /// </summary>
        private void OnShowDiscountPopupClick(object sender, RoutedEventArgs e)
        {
            // Each click sends a Show analytics event again and restarts the timer through
            // WindowLoadedCommand.
            ShowDiscountPopup();
        }

        /// <summary>
        /// 折扣弹窗关闭请求事件处理
        /// </summary>
        private void OnDiscountPopupCloseRequested(object sender, EventArgs e)
        {
            // Same behaviour as OnPopupCloseRequested: the window closes with the popup.
            HideDiscountPopup();
        }

        /// <summary>
        /// 显示弹窗
        /// </summary>
        private void ShowDiscountPopup()
        {
            // 显示折扣弹窗
            DiscountPopup.Visibility = Visibility.Visible;
            
            // 重新触发加载逻辑
            var viewModel = DiscountPopup.DataContext as DiscountPopupViewModel;
            // Null when the DataContext was not set by InitializeSharedViewModel, for example if a
            // call arrives before it runs; in that case the control is only made visible.
            if (viewModel != null)
            {
                // Executed with a null parameter, so the pattern match on int in
                // ExecuteWindowLoaded fails and plans are not loaded from this path.
                viewModel.WindowLoadedCommand.Execute(null);
            }
        }
        

        /// <summary>
        /// 隐藏弹窗
        /// </summary>
        private void HideDiscountPopup()
        {
            // 直接关闭主窗口
            // OnClosing is detached first, so it does not cancel this close and show the popup again.
            Closing -= OnClosing;
            this.Close();
        }
        
        /// <summary>
        /// 切换到第二弹窗
        /// </summary>
        private void SwitchToSecondPopup()
        {
        }
    }
}
