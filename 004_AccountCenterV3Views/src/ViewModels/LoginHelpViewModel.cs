/*
 * Help page of the sign-in flow. Its only command, Back, hands control to MainViewModel.GoBack.
 */
using System.Windows.Input;
using AccountCenterV3.Utils.Helpers;

namespace AccountCenterV3.Views.ViewModels
{
    /// <summary>
    /// 登录帮助页：说明账号是什么、如何注册；返回回到进入帮助前的页面
    /// </summary>
    public class LoginHelpViewModel : BaseViewModel
    {
        /// <summary>
        /// The navigator shared by the sign-in pages; Back needs it to leave this page.
        /// </summary>
        private readonly MainViewModel _mainViewModel;

        public LoginHelpViewModel(MainViewModel mainViewModel, string email)
        {
            _mainViewModel = mainViewModel;
            BackCommand = new RelayCommand(ExecuteBack);
        }

        public ICommand BackCommand { get; }

        private void ExecuteBack()
        {
            // MainViewModel pushed the previous page when it navigated here.
            _mainViewModel.GoBack();
        }
    }
}
