/*
 * Decides at start-up whether the discount popup is needed. InitializeCommand asks the
 * subscription service and either shuts down the whole WPF application for a subscribed user or
 * has the popup display service show the popup. Dispose asks that same service to close the popup,
 * once.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using iCareFone.DiscountPopup.Services;

namespace iCareFone.DiscountPopup.ViewModels
{
    /// <summary>
    /// 主视图模型
    /// 负责管理插件的初始化和生命周期
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly ISubscriptionService _subscriptionService;
        private readonly IPopupDisplayService _popupDisplayService;
        private bool _disposed;
        
        /// <summary>
        /// 初始化命令
        /// </summary>
        public ICommand InitializeCommand { get; private set; }
        
        /// <summary>
        /// 构造函数
        /// </summary>
        public MainViewModel(ISubscriptionService subscriptionService = null, IPopupDisplayService popupDisplayService = null)
        {
            // Each omitted service defaults to a new instance, so ExecuteInitialize and Dispose
            // call them without null checks.
            _subscriptionService = subscriptionService ?? new SubscriptionService();
            _popupDisplayService = popupDisplayService ?? new PopupDisplayService();
            
            // 初始化命令
            InitializeCommand = new RelayCommand(ExecuteInitialize);
        }
        
        /// <summary>
        /// 执行初始化
        /// </summary>
        private void ExecuteInitialize()
        {
            // 检查是否已订阅
            if (_subscriptionService.IsUserSubscribed())
            {
                // 关闭插件
                Application.Current.Shutdown();
                // Shutdown is only requested on the current Application, so the return is what
                // keeps ShowDiscountPopup from also running in this call.
                return;
            }
            
            // 显示折扣弹窗
            _popupDisplayService.ShowDiscountPopup();
        }
        
        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                // Only the first Dispose closes the popup; later calls return without touching the
                // service.
                _popupDisplayService.ClosePopup();
                _disposed = true;
            }
        }
        
        /// <summary>
        /// 属性变更事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// 通知属性已变更
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
