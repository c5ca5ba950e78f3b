/*
 * First sign-in page. It holds the typed address and whether the e-mail control reports a format
 * error, and it opens the password, register or help page by passing itself and the new page to
 * MainViewModel.NavigateToIfCurrent. Next is enabled only for a non-blank address without a format
 * error. Both setters invalidate the command requery so the button follows each change.
 */
using System.Windows.Input;
using AccountCenterV3.Utils.Helpers;

namespace AccountCenterV3.Views.ViewModels
{
    /// <summary>
    /// 邮箱输入页（登录第一页）：
    /// - 下一步进入密码页
    /// - 没有账号时进入注册页，帮助进入登录帮助页
    /// </summary>
    public class EmailInputViewModel : BaseViewModel
    {
        private readonly MainViewModel _mainViewModel;
        private string _email;
        private bool _hasEmailFormatError;

        public EmailInputViewModel(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            _email = string.Empty;

            // Next waits for a non-blank address that the e-mail control reports as well formed.
            NextCommand = new RelayCommand(ExecuteNext, () => !string.IsNullOrWhiteSpace(Email) && !HasEmailFormatError);
            RegisterCommand = new RelayCommand(ExecuteRegister);
            HelpCommand = new RelayCommand(ExecuteHelp);
        }

        public string Email
        {
            get => _email;
            set
            {
                // There is no equality check, so each set raises the change and requeries
                // commands.
                _email = value;
                OnPropertyChanged(nameof(Email));
                // Typing clears an error shown for an earlier address.
                if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    ErrorMessage = string.Empty;
                }
                CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        public bool HasEmailFormatError
        {
            get => _hasEmailFormatError;
            private set
            {
                // An unchanged value returns early and skips the requery.
                if (_hasEmailFormatError == value)
                {
                    return;
                }
                _hasEmailFormatError = value;
                OnPropertyChanged(nameof(HasEmailFormatError));
                CommandManagerHelper.InvalidateRequerySuggested();
            }
        }

        public ICommand NextCommand { get; }
        public ICommand RegisterCommand { get; }
        public ICommand HelpCommand { get; }

        /// <summary>
        /// This is the only way to change the flag from outside the class.
        /// </summary>
        public void SetEmailFormatErrorState(bool hasError)
        {
            HasEmailFormatError = hasError;
        }

        private void ExecuteNext()
        {
            // The password page gets the address with leading and trailing spaces removed.
            _mainViewModel.NavigateToIfCurrent(this, new PasswordInputViewModel(_mainViewModel, Email.Trim()));
        }

        private void ExecuteRegister()
        {
            // A null address becomes an empty string for the register page.
            _mainViewModel.NavigateToIfCurrent(this, new RegisterViewModel(_mainViewModel, Email ?? string.Empty));
        }

        private void ExecuteHelp()
        {
            // The address is passed as typed, untrimmed and possibly null.
            _mainViewModel.NavigateToIfCurrent(this, new LoginHelpViewModel(_mainViewModel, Email));
        }
    }
}
