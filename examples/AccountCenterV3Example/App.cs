using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using AccountCenterV3.Services;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Views.Views;

namespace AccountCenterV3Example
{
    /// <summary>
    /// Example host of the AccountCenterV3 SDK: it does the host's part and no more. It starts the
    /// SDK with the account_center_config.json shipped beside it (ApiBaseUrl points at the account
    /// server stand-in on 127.0.0.1) and opens the sign-in window.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            new App().Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The SDK's windows are modal and replace one another (a closing window may open the
            // next one a moment later), so the example ends itself only once none is open.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            AccountCenterManager.Instance.Init(new AccountCenterInitializationOptions
            {
                ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "account_center_config.json")
            });

            Dispatcher.BeginInvoke(new Action(() =>
            {
                LoginView.ShowWindow();

                var closedCheck = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                closedCheck.Tick += (sender, args) =>
                {
                    if (!LoginView.HasOpenInstance && !LoginSuccessWindow.HasOpenInstance)
                    {
                        Shutdown();
                    }
                };
                closedCheck.Start();
            }));
        }
    }
}
