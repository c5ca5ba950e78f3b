/*
 * Shows account details bound to the shared logon view model, with the product text block bound on
 * its own to the helper's ProductInfo.
 */
using CommonRegister.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CommonRegister.Views.ViewControls
{
    /// <summary>
    /// AccountView.xaml 的交互逻辑
    /// </summary>
    public partial class AccountView : ViewControlBase
    {
        public AccountView()
        {
            InitializeComponent();

            this.DataContext = ViewModelLocator.Instance.LogonViewModel;

            txtProduct.DataContext = Helpers.ResourceDictionaryHelper.ProductInfo;
        }
    }
}
