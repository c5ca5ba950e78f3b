/*
 * Shows one post-login account window at a time as a modal dialog, reusing the live instance when
 * one exists. The static ShowWindow overloads move to the UI dispatcher, close the login view, and
 * then either update and re-activate the tracked window or build a new one whose Closed handler
 * clears the static reference. Each window subscribes to the manager's culture and login-state
 * events and to language changes in its constructor, removes those subscriptions on close and
 * disposes its view model. View-model message properties become toasts, each shown once and then
 * cleared, both after loading and on property change. A login-state change replaces the window
 * with one for a different user or with the login view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using AccountCenterV3.Services;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Services.Services;
using AccountCenterV3.Models;
using AccountCenterV3.Views.Languages;
using AccountCenterV3.Views.Themes;
using AccountCenterV3.Views.ViewModels;
using AccountCenterV3.Services.Helpers;

namespace AccountCenterV3.Views.Views
{
    /// <summary>
    /// 登录成功窗口
    /// </summary>
    public partial class LoginSuccessWindow : Window
    {
        /// <summary>
        /// The one tracked window, set by ShowWindow and cleared by each window's Closed handler or
        /// when reusing it throws; CloseExistingWindow and both ShowWindow overloads move to the
        /// dispatcher before touching it.
        /// </summary>
        private static LoginSuccessWindow _instance;
        private readonly LoginSuccessViewModel _viewModel;

        /// <summary>
        /// Reports only whether the static reference is set, not whether the window is visible or
        /// loaded, and it reads the field without moving to the dispatcher.
        /// </summary>
        public static bool HasOpenInstance => _instance != null;

        /// <summary>
        /// 关闭已打开的登录窗口
        /// </summary>
        public static void CloseExistingWindow()
        {
            // Unlike ShowWindow, a missing WPF application here is not an error, because no window
            // can exist without one.
            if (Application.Current == null)
            {
                return;
            }

            // From another thread the call re-queues itself and returns at once, so the window is
            // closed later on the UI thread and not before this method returns.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(CloseExistingWindow));
                return;
            }

            if (_instance != null)
            {
                try
                {
                    // A normal Close raises Closed, whose handler nulls the field; the catch below
                    // clears it directly when Close throws.
                    _instance.Close();
                }
                catch
                {
                    // 忽略关闭时的异常，确保实例重置
                    _instance = null;
                }
            }
        }

        /// <summary>
        /// 显示登录成功窗口（单例）
        /// 如果窗口已打开，则激活窗口并更新数据
        /// </summary>
        public static void ShowWindow(LoginData loginData)
        {
            if (Application.Current == null)
            {
                // Fails loudly here, since no dispatcher exists to queue the request to.
                throw new System.InvalidOperationException("WPF Application 未初始化，无法显示登录成功窗口。请在 STA 线程并完成 Application 启动后调用。");
            }

            if (!Application.Current.Dispatcher.CheckAccess())
            {
                // BeginInvoke does not wait, so a background caller is not blocked while
                // ShowDialog runs its modal loop on the UI thread.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => ShowWindow(loginData)));
                return;
            }

            // The login view is closed first so the two account windows are never shown together.
            LoginView.CloseExistingWindow();

            if (_instance != null)
            {
                try
                {
                    // When the existing view model already has login data, only the pending
                    // message is copied over; the user and token in the new loginData are not
                    // applied. Otherwise the whole object is taken.
                    if (_instance._viewModel.LoginData != null)
                    {
                        _instance._viewModel.LoginData.PendingSuccessMessage = loginData.PendingSuccessMessage;
                    }
                    else
                    {
                        _instance._viewModel.LoginData = loginData;
                    }

                    // The toast for this message comes either from ViewModel_PropertyChanged or
                    // from the flush below, and both clear the property once shown.
                    _instance._viewModel.SuccessMessage = loginData.PendingSuccessMessage;

                    // Owner is set only to a visible main window other than this one; an owner
                    // that has since been hidden is removed instead. Setting Owner can throw, and
                    // those failures are ignored so showing goes on.
                    if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow != _instance && Application.Current.MainWindow.IsVisible)
                    {
                        try
                        {
                            _instance.Owner = Application.Current.MainWindow;
                        }
                        catch
                        {
                        }
                    }
                    else if (_instance.Owner != null && !_instance.Owner.IsVisible)
                    {
                        try
                        {
                            _instance.Owner = null;
                        }
                        catch
                        {
                        }
                    }

                    if (!_instance.IsVisible)
                    {
                        // ShowDialog blocks here until the user closes the window.
                        _instance.ShowDialog();
                    }
                    else
                    {
                        if (_instance.WindowState == WindowState.Minimized)
                        {
                            _instance.WindowState = WindowState.Normal;
                        }
                        // Switching Topmost on and straight off raises the window above others
                        // without leaving it pinned on top.
                        _instance.Topmost = true;
                        _instance.Topmost = false;
                        _instance.Activate();
                        _instance.Focus();

                        if (AccountCenterManager.Instance.IsLoggedIn())
                        {
                            // Fire-and-forget: the task is discarded, so its completion and
                            // exceptions are not observed here.
                            _  = _instance._viewModel.RefreshForWindowOpenAsync();
                        }
                        // Shows any messages still set on the view model, such as ones that
                        // arrived while no handler consumed them.
                        _instance.FlushPendingToastMessages();
                    }
                }
                catch (Exception)
                {
                    // 尝试激活窗口失败，可能是窗口已关闭或句柄无效
                    // 释放旧实例，创建新窗口
                    _instance = null;
                    // 继续执行到创建新窗口的代码
                }
            }
            
            // 如果窗口未创建（_instance == null），创建并显示新窗口（模态窗口）
            if (_instance == null)
            {
                // Reached when no window was tracked or reuse threw (for example, ShowDialog on a
                // window that has already closed), which dropped the reference above.
                var viewModel = new LoginSuccessViewModel(loginData);
                _instance = new LoginSuccessWindow(viewModel);
                try
                {
                    if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow != _instance && Application.Current.MainWindow.IsVisible)
                    {
                        _instance.Owner = Application.Current.MainWindow;
                    }
                }
                catch
                {
                }
                // Hooked before ShowDialog because that call blocks until the window closes.
                _instance.Closed += (s, e) => _instance = null;
                _instance.ShowDialog();
            }
        }

        /// <summary>
        /// Overload taking a prepared view model: the same instance as the open window's reuses
        /// that window, while a different one replaces it.
        /// </summary>
        public static void ShowWindow(LoginSuccessViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new System.ArgumentNullException(nameof(viewModel));
            }
            if (Application.Current == null)
            {
                throw new System.InvalidOperationException("WPF Application 未初始化，无法显示登录成功窗口。请在 STA 线程并完成 Application 启动后调用。");
            }

            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => ShowWindow(viewModel)));
                return;
            }

            LoginView.CloseExistingWindow();

            if (_instance != null)
            {
                try
                {
                    if (_instance._viewModel != viewModel)
                    {
                        // The new window is assigned only after old.Close() has returned, so
                        // clearing the field in the old window's Closed handler cannot wipe the
                        // new reference.
                        var old = _instance;
                        _instance = null;
                        old.Close();

                        _instance = new LoginSuccessWindow(viewModel);
                        try
                        {
                            if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow != _instance && Application.Current.MainWindow.IsVisible)
                            {
                                _instance.Owner = Application.Current.MainWindow;
                            }
                        }
                        catch
                        {
                        }
                        _instance.Closed += (s, e) => _instance = null;
                        // ShowDialog is queued at Background priority so this call can return
                        // first; the check inside skips showing if the window was closed or
                        // already shown in the meantime.
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            if (_instance != null && !_instance.IsVisible)
                            {
                                _instance.ShowDialog();
                            }
                        }), System.Windows.Threading.DispatcherPriority.Background);
                        return;
                    }

                    // Same owner rules as the LoginData overload: attach to a visible main window,
                    // or drop an owner that is hidden.
                    if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow != _instance && Application.Current.MainWindow.IsVisible)
                    {
                        try
                        {
                            _instance.Owner = Application.Current.MainWindow;
                        }
                        catch
                        {
                        }
                    }
                    else if (_instance.Owner != null && !_instance.Owner.IsVisible)
                    {
                        try
                        {
                            _instance.Owner = null;
                        }
                        catch
                        {
                        }
                    }

                    if (!_instance.IsVisible)
                    {
                        // Blocks until closed, as in the other overload.
                        _instance.ShowDialog();
                    }
                    else
                    {
                        if (_instance.WindowState == WindowState.Minimized)
                        {
                            _instance.WindowState = WindowState.Normal;
                        }
                        _instance.Topmost = true;
                        _instance.Topmost = false;
                        _instance.Activate();
                        _instance.Focus();

                        // Only a logged-in session triggers the background refresh, whose task is
                        // discarded.
                        if (AccountCenterManager.Instance.IsLoggedIn())
                        {
                            _ = _instance._viewModel.RefreshForWindowOpenAsync();
                        }
                    }
                }
                catch (Exception)
                {
                    // A failure while reusing drops the reference so a fresh window is built
                    // below.
                    _instance = null;
                }
            }

            if (_instance == null)
            {
                // This path creates the window without assigning an Owner.
                _instance = new LoginSuccessWindow(viewModel);
                _instance.Closed += (s, e) => _instance = null;
                _instance.ShowDialog();
            }
        }


        /// <summary>
        /// The theme is set up before InitializeComponent so it exists when the XAML is loaded. The
        /// manager events are ordinary subscriptions on a long-lived object and are removed in
        /// LoginSuccessWindow_Closed, whereas the view-model events go through WeakEventManager.
        /// </summary>
        public LoginSuccessWindow(LoginSuccessViewModel viewModel)
        {
            ThemeManager.InitializeDefaultTheme();
            InitializeComponent();
            var manager = AccountCenterManager.Instance;
            LanguageManager.ApplyCulture(manager.GetCurrentCultureInfo());
            manager.OnCultureInfoChanged += Manager_OnCultureInfoChanged;
            manager.OnLoginStateChanged += Manager_OnLoginStateChanged;
            this.FlowDirection = LanguageManager.CurrentFlowDirection;
            LanguageManager.AddLanguageChangedHandler(OnLanguageChanged);

            _viewModel = viewModel;
            DataContext = _viewModel;

            WeakEventManager<LoginSuccessViewModel, EventArgs>.AddHandler(_viewModel, nameof(LoginSuccessViewModel.LogoutRequested), ViewModel_LogoutRequested);
            WeakEventManager<System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.PropertyChangedEventArgs>.AddHandler(_viewModel, nameof(LoginSuccessViewModel.PropertyChanged), ViewModel_PropertyChanged);
            Loaded += LoginSuccessWindow_Loaded;
            Closed += LoginSuccessWindow_Closed;
        }

        /// <summary>
        /// Keeps the layout direction in step with the language, such as right-to-left text.
        /// </summary>
        private void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            this.FlowDirection = e.FlowDirection;
        }

        /// <summary>
        /// InitializeAsync is awaited first, so the analytics labels read initialized permissions
        /// and messages set during initialization are flushed afterwards. If the await throws, that
        /// escapes this async void handler.
        /// </summary>
        private async void LoginSuccessWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // 初始化ViewModel
            if (_viewModel != null)
            {
                await _viewModel.InitializeAsync();
                FireShowUserCenterGa();
                FlushPendingToastMessages();
            }
        }
        /// <summary>
        /// Sends one analytics event whose three labels are the user identity, single versus
        /// combination product, and the purchase ratio, all derived from the view model.
        /// </summary>
        private void FireShowUserCenterGa()
        {
            if (_viewModel == null) return;
            var extraData = new Dictionary<string, string>
            {
                { "Label1", GaHelper.GetUserIdentity(_viewModel.UserPermissions) },
                { "Label2", _viewModel.IsComboProduct ? "Combination" : "Single" },
                { "Label3", GaHelper.GetPurchaseRatio(_viewModel.UserPermissions) }
            };
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_UserCenterPopup", "Show_UserCenter", extraData);
        }

        /// <summary>
        /// Forces the toast host to the center, then shows each non-blank message in the order
        /// success, warning, info, error. Each shown message is cleared, so the same text is not
        /// toasted again; the property handler's blank check ignores the resulting change to empty.
        /// </summary>
        private void FlushPendingToastMessages()
        {
            if (_viewModel == null || ToastHost == null) return;
            
            ToastHost.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            // 显示成功消息
            if (!string.IsNullOrWhiteSpace(_viewModel.SuccessMessage))
            {
                ToastHost.ShowSuccess(_viewModel.SuccessMessage);
                _viewModel.SuccessMessage = string.Empty; // 清空消息，避免重复显示
            }

            // 显示警告消息
            if (!string.IsNullOrWhiteSpace(_viewModel.WarningMessage))
            {
                ToastHost.ShowWarning(_viewModel.WarningMessage);
                _viewModel.WarningMessage = string.Empty; // 清空消息，避免重复显示
            }

            // 显示信息消息
            if (!string.IsNullOrWhiteSpace(_viewModel.InfoMessage))
            {
                ToastHost.ShowInfo(_viewModel.InfoMessage);
                _viewModel.InfoMessage = string.Empty; // 清空消息，避免重复显示
            }

            // 显示错误消息
            if (!string.IsNullOrWhiteSpace(_viewModel.ErrorMessage))
            {
                ToastHost.ShowError(_viewModel.ErrorMessage);
                _viewModel.ErrorMessage = string.Empty; // 清空消息，避免重复显示
            }
        }

        /// <summary>
        /// The manager handlers must be removed, or the manager keeps this closed window referenced
        /// and its handlers keep running. The view model is disposed here even when a caller
        /// supplied it, so it must not be reused after this window closes.
        /// </summary>
        private void LoginSuccessWindow_Closed(object sender, EventArgs e)
        {
            // 取消订阅事件
            AccountCenterManager.Instance.OnCultureInfoChanged -= Manager_OnCultureInfoChanged;
            AccountCenterManager.Instance.OnLoginStateChanged -= Manager_OnLoginStateChanged;
            LanguageManager.RemoveLanguageChangedHandler(OnLanguageChanged);
            
            if (_viewModel != null)
            {
                WeakEventManager<LoginSuccessViewModel, EventArgs>.RemoveHandler(_viewModel, nameof(LoginSuccessViewModel.LogoutRequested), ViewModel_LogoutRequested);
                WeakEventManager<System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.PropertyChangedEventArgs>.RemoveHandler(_viewModel, nameof(LoginSuccessViewModel.PropertyChanged), ViewModel_PropertyChanged);
                _viewModel.Dispose();
            }
        }
        
        private void Manager_OnCultureInfoChanged(object sender, CultureInfoChangedEventArgs e)
        {
            // With null event args the current UI culture is applied instead.
            LanguageManager.ApplyCulture(e?.CultureInfo ?? System.Globalization.CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// On success, a different user closes this window and opens a fresh one for the new user.
        /// Emails are compared ignoring case, so two emails that differ only in letter case, or two
        /// null emails, count as the same user and nothing happens. Any other result code closes
        /// this window and reopens the login view.
        /// </summary>
        private void Manager_OnLoginStateChanged(object sender, LoginStateChangedEventArgs e)
        {
            // 处理silent login成功事件（ResultCode == 0）
            if (e != null && e.ResultCode == RegisterResultCode.REGISTER_RESULT_SUCCESS)
            {
                // 检查是否是相同用户，避免重复刷新
                var newEmail = e.UserInfo?.Email;
                // This comparison runs before moving to the dispatcher, so it can read the view
                // model from the raising thread.
                var currentEmail = _viewModel?.LoginData?.UserInfo?.Email;
                if (string.Equals(newEmail, currentEmail, System.StringComparison.OrdinalIgnoreCase))
                {
                    return; // 相同用户，不刷新
                }

                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(new Action(() => Manager_OnLoginStateChanged(sender, e)));
                    return;
                }

                // 如果窗口当前是隐藏状态，不强制打开
                if (!this.IsVisible)
                {
                    // A hidden window is left alone so that a background login does not pop it
                    // open.
                    return;
                }

                // silent login成功，刷新到新用户
                Close();
                // The token comes from the local cache, not from the event, and is null when it
                // cannot be read.
                ShowWindow(new LoginData { UserInfo = e.UserInfo, AccessToken = GetCurrentAccessToken() });
                return;
            }

            // 其它情况：登出/失败等，返回登录页
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => Manager_OnLoginStateChanged(sender, e)));
                return;
            }

            // 如果窗口当前是隐藏状态，不强制打开
            if (!this.IsVisible)
            {
                return;
            }

            // Any non-success result, such as logout or failure, returns the user to the login
            // view.
            Close();
            LoginView.ShowWindow();
        }
        
        /// <summary>
        /// Any missing cache or read exception yields null instead of throwing.
        /// </summary>
        private static string GetCurrentAccessToken()
        {
            try
            {
                var cache = new LocalCacheService().ReadTokenCache();
                return cache?.AccessToken;
            }
            catch { return null; }
        }
        

        /// <summary>
        /// Handles only the property named in the event, unlike the flush, which checks all four
        /// messages; a message is toasted and then cleared so it appears once.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_viewModel == null || ToastHost == null)
            {
                return;
            }

            // 处理Toast居中属性变化
            if (e.PropertyName == nameof(LoginSuccessViewModel.IsToastCentered))
            {
                // The host is centered on any change to IsToastCentered, whatever the new value
                // is.
                ToastHost.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            }

            // 处理消息显示
            if (e.PropertyName == nameof(LoginSuccessViewModel.SuccessMessage) &&
                !string.IsNullOrWhiteSpace(_viewModel.SuccessMessage))
            {
                ToastHost.ShowSuccess(_viewModel.SuccessMessage);
                _viewModel.SuccessMessage = string.Empty;
            }
            if (e.PropertyName == nameof(LoginSuccessViewModel.WarningMessage) &&
                !string.IsNullOrWhiteSpace(_viewModel.WarningMessage))
            {
                ToastHost.ShowWarning(_viewModel.WarningMessage);
                _viewModel.WarningMessage = string.Empty;
            }
            if (e.PropertyName == nameof(LoginSuccessViewModel.InfoMessage) &&
                !string.IsNullOrWhiteSpace(_viewModel.InfoMessage))
            {
                ToastHost.ShowInfo(_viewModel.InfoMessage);
                _viewModel.InfoMessage = string.Empty;
            }
            if (e.PropertyName == nameof(LoginSuccessViewModel.ErrorMessage) &&
                !string.IsNullOrWhiteSpace(_viewModel.ErrorMessage))
            {
                ToastHost.ShowError(_viewModel.ErrorMessage);
                _viewModel.ErrorMessage = string.Empty;
            }
        }

        /// <summary>
        /// 登出请求处理
        /// </summary>
        private void ViewModel_LogoutRequested(object sender, EventArgs e)
        {
            // 关闭登录成功窗口
            Close();

            // 打开登录窗口
            LoginView.ShowWindow();
        }

        /// <summary>
        /// Lets the header drag the window unless the press landed on a button, on an element with
        /// a hand cursor, or inside a parent with a hand cursor, which is how link text is told
        /// apart. DragMove is reached only while the left button is pressed, which it requires.
        /// </summary>
        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                // 检查是否点击了可交互控件（按钮或超链接）
                var originalSource = e.OriginalSource as FrameworkElement;
                if (originalSource != null)
                {
                    // 如果点击的是按钮，不拖动窗口
                    if (originalSource is System.Windows.Controls.Button || 
                        originalSource is System.Windows.Controls.Primitives.ButtonBase)
                    {
                        return;
                    }
                    
                    // 如果点击的是Hand光标的元素（超链接），不拖动窗口
                    if (originalSource.Cursor == Cursors.Hand)
                    {
                        return;
                    }
                    
                    // 如果点击的是Text元素，检查是否是TextBlockHyperlink
                    if (originalSource.Parent is FrameworkElement parent && parent.Cursor == Cursors.Hand)
                    {
                        return;
                    }
                }
                
                DragMove();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The close event is recorded before Close, which disposes the view model through the
            // Closed handler.
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_UserCenterPopup", "Close_UserCenter", null);
            Close();
        }


    }
}
