using System.Diagnostics;
using System.Windows;
using CommonRegister.Helpers;
using CommonRegister.Models;

namespace CommonRegisterExample
{
    /// <summary>
    /// The host's part: point the module at the account server stand-in (first argument, default
    /// http://127.0.0.1:8080), name the product, take the hooks, sign in from a saved registration,
    /// then open the login dialog (or the account centre when signed in).
    /// </summary>
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            NewRegisterBuyHelper.AccountDomain = e.Args.Length > 0 ? e.Args[0] : "http://127.0.0.1:8080";
            ResourceDictionaryHelper.ProductInfo = new ProductInfo { ProductID = 1001, ProductName = "CommonRegister Example" };
            RegEditHelper.ProductInfoPath = @"Software\CommonRegisterExample";
            CommonUrlAction.OnRegisterStateChanged = (result, info) => Trace.WriteLine($"Register state: {result} {info?.RegisterEmail}");
            CommonUrlAction.OnOfficalBuyProduct = buyType => MessageBox.Show($"The host opens its shop here ({buyType}).");

            NewRegisterBuyHelper.AutoLogon();
            NewRegisterBuyHelper.ShowRegister();
            Shutdown();
        }
    }
}
