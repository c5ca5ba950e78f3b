/*
 * Hosts the single page shown in the main window and switches pages through NavigateTo, keeping a
 * stack of earlier pages only for detours into LoginHelpViewModel so GoBack can return to them.
 * Pages that are left are disposed, except when they are pushed onto that stack. Product name,
 * logo and login-helper image are read from ConfigManager on every access, and a language-change
 * handler registered in the constructor re-raises ProductName until Dispose removes it.
 */
using System.Collections.Generic;
using System.IO;
using AccountCenterV3.Utils.Helpers;
using AccountCenterV3.Utils.Config;
using AccountCenterV3.Views.Languages;

namespace AccountCenterV3.Views.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        private BaseViewModel _currentViewModel;
        /// <summary>
        /// Holds the pages that were current when LoginHelp was opened; GoBack pops them.
        /// </summary>
        private Stack<BaseViewModel> _history = new Stack<BaseViewModel>();

        public int ProductId { get; }
        public int BrandID { get; }

        /// <summary>
        /// Computed on every read, so OnLanguageChanged only has to raise the notification.
        /// </summary>
        public string ProductName => ProductDisplayResolver.ResolveProductName(
            ConfigManager.Instance.Product,
            LanguageManager.CurrentCultureInfo);

        public string LogoPath
        {
            get
            {
                var configuredPath = ConfigManager.Instance.Product.LogoPath;
                if (string.IsNullOrWhiteSpace(configuredPath))
                {
                    // An unset logo gives an empty string, which makes ShowLogo false.
                    return string.Empty;
                }

                var resolvedPath = ConfigManager.ResolveConfigRelativePath(configuredPath);
                // A path that resolves to blank is also reported as empty, so the view never
                // receives a null path.
                return !string.IsNullOrWhiteSpace(resolvedPath) ? resolvedPath : string.Empty;
            }
        }



        public bool ShowLogo => !string.IsNullOrWhiteSpace(LogoPath);

        /// <summary>
        /// loginHelper helper icon image path (URI).
        /// Try relative to config path; fall back to packaged pack-uri resource.
        /// </summary>
        public string LoginHelperImagePath
        {
            get
            {
                var configuredPath = ConfigManager.Instance.Product.LoginHelperImagePath;
                if (!string.IsNullOrWhiteSpace(configuredPath))
                {
                    var resolved = ConfigManager.ResolveConfigRelativePath(configuredPath);
                    // The configured image is used only if the resolved file exists on disk;
                    // otherwise the packaged image is returned.
                    if (File.Exists(resolved))
                        return resolved;
                }

                // Fall back to packaged pack-uri resource
                // Pack URI for file in same assembly: pack://application:,,,/AccountCenterV3.Views;component/Themes/Images/...
                return "pack://application:,,,/AccountCenterV3.Views;component/Themes/Images/loginHelperBackgroundIcon.png";
            }
        }

        public BaseViewModel CurrentViewModel
        {
            get => _currentViewModel;
            set
            {
                _currentViewModel = value;
                OnPropertyChanged(nameof(CurrentViewModel));
            }
        }

        public MainViewModel(int productId = 1)
        {
            ProductId = productId;
            BrandID = 1;
            // Must be matched by the removal in Dispose.
            LanguageManager.AddLanguageChangedHandler(OnLanguageChanged);
            // The start page gets this instance so it can call NavigateTo itself.
            CurrentViewModel = new EmailInputViewModel(this);
        }

        private void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            OnPropertyChanged(nameof(ProductName));
        }

        /// <summary>
        /// 导航到 LoginHelp 页面时将当前页面 Push 到 history
        /// 当离开主页面流程到其它页面时清空 history
        /// </summary>
        public void NavigateTo(BaseViewModel viewModel)
        {
            // A null target is ignored and the current page stays.
            if (viewModel == null)
            {
                return;
            }

            // 如果从非LoginHelp页面导航到外部页面，清空历史
            if (CurrentViewModel != null && !(CurrentViewModel is LoginHelpViewModel) 
                && !(viewModel is LoginHelpViewModel))
            {
                // 从主页面流程导航到其他页面（非LoginHelp），清空历史
                while (_history.Count > 0)
                {
                    (_history.Pop() as System.IDisposable)?.Dispose();
                }
                (CurrentViewModel as System.IDisposable)?.Dispose();
            }
            else if (CurrentViewModel != null && viewModel is LoginHelpViewModel)
            {
                // 导航到LoginHelp时push历史
                _history.Push(CurrentViewModel);
            }

            // Trace: EmailInput to page B clears and disposes the history and disposes EmailInput;
            // B to LoginHelp pushes B without disposing it; LoginHelp to another LoginHelp pushes
            // the first; LoginHelp to a non-LoginHelp page matches neither branch, so the history
            // is kept and the LoginHelp page is not disposed.
            CurrentViewModel = viewModel;
        }

        /// <summary>
        /// Navigate only when the current view model is the expected one.
        /// This prevents asynchronous flows from switching views after user navigation changed.
        /// </summary>
        public bool NavigateToIfCurrent(BaseViewModel expectedCurrent, BaseViewModel viewModel)
        {
            if (expectedCurrent == null || viewModel == null)
            {
                return false;
            }

            // Reference equality means an async flow started on page A does nothing once the user
            // has moved to another page, even an equal-looking one.
            if (ReferenceEquals(CurrentViewModel, expectedCurrent))
            {
                NavigateTo(viewModel);
                return true;
            }

            return false;
        }

        public void GoBack()
        {
            // With an empty history this is a no-op and the current page stays.
            if (_history.Count > 0)
            {
                var previousView = _history.Pop();
                (CurrentViewModel as System.IDisposable)?.Dispose();
                // The popped page is the same instance that was pushed, so its state is restored
                // rather than rebuilt.
                CurrentViewModel = previousView;
            }
        }

        public override void Dispose()
        {
            // The handler is removed first so no notification reaches a view model that is being
            // disposed.
            LanguageManager.RemoveLanguageChangedHandler(OnLanguageChanged);
            (CurrentViewModel as System.IDisposable)?.Dispose();
            while (_history.Count > 0)
            {
                (_history.Pop() as System.IDisposable)?.Dispose();
            }
            // The base cleanup runs last, after every page this class owns has been disposed.
            base.Dispose();
        }
    }
}
