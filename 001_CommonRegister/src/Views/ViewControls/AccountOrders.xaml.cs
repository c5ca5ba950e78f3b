using System.Windows.Controls;

namespace CommonRegister.Views.ViewControls
{
    /// <summary>
    /// The orders of the signed-in account, with a refresh when loading failed.
    /// </summary>
    public partial class AccountOrders : UserControl
    {
        public AccountOrders()
        {
            InitializeComponent();
            DataContext = ViewModelLocator.Instance.AccountInfoViewModel;
        }
    }
}
