/*
 * Registers four value converters as application resources at startup so XAML can find them by
 * key. It then installs a UI-thread handler that shows the message of any unhandled exception in
 * an error box.
 */
using System;
using System.Windows;
using iCareFone.DiscountPopup.Converters;

namespace iCareFone.DiscountPopup
{
    /// <summary>
    /// App.xaml 的交互逻辑 - 应用程序入口点
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 应用程序启动时的初始化
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            
            // 注册转换器资源
            Resources["BoolToVisibilityConverter"] = new BoolToVisibilityConverter();
            Resources["BoolToOpacityConverter"] = new BoolToOpacityConverter();
            Resources["BoolToBrushConverter"] = new BoolToBrushConverter();
            Resources["PriceDisplayConverter"] = new PriceDisplayConverter();
            
            // 设置全局异常处理
            Current.DispatcherUnhandledException += (sender, args) =>
            {
                MessageBox.Show(
                    $"An unhandled exception occurred: {args.Exception.Message}",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
                // Marking the exception handled stops WPF from ending the process, so the app
                // keeps running once the box is dismissed.
                args.Handled = true;
            };
        }
    }
}
