/*
 * Hosts the login flow in one modal window held in a static field. ShowWindow either revives that
 * window or creates a new one, and CloseExistingWindow closes it; both re-dispatch onto the UI
 * thread. On load, the window first applies any pending silent navigation from
 * AccountCenterManager. Otherwise it checks the cached token and the login snapshot, then either
 * routes to the upgrade-success page or closes and opens LoginSuccessWindow. Changes to
 * MainViewModel.CurrentViewModel drive the toast binding, the help icon and the handoff to
 * LoginSuccessWindow. Message properties on child view models become toasts and are then cleared.
 * Subscriptions made in the constructor are released in the Closed handler.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AccountCenterV3.Models;
using AccountCenterV3.Services;
using AccountCenterV3.Services.Clients;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Services.Helpers;
using AccountCenterV3.Services.Services;
using AccountCenterV3.Utils;
using AccountCenterV3.Utils.Helpers;
using AccountCenterV3.Views.Languages;
using AccountCenterV3.Views.Themes;
using AccountCenterV3.Views.ViewModels;
using AccountCenterV3.Views.UserControls;

namespace AccountCenterV3.Views.Views;

/// <summary>
/// 登录窗口
/// 用于显示登录界面
/// </summary>
public partial class LoginView : Window
{
    /// <summary>
    /// The single live window. It is cleared by the Closed handler attached in ShowWindow, and also
    /// when reusing it or closing it throws.
    /// </summary>
    private static LoginView _instance;
    private MainViewModel _mainViewModel;
    /// <summary>
    /// The child view model whose PropertyChanged currently feeds toasts; at most one is bound at a
    /// time.
    /// </summary>
    private BaseViewModel _toastBoundViewModel;
    /// <summary>
    /// Set once a pending silent navigation has been applied, so Window_Loaded skips its own
    /// routing and does not override that page.
    /// </summary>
    private bool _pendingSilentNavigationApplied;
    
    /// <summary>
    /// 检查是否有已打开的登录窗口实例
    /// </summary>
    public static bool HasOpenInstance => _instance != null;
    /// <summary>
    /// Calls from other threads are queued on the dispatcher and return at once. Without an
    /// Application the call does nothing.
    /// </summary>
    public static void CloseExistingWindow()
    {
        if (Application.Current == null)
            return;

        if (!Application.Current.Dispatcher.CheckAccess())
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(CloseExistingWindow));
            return;
        }

        if (_instance != null)
        {
            // 使用 Close() 而不是手动构建交互链
            // 这样可以触发正常的交互链退出流程
            try
            {
                // Close raises Closed, whose handler nulls _instance. If Close throws, the
                // reference is dropped here instead.
                _instance.Close();
            }
            catch
            {
                // 窗口可能正在关闭，直接清除实例引用
                _instance = null;
            }
        }
    }
    
    /// <summary>
    /// 显示登录窗口（如果已存在则激活并显示）
    /// 注意：此方法必须在 STA 线程上调用
    /// </summary>
    public static void ShowWindow()
    {
        // Unlike CloseExistingWindow, a missing Application is treated as an error here.
        if (Application.Current == null)
        {
            throw new InvalidOperationException(
                "WPF Application 未初始化，无法显示登录窗口。请在 STA 线程并完成 Application 启动后调用 LoginView.ShowWindow()。");
        }

        // 确保在UI线程上执行
        if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
        {
            // The re-dispatch is asynchronous, so a caller on another thread returns before the
            // window appears.
            Application.Current.Dispatcher.BeginInvoke(new Action(ShowWindow));
            return;
        }

        // 如果个人中心已经打开，则不显示登录窗口
        if (LoginSuccessWindow.HasOpenInstance)
        {
            // The login window is not shown while LoginSuccessWindow is open.
            return;
        }

        // 如果窗口已存在，将其带到前台
        if (_instance != null)
        {
            try
            {
                // A pending silent navigation switches the existing window's page; after that the
                // window is only brought forward.
                if (TryApplyPendingSilentNavigation(_instance))
                {
                    if (_instance.WindowState == WindowState.Minimized)
                    {
                        _instance.WindowState = WindowState.Normal;
                    }

                    // Turning Topmost on and then off raises the window above others without
                    // leaving it pinned on top.
                    _instance.Topmost = true;
                    _instance.Topmost = false;
                    _instance.Activate();
                    _instance.Focus();
                    return;
                }

                // If the existing window already shows the login-success page, it closes and hands
                // that same view model to LoginSuccessWindow.
                if (_instance.DataContext is MainViewModel mainViewModel &&
                    mainViewModel.CurrentViewModel is LoginSuccessViewModel loginSuccessViewModel)
                {
                    _instance.Close();
                    LoginSuccessWindow.ShowWindow(loginSuccessViewModel);
                    return;
                }

                // The owner is the main window only when that window is visible and is not this
                // one. Otherwise an owner that is no longer visible is cleared.
                if (Application.Current != null && 
                    Application.Current.MainWindow != null && 
                    Application.Current.MainWindow != _instance &&
                    Application.Current.MainWindow.IsVisible)
                {
                    try
                    {
                        _instance.Owner = Application.Current.MainWindow;
                    }
                    catch
                    {
                        // 如果设置 Owner 失败，忽略错误
                    }
                }
                // 清除可能无效的 Owner 引用
                else if (_instance.Owner != null && !_instance.Owner.IsVisible)
                {
                    try
                    {
                        _instance.Owner = null;
                    }
                    catch
                    {
                        // 如果清除 Owner 失败，忽略错误
                    }
                }

                // A hidden instance is shown modally; ShowDialog blocks until that window closes.
                if (!_instance.IsVisible)
                {
                    // 如果窗口不可见，直接显示
                    _instance.ShowDialog();
                    return;
                }

                // 从最小化状态恢复
                if (_instance.WindowState == WindowState.Minimized)
                {
                    _instance.WindowState = WindowState.Normal;
                }
                
                // 临时设置为 Topmost 以确保窗口显示在最前面
                _instance.Topmost = true;
                _instance.Topmost = false;
                
                // 将窗口激活并显示到前台
                _instance.Activate();
                _instance.Focus();
            }
            catch (Exception)
            {
                // Any failure while reusing the window discards the reference, so the block below
                // builds a new window.
                _instance = null;
            }
        }

        // Reached when there was no instance, or when reusing the old one failed.
        if (_instance == null)
        {
            _instance = new LoginView();
            try
            {
                if (Application.Current != null && 
                    Application.Current.MainWindow != null && 
                    Application.Current.MainWindow != _instance &&
                    Application.Current.MainWindow.IsVisible)
                {
                    _instance.Owner = Application.Current.MainWindow;
                }
            }
            catch
            {
                // 如果设置 Owner 失败，忽略错误
            }
            
            // Attached before ShowDialog, which blocks, so closing the window clears the static
            // reference and the next ShowWindow builds a fresh one.
            _instance.Closed += (s, e) => { _instance = null; };
            _instance.ShowDialog();
        }
    }

    /// <summary>
    /// Consumes at most one pending context, checking the upgrade context first, and returns true
    /// only when it navigated. If both contexts are pending, this call consumes only the upgrade
    /// one.
    /// </summary>
    private static bool TryApplyPendingSilentNavigation(LoginView window)
    {
        if (window == null)
            return false;

        var mgr = AccountCenterManager.Instance;
        var mainViewModel = window.DataContext as MainViewModel;
        // Without a MainViewModel as DataContext, nothing is consumed and the method returns
        // false.
        if (mainViewModel == null)
            return false;

        if (mgr.TryConsumePendingSilentUpgradeContext(out var upgradeEmail, out var upgradeToken, out var upgradeProductId))
        {
            mainViewModel.NavigateTo(new UpgradeSuccessViewModel(mainViewModel, upgradeEmail, upgradeToken, upgradeProductId));
            // Lets Window_Loaded know the page has already been chosen.
            window._pendingSilentNavigationApplied = true;
            return true;
        }

        if (mgr.TryConsumePendingSilentAccountExistsContext(out var existingEmail))
        {
            mainViewModel.NavigateTo(new AccountExistsViewModel(mainViewModel, existingEmail));
            window._pendingSilentNavigationApplied = true;
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// 初始化登录窗口
    /// </summary>
    public LoginView()
    {
        // 先确保已初始化默认主题
        ThemeManager.InitializeDefaultTheme();
        
        // The default theme is initialized before the XAML loads.
        InitializeComponent();
        
        // 添加 Window.Loaded 事件处理程序
        this.Loaded += Window_Loaded;
        
        // 订阅窗口关闭事件，用于解除事件处理程序
        Closed += LoginView_Closed;
        
        // The manager subscriptions made here are removed in LoginView_Closed.
        var managerInstance = AccountCenterManager.Instance;

        // 应用当前语言，并订阅语言信息更改与登录状态变更事件
        LanguageManager.ApplyCulture(managerInstance.GetCurrentCultureInfo());
        managerInstance.OnCultureInfoChanged += Manager_OnCultureInfoChanged;
        managerInstance.OnLoginStateChanged += Manager_OnLoginStateChanged;
        
        // 设置 FlowDirection
        FlowDirection = LanguageManager.CurrentFlowDirection;
        
        // 订阅语言变更事件
        LanguageManager.AddLanguageChangedHandler(OnLanguageChanged);

        // 创建 ViewModel 并绑定 DataContext
        var productId = AccountCenterManager.Instance.GetMainProductPid();
        _mainViewModel = new MainViewModel(productId);
        // 绑定事件（避免 ViewModel 长生命周期导致 View 无法释放）
        WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(_mainViewModel, nameof(MainViewModel.PropertyChanged), Vm_PropertyChanged);
        DataContext = _mainViewModel;
        // The initial page gets its toast binding and help-icon state here, because
        // Vm_PropertyChanged reacts only to later page changes.
        BindToastForViewModel(_mainViewModel.CurrentViewModel);
        UpdateLoginHelperIconVisibility(_mainViewModel.CurrentViewModel);
    }
    
    /// <summary>
    /// 语言变更事件处理程序
    /// </summary>
    private void OnLanguageChanged(object? sender, LanguageChangedEventArgs e)
    {
        // The window's flow direction follows the language, so right-to-left languages mirror the
        // layout.
        FlowDirection = e.FlowDirection;
    }
    
    /// <summary>
    /// 窗口加载完成事件处理程序
    /// 用于检查登录状态并更新UI
    /// </summary>
    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // The show event fires on every load, including loads that redirect straight away.
        AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_LoginPage", "Show_Login");

        var mgr = AccountCenterManager.Instance;
        // These services are created for this load only and are not shared with the view model.
        var api = new ApiClient();
        var accountService = new AccountService(api,null,mgr.Logger);
        var cache = new LocalCacheService();
        var vm = (MainViewModel)DataContext;

        // IsLoading stays true across the awaits and is reset in finally on every return path.
        vm.IsLoading = true;
        try
        {
            UpdateLoginHelperIconVisibility(vm.CurrentViewModel);

            // ShowWindow already applied a pending navigation before Loaded ran.
            if (_pendingSilentNavigationApplied)
            {
                return;
            }

            // Covers navigation that was queued before the window's first load.
            if (TryApplyPendingSilentNavigation(this))
            {
                return;
            }

            var tokenCache = await cache.ReadTokenCacheAsync();
            var token = tokenCache?.AccessToken;
            var password = tokenCache?.PasswordOrRegCode;
            var snapshot = mgr.GetUserEntitlements();
            // All three conditions must hold: the manager reports a login, the entitlement
            // snapshot carries user info, and the cached token is not blank. If any fails, the
            // window stays on its current page.
            if (mgr.IsLoggedIn() && snapshot?.UserInfo != null && !string.IsNullOrWhiteSpace(token))
            {
                // 仅当本地缓存中存在密码或激活码（而非登录后自动下发的 token）时，才视为升级流程的一部分
                bool isUpgradeFlowIndicated = false;
                if (!string.IsNullOrEmpty(password))
                {
                    var cleaned = password.Replace("-", "");
                    // Dashes are removed before counting. For example,
                    // "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY" has 29 characters but 25 without dashes, so
                    // it counts.
                    isUpgradeFlowIndicated = cleaned.Length == 25 || cleaned.Length == 32;
                }

                if (isUpgradeFlowIndicated)
                {
                    var statusResult = await accountService.InspectUserUpgradeStatusAsync(token, vm.ProductId);
                    // Only code 200 with IsUpgrade false goes to upgrade success. A null result or
                    // any other code falls through to login success.
                    if (statusResult != null && statusResult.Code == 200 && statusResult.IsUpgrade == false)
                    {
                        vm.NavigateTo(new UpgradeSuccessViewModel(vm, snapshot.UserInfo.Email, token, vm.ProductId));
                        return;
                    }
                }

                var loginData = new LoginData
                {
                    AccessToken = token,
                    UserInfo = snapshot.UserInfo
                };

                var loginSuccessViewModel = new LoginSuccessViewModel(vm,loginData, accountService);
                // This window closes before the personal-center window opens.
                Close();
                LoginSuccessWindow.ShowWindow(loginSuccessViewModel);
                return;
            }
        }
        finally
        {
            vm.IsLoading = false;
        }
    }
    
    /// <summary>
    /// 语言信息更改事件处理程序
    /// </summary>
    private void Manager_OnCultureInfoChanged(object? sender, CultureInfoChangedEventArgs e)
    {
        // A null event or null culture falls back to the current UI culture.
        CultureInfo cultureInfo = e?.CultureInfo ?? CultureInfo.CurrentUICulture;
        LanguageManager.ApplyCulture(cultureInfo);
    }

    /// <summary>
    /// 登录状态变更为成功时，关闭登录窗口并切换为「个人中心」展示，
    /// 此处不再重复写 token。
    /// </summary>
    private void Manager_OnLoginStateChanged(object? sender, LoginStateChangedEventArgs e)
    {
        // Only a successful result is acted on; every other code is ignored.
        if (e == null || e.ResultCode != RegisterResultCode.REGISTER_RESULT_SUCCESS)
        {
            return;
        }

        if (!Dispatcher.CheckAccess())
        {
            // Re-runs itself on the UI thread with the same arguments.
            Dispatcher.BeginInvoke(new Action(() => Manager_OnLoginStateChanged(sender, e)));
            return;
        }

        // Ignored when the window is hidden or has no view model.
        if (!IsVisible || _mainViewModel == null)
        {
            return;
        }

        // The upgrade-success page stays open; its close button handles the handoff instead.
        if (_mainViewModel.CurrentViewModel is UpgradeSuccessViewModel)
        {
            return;
        }

        // The token comes from the local cache rather than the event, so it may be null.
        var loginData = new LoginData
        {
            UserInfo = e.UserInfo,
            AccessToken = GetCurrentAccessToken()
        };
        Close();

        // LoginSuccessWindow opens at Background priority, after work already queued on the
        // dispatcher.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            LoginSuccessWindow.ShowWindow(loginData);
        }), System.Windows.Threading.DispatcherPriority.Background);
    }

    /// <summary>
    /// Any failure reading the cache yields null rather than an exception.
    /// </summary>
    private static string? GetCurrentAccessToken()
    {
        try
        {
            var tokenCache = new LocalCacheService().ReadTokenCache();
            return tokenCache?.AccessToken;
        }
        catch
        {
            return null;
        }
    }

    private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only a change of page matters here.
        if (e.PropertyName == nameof(MainViewModel.CurrentViewModel))
        {
            var vm = (MainViewModel)sender;
            BindToastForViewModel(vm.CurrentViewModel);
            UpdateLoginHelperIconVisibility(vm.CurrentViewModel);
            // Navigating to the login-success page also closes this window and hands the page to
            // LoginSuccessWindow.
            if (vm.CurrentViewModel is LoginSuccessViewModel lsvm)
            {
                Close();
                LoginSuccessWindow.ShowWindow(lsvm);
            }
        }
    }

    private void UpdateLoginHelperIconVisibility(BaseViewModel currentViewModel)
    {
        if (bd_loginHelperIcon == null)
        {
            return;
        }

        // The help icon is visible only on the login help page.
        bd_loginHelperIcon.Visibility = currentViewModel is LoginHelpViewModel
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    private void BindToastForViewModel(BaseViewModel viewModel)
    {
        if (viewModel == null)
        {
            return;
        }

        // Rebinding the same view model returns early, since a second AddHandler would register
        // the handler twice and show each toast twice.
        if (_toastBoundViewModel == viewModel)
        {
            return;
        }

        // The previous page is unbound first, so only one page feeds toasts at a time.
        UnbindToastForViewModel(_toastBoundViewModel);

        WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(
            viewModel,
            nameof(BaseViewModel.PropertyChanged),
            ChildVm_PropertyChanged);
        _toastBoundViewModel = viewModel;
    }

    private void UnbindToastForViewModel(BaseViewModel viewModel)
    {
        if (viewModel == null)
        {
            return;
        }

        WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.RemoveHandler(
            viewModel,
            nameof(BaseViewModel.PropertyChanged),
            ChildVm_PropertyChanged);

        if (_toastBoundViewModel == viewModel)
        {
            _toastBoundViewModel = null;
        }
    }

    private void ChildVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Messages are ignored until ToastHost exists.
        if (sender is not BaseViewModel vm || ToastHost == null)
            return;

        if (e.PropertyName == nameof(BaseViewModel.SuccessMessage) && !string.IsNullOrWhiteSpace(vm.SuccessMessage))
        {
            ToastHost.ShowSuccess(vm.SuccessMessage);
            // Clearing the message re-enters this handler with an empty value, which the blank
            // check skips.
            vm.SuccessMessage = string.Empty;
        }

        if (e.PropertyName == nameof(BaseViewModel.WarningMessage) && !string.IsNullOrWhiteSpace(vm.WarningMessage))
        {
            ToastHost.ShowWarning(vm.WarningMessage);
            vm.WarningMessage = string.Empty;
        }

        if (e.PropertyName == nameof(BaseViewModel.InfoMessage) && !string.IsNullOrWhiteSpace(vm.InfoMessage))
        {
            ToastHost.ShowInfo(vm.InfoMessage);
            vm.InfoMessage = string.Empty;
        }

        // 内联校验错误不弹 Toast，由页面自身展示
        if (e.PropertyName == nameof(BaseViewModel.ErrorMessage) && !string.IsNullOrWhiteSpace(vm.ErrorMessage))
        {
            // Inline validation errors are left in place for the page to display.
            if (vm.IsInlineValidationError)
            {
                // 保留 ErrorMessage，供当前页面展示
                return;
            }

            ToastHost.ShowError(vm.ErrorMessage);
            vm.ErrorMessage = string.Empty;
        }
    }
    
    /// <summary>
    /// 窗口关闭事件处理程序
    /// 用于解除所有事件处理程序，避免内存泄漏
    /// </summary>
    private void LoginView_Closed(object sender, EventArgs e)
    {
        // 解除事件处理程序
        var managerInstance = AccountCenterManager.Instance;
        // These removals pair with the subscriptions made in the constructor.
        managerInstance.OnCultureInfoChanged -= Manager_OnCultureInfoChanged;
        managerInstance.OnLoginStateChanged -= Manager_OnLoginStateChanged;
        LanguageManager.RemoveLanguageChangedHandler(OnLanguageChanged);

        if (_mainViewModel != null)
        {
            WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.RemoveHandler(_mainViewModel, nameof(MainViewModel.PropertyChanged), Vm_PropertyChanged);
            // Only the current child needs unbinding, because earlier pages were unbound when they
            // were replaced.
            UnbindToastForViewModel(_mainViewModel.CurrentViewModel);
        }
    }
    
    private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ButtonState == MouseButtonState.Pressed)
        {
            DragMove();
        }
    }
    
    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        // 根据当前界面埋点对应的关闭按钮上报
        var currentVm = _mainViewModel?.CurrentViewModel;

        // The event is chosen by the page type, and only the first matching branch fires.
        if (currentVm is EmailInputViewModel)
        {
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_LoginPage", "Close_Login");
        }
        else if (currentVm is PasswordInputViewModel)
        {
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_EnterPasswordPage", "Close_PwdLoginPopup");
        }
        else if (currentVm is RegisterViewModel)
        {
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_RegistrationPage", "Close_RegisterPopup");
        }
        else if (currentVm is PasswordResetViewModel resetVm)
        {
            // The reset page reports under the upgrade page when it is part of the upgrade flow.
            var eventName = resetVm.IsUpgradeFlow ? "Close_UpgradeResetPwd" : "Close_ResetPwd";
            var pageName = resetVm.IsUpgradeFlow
                ? "AccountV3_AccountUpgradePage"
                : "AccountV3_ResetPasswordPage";
            AccountCenterManager.Instance?.SafeFireGaEvent(pageName, eventName);
        }
        else if (currentVm is UpgradeSuccessViewModel upgradeSuccessVm)
        {
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_AccountUpgradePage", "Close_UpgradeSuccess");
            // Closing the upgrade-success page opens LoginSuccessWindow instead of simply closing,
            // using the token, initial password and account text held by that page.
            var loginData = new LoginData
            {
                AccessToken = upgradeSuccessVm.GetAccessToken(),
                Password = upgradeSuccessVm.InitialPassword,
                // 关闭时同样进入登录成功页，并以自动登录方式记住密码。
                RememberPassword = true,
                UserInfo = new UserInfo
                {
                    Email = upgradeSuccessVm.AccountText
                }
            };
            Close();
            LoginSuccessWindow.ShowWindow(new LoginSuccessViewModel(loginData));
            // Returns early so the shared Close below does not run a second time.
            return;
        }
        else if (currentVm is AccountExistsViewModel)
        {
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_AccountUpgradePage", "Close_AccountExists");
        }
        else if (currentVm is LoginHelpViewModel)
        {
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_LoginHelpPage", "Close_LoginHelp");
        }
        else if (currentVm is LoginSuccessViewModel)
        {
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_UserCenterPopup", "Close_UserCenter");
        }
        else if (currentVm is GoogleAuthPollingViewModel)
        {
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_GoogleLoginPage", "Close_GoogleAuth");
        }
        // Every other page, including pages with no matching branch, just closes.
        Close();
    }

    private void RootGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // 当前焦点不在可编辑输入框内时，不强行抢回焦点，
        // 避免单击卡片等区域时把输入框内的光标强制丢失。
        if (!IsTextInputElement(Keyboard.FocusedElement as DependencyObject))
        {
            // Nothing happens unless a text box or password box currently holds keyboard focus.
            return;
        }

        // 点击的是输入框本身就不要抢焦点
        if (IsTextInputElement(e.OriginalSource as DependencyObject))
        {
            // A click inside an input keeps its focus.
            return;
        }

        if (RootGrid != null)
        {
            // Moving focus to RootGrid sets both logical and keyboard focus, which takes the caret
            // out of the input.
            FocusManager.SetFocusedElement(this, RootGrid);
            RootGrid.Focus();
            Keyboard.Focus(RootGrid);
            return;
        }

        // 兜底：至少清掉输入框焦点
        Keyboard.ClearFocus();
    }

    private static bool IsTextInputElement(DependencyObject? element)
    {
        return FindTextInputAncestor(element) != null;
    }

    /// <summary>
    /// 向上查找输入框祖先（Visual / Content 两种树都会兜住）
    /// </summary>
    private static DependencyObject? FindTextInputAncestor(DependencyObject? element)
    {
        var current = element;
        while (current != null)
        {
            // Matches the element itself or any ancestor that is a TextBox or PasswordBox.
            if (current is TextBox or System.Windows.Controls.PasswordBox)
                return current;
            current = GetParent(current);
        }

        return null;
    }

    /// <summary>
    /// 获取父元素，兼容 Visual 与 ContentElement 两种树
    /// </summary>
    private static DependencyObject? GetParent(DependencyObject element)
    {
        // Visuals use their visual parent. Content elements use their content parent, falling back
        // to the logical Parent for framework content elements.
        if (element is Visual visual)
            return VisualTreeHelper.GetParent(visual);

        if (element is ContentElement contentElement)
        {
            var parent = ContentOperations.GetParent(contentElement);
            if (parent != null)
                return parent;

            if (contentElement is FrameworkContentElement fce)
                return fce.Parent;
        }

        // A null parent ends the upward walk in FindTextInputAncestor.
        return null;
    }
}
