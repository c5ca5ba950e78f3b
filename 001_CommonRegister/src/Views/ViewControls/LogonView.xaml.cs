/*
 * A logon view bound to the shared logon view model instance from the locator.
 */
using System.Windows.Controls;

namespace CommonRegister.Views.ViewControls
{
    public partial class LogonView : ViewControlBase
    {
        public LogonView()
        {
            InitializeComponent();

            this.DataContext = ViewModelLocator.Instance.LogonViewModel;
        }
    }
}
