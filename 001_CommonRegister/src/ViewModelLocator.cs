using System;
using CommonRegister.ViewModels.NewRegister;

namespace CommonRegister
{
    /// <summary>
    /// The one shared instance of each view model; every view and the public helpers read them here.
    /// </summary>
    internal class ViewModelLocator
    {
        public static ViewModelLocator Instance { get; } = new ViewModelLocator();

        private readonly Lazy<LogonViewModel> _logonViewModel = new Lazy<LogonViewModel>(() => new LogonViewModel());
        private readonly Lazy<AccountInfoViewModel> _accountInfoViewModel = new Lazy<AccountInfoViewModel>(() => new AccountInfoViewModel());

        public LogonViewModel LogonViewModel => _logonViewModel.Value;

        public AccountInfoViewModel AccountInfoViewModel => _accountInfoViewModel.Value;
    }
}
