/*
 * Code-behind for the discount popup view. It binds to a DiscountPopupViewModel and wires that
 * view model's close and buy commands back to this control. On Loaded it runs the view model's
 * window-loaded command, merges in the current language dictionary and shows the first price
 * content. If the animation state asks for it, a delayed 3D card flip with zoom follows; it
 * switches both price panels to their final content and swaps the visible viewport. Closing sends
 * a one-time close tracking event and then raises CloseRequested; buying opens a checkout URL and
 * then closes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using iCareFone.DiscountPopup.ViewModels;
using iCareFone.DiscountPopup.Services;
using iCareFone.DiscountPopup.Models;

namespace iCareFone.DiscountPopup.Views
{
    /// <summary>
    /// DiscountPopupControl.xaml 的交互逻辑
    /// </summary>
    public partial class DiscountPopupControl : UserControl
    {
        /// <summary>
        /// Both constructors overwrite this view model's CloseCommand and BuyCommand, so with a
        /// shared instance the last control constructed owns those commands.
        /// </summary>
        private DiscountPopupViewModel _viewModel;
        /// <summary>
        /// Copied from the view model at construction; when it is null, language merging in
        /// OnLoaded and UpdateLanguageResources is skipped.
        /// </summary>
        private ILocalizationService _localizationService;

        #region Constructors - 构造函数

        /// <summary>
        /// 构造函数 - 创建新的折扣弹窗控件（向后兼容）
        /// </summary>
        public DiscountPopupControl()
        {
            InitializeComponent();
            
            // 向后兼容：创建默认ViewModel
            _viewModel = new DiscountPopupViewModel();
            this._localizationService = this._viewModel.LocalizationService;
            
            this.DataContext = _viewModel;
            
            // 添加窗口加载事件处理，开始动画序列
            this.Loaded += OnLoaded;
            
            // 设置关闭命令
            if (_viewModel != null)
            {
                _viewModel.CloseCommand = new RelayCommand(OnCloseRequested);
                _viewModel.BuyCommand = new RelayCommand<SubscriptionPlan>(ExecuteBuy);
            }
        }

        /// <summary>
        /// 构造函数 - 使用共享ViewModel（推荐方式）
        /// </summary>
        /// <param name="sharedViewModel">共享的ViewModel实例</param>
        public DiscountPopupControl(DiscountPopupViewModel sharedViewModel)
        {
            InitializeComponent();
            
            // 使用传入的共享ViewModel，而不是创建新的
            _viewModel = sharedViewModel;
            // A null shared view model is accepted; the control then has no DataContext and skips
            // the commands, the loaded command and the flip.
            this._localizationService = this._viewModel?.LocalizationService;
            
            this.DataContext = _viewModel;
            
            // 添加窗口加载事件处理，开始动画序列
            this.Loaded += OnLoaded;
            
            // 设置关闭命令
            if (_viewModel != null)
            {
                _viewModel.CloseCommand = new RelayCommand(OnCloseRequested);
                _viewModel.BuyCommand = new RelayCommand<SubscriptionPlan>(ExecuteBuy);
            }
        }

        #endregion

        #region Properties and Events - 属性和事件

        /// <summary>
        /// 关闭请求事件
        /// </summary>
        public event EventHandler CloseRequested;
        
        /// <summary>
        /// 处理关闭请求
        /// </summary>
        public void OnCloseRequested()
        {
            // 发送GA事件
            if (_viewModel is DiscountPopupViewModel viewModel && !viewModel.WasCloseEventSent())
            {
                // Elapsed wall-clock time since PopupShownTime; F0 rounds it, so 42.6 s is sent as
                // "43".
                var displayDuration = DateTime.Now - viewModel.PopupShownTime;
                var eventParams = new Dictionary<string, string>
                {
                    { "Label1", displayDuration.TotalSeconds.ToString("F0") },
                    { "Label2", DiscountPopupViewModel.ShowCount.ToString() }
                };
            
                viewModel.SendGAEvent(GAEventCategory.DiscountPopup, GAEventAction.Close, eventParams);
                // Marking after sending stops a later close (for example after a buy) from sending
                // the event again, while CloseRequested still fires on every call.
                viewModel.MarkCloseEventSent();
            }

            // Raised even without a view model, so the host can always close.
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        #endregion
        
        #region Commands and Actions - 命令和动作处理

        /// <summary>
        /// 执行购买命令
        /// </summary>
        public void ExecuteBuy(SubscriptionPlan plan)
        {
            // A null plan is ignored and the popup stays open.
            if (plan == null)
                return;

            // If Process.Start throws, the exception is discarded and OnCloseRequested is not
            // reached, so the popup stays open.
            try
            {
                // 打开购买链接
                var buyUrl = $"https://www.checkout-store.example/order/checkout.aspx?{plan.DccParam}";
                // The plan's DccParam forms the whole query string of the fixed checkout address.
                Process.Start(buyUrl);
                
                // 购买后自动关闭弹窗
                OnCloseRequested();
            }
            catch
            {
            }
        }

        #endregion

        #region Window Event Handlers - 窗口事件处理程序

        /// <summary>
        /// Set once the flip has switched the price panels to their "last" content, so later flips
        /// leave that content in place.
        /// </summary>
        private bool hasChangePriceContent = false;
        
        /// <summary>
        /// Looks up resourceID in the matching border's resources and shows it in that panel. Any
        /// other monthOrYear value, or a key missing from the resources (the indexer returns null),
        /// does nothing.
        /// </summary>
        private void ChangePriceContent(string monthOrYear, string resourceID)
        {
            ContentControl priceContent = null;
            object content = null;
            if (monthOrYear == "month")
            {
                priceContent = this.MonthPriceContent;
                content = this.MonthPriceBorder.Resources[resourceID];
            }
            else if (monthOrYear == "year")
            {
                priceContent = this.YearPriceContent;
                content = this.YearPriceBorder.Resources[resourceID];
            }

            if (content != null)
            {
                UpdateContent(priceContent, content);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // 启动动画序列
            if (_viewModel != null)
            {
            // Runs before the ShowAnimation check below, so whatever this command sets on
            // AnimationState is in place when that check reads it.
            _viewModel.WindowLoadedCommand.Execute(null);
            }

            // 加载当前语言资源
            if (_localizationService != null)
            {
                var currentLangResources = _localizationService.GetCurrentLanguageResourceDictionary();
                if (currentLangResources != null)
                {
                    // ToList copies the matches first, because removing from MergedDictionaries
                    // while enumerating it would throw. Dictionaries with a null Source are never
                    // removed.
                    foreach (var dict in this.Resources.MergedDictionaries.Where(d => d.Source != null && d.Source.OriginalString.Contains("/Languages/")).ToList())
                    {
                        this.Resources.MergedDictionaries.Remove(dict);
                    }
                    this.Resources.MergedDictionaries.Add(currentLangResources);
                }
            }

            // 初始化价格内容
            this.mainViewport.Visibility = Visibility.Visible;
            // Hidden rather than Collapsed, so the back viewport keeps its layout space while the
            // front one shows.
            this.mainViewport1.Visibility = Visibility.Hidden;
            ChangePriceContent("month", "first");
            ChangePriceContent("year", "first");

            // 启动翻转动画（由视图模型按设置决定）
            if (_viewModel != null && _viewModel.AnimationState.ShowAnimation)
            {
                StartDoFlip();
            }
        }

        private void UpdateContent(ContentControl control, object newContent)
        {
            // Resetting to Normal without transitions lets the following switch to Transition play
            // again even when the control was already in that state.
            VisualStateManager.GoToState(control, "Normal", false);
            control.Content = newContent;
            VisualStateManager.GoToState(control, "Transition", true);
        }


        #endregion

        #region Animation Methods - 动画方法

        /// <summary>
        /// 启动翻转动画
        /// </summary>
        public void StartDoFlip()
        {
            DoFlip(180);
        }

        private async void DoFlip(double targetAngle)
        {
            // Does nothing when the named rotation or scale elements are absent.
            if (this.cardRotation == null || this.outerScale == null)
                return;
            await Task.Delay(1000);
            // 1. 定义动画
            var flipDuration = TimeSpan.FromSeconds(1.0);
            var zoomInDuration = TimeSpan.FromSeconds(0.5);
            var ease = new QuarticEase { EasingMode = EasingMode.EaseOut };

            // 2. 翻转动画
            var flipAnim = new DoubleAnimation
            {
                To = targetAngle,
                Duration = flipDuration,
                EasingFunction = ease,
            };

            // 3. 放大动画
            var zoomAnim = new DoubleAnimation
            {
                To = 1.08,
                Duration = zoomInDuration,
                EasingFunction = ease,
            };
            // Only on the first flip, the price panels switch to "last" before the rotation
            // starts.
            if (!hasChangePriceContent)
            {
                ChangePriceContent("month", "last");
                ChangePriceContent("year", "last");
                hasChangePriceContent = true;
            }

            // 4. 执行动画
            this.cardRotation.BeginAnimation(
                AxisAngleRotation3D.AngleProperty,
                flipAnim
            );
            // One animation instance drives both ScaleX and ScaleY, so the card grows evenly to
            // 1.08 over 0.5 s.
            this.outerScale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, zoomAnim);
            this.outerScale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, zoomAnim);

            // Matches the 1 s flip duration, so the viewports swap about when the rotation reaches
            // its target angle.
            await Task.Delay(1000);
            this.mainViewport.Visibility = Visibility.Hidden;
            this.mainViewport1.Visibility = Visibility.Visible;
        }

        #endregion
        /// <summary>
        /// 刷新多语言资源
        /// </summary>
        public void UpdateLanguageResources()
        {
            // Repeats the dictionary swap from OnLoaded so it can be called after a language
            // change.
            if (this._localizationService != null)
            {
                var currentLangResources = this._localizationService.GetCurrentLanguageResourceDictionary();
                if (currentLangResources != null)
                {
                    foreach (var dict in this.Resources.MergedDictionaries.Where(d => d.Source != null && d.Source.OriginalString.Contains("/Languages/")).ToList())
                    {
                        this.Resources.MergedDictionaries.Remove(dict);
                    }
                    this.Resources.MergedDictionaries.Add(currentLangResources);
                }
            }
        }

        /// <summary>
        /// 资源清理方法 - 释放控件持有的所有资源
        /// </summary>
        public void Dispose()
        {
            // Disposes the view model even when it was passed in as a shared instance, so every
            // other user of it sees it disposed.
            if (_viewModel != null)
            {
                _viewModel.Dispose();
            }
        }
    }
}
