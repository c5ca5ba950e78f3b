using System.Windows.Controls;

namespace CommonRegister.Views.ViewControls
{
    /// <summary>
    /// The product permissions of the signed-in account, with a refresh when loading failed.
    /// </summary>
    public partial class AccountPermissions : UserControl
    {
        public AccountPermissions()
        {
            InitializeComponent();
            DataContext = ViewModelLocator.Instance.AccountInfoViewModel;
        }
    }
}
