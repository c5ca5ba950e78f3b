/*
 * Drives a discount popup. It loads subscription plans for a product id and exposes them both as a
 * collection and as month, year and lifetime properties for binding. It also shows a countdown fed
 * by a timer service and picks channel-specific title and discount texts from the current
 * language's resources. ExecuteWindowLoaded is the entry point: it resets close tracking, sends a
 * show event, decides on the card animation, awaits LoadPlansAsync, refreshes the localized texts
 * and only then starts the timer. The buy commands find a plan, send a click event and at most one
 * close event per showing, then pass the plan to the settable BuyCommand. Language changes
 * invalidate a lock-guarded text cache and rebind the plans, and Dispose unhooks the timer and
 * language events before disposing the timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using iCareFone.DiscountPopup.Models;
using iCareFone.DiscountPopup.Services;

namespace iCareFone.DiscountPopup.ViewModels
{
    /// <summary>
    /// 折扣弹窗视图模型
    /// 负责管理弹窗状态、数据绑定和命令处理
    /// </summary>
    public class DiscountPopupViewModel : INotifyPropertyChanged, IDisposable, IGAEventService
    {
        private readonly ISubscriptionService _subscriptionService;
        private readonly IDiscountTimerService _timerService;
        private readonly ISettingsService _settingsService;
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// SendGAEvent and the explicit IGAEventService members forward to this service, so the
        /// view model can be used wherever an IGAEventService is expected.
        /// </summary>
        private readonly IGAEventService _gaEventService;
        private readonly IPopupDisplayService _popupDisplayService;
        private readonly DiscountSettings _settings;
        /// <summary>
        /// Set by the first Dispose, so later calls neither unsubscribe nor dispose the timer
        /// again.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Guards the four cached key and value strings read by DynamicTitle and
        /// DynamicDiscountOff.
        /// </summary>
        private readonly object _dynamicPropertyLock = new object();
        
        // GA事件跟踪
        private DateTime _popupShownTime;
        /// <summary>
        /// Static, so every instance in the process shares this count and it keeps growing across
        /// showings; ExecuteWindowLoaded increments it and the buy methods report it as Label2.
        /// </summary>
        private static int _showCount = 0;
        
        // 事件发送状态跟踪（防止重复发送Close事件）
        private bool _closeEventSent = false;
        
        // 本地化服务属性
        public ILocalizationService LocalizationService => _localizationService;
        
        // GA事件跟踪属性
        public DateTime PopupShownTime => _popupShownTime;
        public static int ShowCount => _showCount;
        
        // 订阅计划集合
        private ObservableCollection<SubscriptionPlan> _plans = new ObservableCollection<SubscriptionPlan>();
        /// <summary>
        /// LoadPlansAsync and the language handler clear and refill this same collection rather
        /// than replacing it, so bound lists get collection notifications; the setter notifies only
        /// when a different collection is assigned.
        /// </summary>
        public ObservableCollection<SubscriptionPlan> Plans
        {
            get => _plans;
            set => SetProperty(ref _plans, value);
        }
        
        // 计划属性（单独绑定用于UI层）
        private SubscriptionPlan _monthPlan;
        /// <summary>
        /// Each of these three references is also an item in Plans; LoadPlansAsync assigns them by
        /// plan Id, and the language handlers set them to null and back to force rebinding.
        /// </summary>
        public SubscriptionPlan MonthPlan
        {
            get => _monthPlan;
            set => SetProperty(ref _monthPlan, value);
        }
        
        private SubscriptionPlan _yearPlan;
        public SubscriptionPlan YearPlan
        {
            get => _yearPlan;
            set => SetProperty(ref _yearPlan, value);
        }
        
        private SubscriptionPlan _lifetimePlan;
        public SubscriptionPlan LifetimePlan
        {
            get => _lifetimePlan;
            set => SetProperty(ref _lifetimePlan, value);
        }
        
        // 动画状态
        private PopupAnimationState _animationState = new PopupAnimationState();
        /// <summary>
        /// Its members are changed in place rather than the object being replaced, so this setter
        /// raises nothing for those changes; any UI update for them has to come from
        /// PopupAnimationState itself.
        /// </summary>
        public PopupAnimationState AnimationState
        {
            get => _animationState;
            set => SetProperty(ref _animationState, value);
        }
        
        // 定时器显示
        private TimeSpan _countdownText = TimeSpan.MinValue; // 初始值设为未设置
        /// <summary>
        /// Starts at TimeSpan.MinValue to mark that no tick has arrived yet; OnTimerUpdated
        /// overwrites it with each value the timer service reports.
        /// </summary>
        public TimeSpan CountdownText
        {
            get => _countdownText;
            set => SetProperty(ref _countdownText, value);
        }
        
        // 折扣弹窗可见性
        private bool _isPopupVisible;
        public bool IsPopupVisible
        {
            get => _isPopupVisible;
            set => SetProperty(ref _isPopupVisible, value);
        }
        
        // 加载状态
        private bool _isLoading;
        /// <summary>
        /// True only while LoadPlansAsync awaits the plan request; its finally block resets it even
        /// when loading throws.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        // 渠道标识：用于标题区域切换文案
        private string _channel = Constants.DefaultChannel; // 默认seo和其他渠道
        
        // Channel公开属性
        public string Channel
        {
            get => _channel;
            set
            {
                // SetProperty returns false for an unchanged value, so assigning the same channel
                // neither clears the cache nor re-notifies the two texts; switching to the PPC
                // channel makes the next DynamicTitle read look up Title_PPC.
                if (SetProperty(ref _channel, value))
                {
                    // Channel改变时刷新动态属性并失效缓存
                    InvalidateDynamicPropertyCache();
                    OnPropertyChanged(nameof(DynamicTitle));
                    OnPropertyChanged(nameof(DynamicDiscountOff));
                }
            }
        }
        
        // 动态属性：根据channel和当前语言动态获取标题
        private string _dynamicTitle;
        public string DynamicTitle
        {
            get
            {
                // IsPpcChannel lower-cases _channel with the invariant culture before comparing it
                // to Constants.PpcChannel, and treats a null or empty channel as not PPC. The
                // resolved text is cached per key and looked up again only when the key changes or
                // the cached text is empty.
                var titleKey = IsPpcChannel ? "Title_PPC" : "Title";
                
                // 使用缓存避免重复的本地化查找
                if (_cachedTitleKey != titleKey || _cachedTitleValue == string.Empty)
                {
                    // The check is repeated under the lock so two concurrent readers do not both
                    // rewrite the cache; a text that resolves to an empty string never counts as
                    // cached and is looked up on every read.
                    lock (_dynamicPropertyLock)
                    {
                        // 双重检查锁定
                        if (_cachedTitleKey != titleKey || _cachedTitleValue == string.Empty)
                        {
                            _cachedTitleKey = titleKey;
                            // Because the key is also the default, a null resource value or a
                            // failed lookup shows the key text itself, such as Title_PPC.
                            _cachedTitleValue = GetLocalizedValue(titleKey, titleKey);
                        }
                    }
                }
                
                return _cachedTitleValue;
            }
            private set
            {
                lock (_dynamicPropertyLock)
                {
                    _cachedTitleKey = string.Empty;
                    _cachedTitleValue = value ?? string.Empty;
                    SetProperty(ref _dynamicTitle, value);
                }
            }
        }
        
        // 动态属性：根据channel和当前语言动态获取折扣描述
        private string _dynamicDiscountOff;
        public string DynamicDiscountOff
        {
            get
            {
                // Same cached, lock-checked lookup as DynamicTitle but with separate cache fields;
                // DiscountOff_PPC is chosen for the PPC channel.
                var discountKey = IsPpcChannel ? "DiscountOff_PPC" : "DiscountOff";
                
                // 使用缓存避免重复的本地化查找
                if (_cachedDiscountKey != discountKey || _cachedDiscountValue == string.Empty)
                {
                    lock (_dynamicPropertyLock)
                    {
                        // 双重检查锁定
                        if (_cachedDiscountKey != discountKey || _cachedDiscountValue == string.Empty)
                        {
                            _cachedDiscountKey = discountKey;
                            _cachedDiscountValue = GetLocalizedValue(discountKey, discountKey);
                        }
                    }
                }
                
                return _cachedDiscountValue;
            }
            private set
            {
                lock (_dynamicPropertyLock)
                {
                    _cachedDiscountKey = string.Empty;
                    _cachedDiscountValue = value ?? string.Empty;
                    SetProperty(ref _dynamicDiscountOff, value);
                }
            }
        }
        
        // 获取本地化值的辅助方法
        private string GetLocalizedValue(string key, string defaultValue)
        {
            // 先尝试使用绑定的ResourceDictionary来获取正确的资源
            if (_localizationService != null)
            {
                // Any exception, including one from reading the dictionary, yields the default
                // rather than propagating out of a binding getter.
                try
                {
                    // 优先获取当前语言的ResourceDictionary
                    var currentDict = _localizationService.GetCurrentLanguageResourceDictionary();
                    // The current-language dictionary wins when it holds the key, and a present
                    // entry whose value is null gives the default; otherwise GetString(key) alone
                    // decides the result.
                    if (currentDict != null && currentDict.Contains(key))
                    {
                        return currentDict[key]?.ToString() ?? defaultValue;
                    }
                    
                    // 如果ResourceDictionary不可用，回退到普通方法
                    return _localizationService.GetString(key);
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }
            
            return defaultValue;
        }
        
        // 失效动态属性缓存
        private void InvalidateDynamicPropertyCache()
        {
            // Keys and values are emptied together so the next read of either text does a fresh
            // lookup; callers must still raise PropertyChanged for the UI to read again.
            lock (_dynamicPropertyLock)
            {
                _cachedTitleKey = string.Empty;
                _cachedTitleValue = string.Empty;
                _cachedDiscountKey = string.Empty;
                _cachedDiscountValue = string.Empty;
            }
        }
        
        // 动态属性缓存
        private string _cachedTitleKey = string.Empty;
        private string _cachedTitleValue = string.Empty;
        private string _cachedDiscountKey = string.Empty;
        private string _cachedDiscountValue = string.Empty;
        
        // 辅助属性：判断是否PPC渠道
        private bool IsPpcChannel => !string.IsNullOrEmpty(_channel) && _channel.ToLowerInvariant() == Constants.PpcChannel;
        
        // 公开方法：刷新动态本地化内容
        public void RefreshDynamicLocalization()
        {
            // Any exception, including one from a PropertyChanged handler, is swallowed, so the
            // calls from the constructor and ExecuteWindowLoaded cannot fail here.
            try
            {
                InvalidateDynamicPropertyCache();
                // Notifying after invalidation makes bound controls call the getters, which refill
                // the cache for the current channel and language.
                OnPropertyChanged(nameof(DynamicTitle));
                OnPropertyChanged(nameof(DynamicDiscountOff));
            }
            catch (Exception)
            {
            }
        }
        
        // 命令
        public ICommand CloseCommand { get; set; }
        /// <summary>
        /// LoadPlansAsync gives this command to every loaded plan, and the three buy methods
        /// execute it with the chosen plan; those methods do nothing while it is null.
        /// </summary>
        public ICommand BuyCommand { get; set; }
        public ICommand BuyMonthCommand { get; set; }
        public ICommand BuyYearCommand { get; set; }
        public ICommand BuyLifetimeCommand { get; set; }
        public ICommand WindowLoadedCommand { get; private set; }
        public ICommand AnimationCompletedCommand { get; private set; }
        public ICommand CarouselTimerCallbackCommand { get; private set; }
        public ICommand MouseEnterCardCommand { get; private set; }
        public ICommand MouseLeaveCardCommand { get; private set; }
        

        
        /// <summary>
        /// 构造函数
        /// </summary>
        public DiscountPopupViewModel(
            ISubscriptionService subscriptionService = null,
            IDiscountTimerService timerService = null,
            ISettingsService settingsService = null,
            ILocalizationService localizationService = null,
            IPopupDisplayService popupDisplayService = null,
            IGAEventService gaEventService = null,
            DiscountSettings settings = null)
        {
            // 初始化依赖项
            _subscriptionService = subscriptionService ?? new SubscriptionService();
            // Each omitted dependency falls back to a new default instance, so these fields are
            // non-null from here on.
            _timerService = timerService ?? new DiscountTimerService();
            _settingsService = settingsService ?? new SettingsService();
            _localizationService = localizationService ?? new LocalizationService();
            _popupDisplayService = popupDisplayService ?? new PopupDisplayService();
            _gaEventService = gaEventService ?? new GAEventService();
            _settings = settings ?? new DiscountSettings();

            // 初始化命令
            WindowLoadedCommand = new RelayCommand<object>(ExecuteWindowLoaded);
            // WindowLoadedCommand takes an object so callers can pass a boxed int product id or
            // null.
            AnimationCompletedCommand = new RelayCommand(ExecuteAnimationCompleted);
            BuyMonthCommand = new RelayCommand(ExecuteBuyMonth);
            BuyYearCommand = new RelayCommand(ExecuteBuyYear);
            BuyLifetimeCommand = new RelayCommand(ExecuteBuyLifetime);

            // 订阅事件
            _timerService.TimeUpdated += OnTimerUpdated;
            
            // 订阅语言服务的语言变更事件
            _localizationService.LanguageChanged += OnLocalizationServiceLanguageChanged;
            
            // 初始化动态属性内容
            RefreshDynamicLocalization();
        }
        
        /// <summary>
        /// 窗口加载完成事件处理
        /// </summary>
        private async void ExecuteWindowLoaded(object parameter)
        {
            // 重置事件发送状态（支持多次打开对话框场景）
            _closeEventSent = false;

            // The popup becomes visible and the show event goes out before any plan request, so a
            // slow or failing load still counts as a showing.
            IsPopupVisible = true;

            // 发送弹窗展示事件
            SendGAEvent(GAEventCategory.DiscountPopup, GAEventAction.Show);
            // The buy methods measure Label1 from _popupShownTime and report this counter as
            // Label2.
            _showCount++;
            _popupShownTime = DateTime.Now;

            // The card flip plays at most once in 24 hours; the control starts it once loaded.
            if (_settingsService.ShouldShowAnimation())
            {
                // The time is stored when the animation is granted, before it plays, so
                // ShouldShowAnimation can base its next decision on this moment.
                _settingsService.SetLastAnimationTime(DateTime.Now);
                AnimationState.ShowAnimation = true;
            }
            
            // 如果传入了PID参数，加载计划
            if (parameter is int pid)
            {
                // Plans load only for an int parameter; any other value, such as null, keeps the
                // plans already loaded. Because of the await, the localization refresh and the
                // timer start run only after loading ends.
                await LoadPlansAsync(pid);
            }
            
            // 确保动态内容正确设置
            RefreshDynamicLocalization();
            
            // 启动定时器
            _timerService.Start();
        }
        
        /// <summary>
        /// 异步加载计划
        /// </summary>
        private async System.Threading.Tasks.Task LoadPlansAsync(int pid)
        {
            IsLoading = true;
            
            try
            {
                // 使用当前语言或默认语言获取计划
                var currentLanguage = _localizationService.CurrentLanguage;
                
                var result = await _subscriptionService.GetPlansWithChannelAsync(pid);
                var plans = result.Plans;
                // The channel is applied before the list is rebuilt, so the title texts switch
                // even if the loop below throws.
                Channel = result.Channel;
                
                // Clearing happens only after the request succeeds, so a failed request keeps the
                // previous plans; a failure inside the loop leaves a partial list.
                Plans.Clear();
                
                foreach (var plan in plans)
                {
                    // Each plan keeps the BuyCommand reference current at load time; assigning
                    // BuyCommand later does not reach plans already loaded.
                    plan.BuyCommand = BuyCommand;
                    
                    // Ids are compared exactly and case-sensitively: month and year go to their
                    // own properties, and any other Id lands in LifetimePlan, the last such plan
                    // winning. The three properties are not cleared first, so a reload lacking a
                    // tier keeps the earlier plan there.
                    if (plan.Id == "month")
                    {
                        MonthPlan = plan;
                    }
                    else if (plan.Id == "year")
                    {
                        YearPlan = plan;
                    }
                    else
                    {
                        LifetimePlan = plan;
                    }
                                        
                    Plans.Add(plan);
                }
            }
            catch (Exception)
            {
                // 发生错误时设置默认渠道
                Channel = Constants.DefaultChannel;
            }
            finally
            {
                IsLoading = false;
            }
        }
        
        /// <summary>
        /// 处理动画完成
        /// </summary>
        private void ExecuteAnimationCompleted()
        {
            // Clears IsAnimating on the shared AnimationState object to mark the card animation
            // finished.
            AnimationState.IsAnimating = false;
        }
        

        
        /// <summary>
        /// 定时器更新事件处理
        /// </summary>
        private void OnTimerUpdated(object sender, TimeSpan e)
        {
            // The value goes straight to CountdownText, which notifies only when it differs from
            // the previous tick.
            CountdownText = e;
        }

        /// <summary>
        /// 当服务接收到语言变更事件时，通知UI更新所有绑定的本地化属性
        /// </summary>
        private void OnLocalizationServiceLanguageChanged(object sender, EventArgs e)
        {
            // Exceptions are swallowed so a language switch cannot throw back into the event
            // source.
            try
            {
                // 首先失效动态属性缓存
                InvalidateDynamicPropertyCache();
                
                // 1. 清空UI绑定，但保持数据模型和事件处理器完整
                var savedMonthPlan = MonthPlan;
                var savedYearPlan = YearPlan;
                var savedLifetimePlan = LifetimePlan;
                
                // 只清除直接的UI绑定引用
                MonthPlan = null;
                // Setting null and then restoring the saved plans makes bindings drop and re-read
                // each plan, so their resource texts render in the new language. SetProperty
                // already notifies on each real change, and the explicit calls add one more
                // notification per property.
                YearPlan = null;
                LifetimePlan = null;
                
                // 强制刷新UI绑定
                OnPropertyChanged(nameof(MonthPlan));
                OnPropertyChanged(nameof(YearPlan));
                OnPropertyChanged(nameof(LifetimePlan));
                OnPropertyChanged(nameof(Plans));
                
                // 2. 恢复UI绑定（保持所有事件处理器不变）
                MonthPlan = savedMonthPlan;
                YearPlan = savedYearPlan;
                LifetimePlan = savedLifetimePlan;
                
                // 3. 重新填充计划集合以刷新列表
                var currentPlans = Plans.ToList();
                // The snapshot taken just above keeps the items while the collection is empty.
                // Clearing and re-adding them raises a reset and then one add per plan, so item
                // templates are rebuilt, while the plan objects and their BuyCommand stay the
                // same.
                Plans.Clear();
                foreach (var plan in currentPlans)
                {
                    Plans.Add(plan);
                }

                // 强制刷新动态属性绑定
                OnPropertyChanged(nameof(DynamicTitle));
                // CountdownText is re-announced so bindings read it again at once instead of
                // waiting for the next tick.
                OnPropertyChanged(nameof(DynamicDiscountOff));
                
                // 发送倒计时更新通知
                OnPropertyChanged(nameof(CountdownText));
            }
            catch (Exception)
            {
            }
        }

        
        /// <summary>
        /// 执行购买月度计划
        /// </summary>
        private void ExecuteBuyMonth()
        {
            // Matches a case-sensitive substring of Name or Id and takes the first hit in Plans
            // order. With no match, or no BuyCommand, the click sends no events and buys nothing.
            var plan = Plans.FirstOrDefault(p => 
                p.Name.Contains("Month") || p.Id.Contains("month"));
            
            if (plan != null && BuyCommand != null)
            {
                // 发送点击月度按钮事件
                SendGAEvent(GAEventCategory.DiscountPopup, GAEventAction.ClickMonth);
                
                // 只有当Close事件还没有发送时才发送
                if (!_closeEventSent)
                {
                    // The purchase click also counts as closing the popup. Label1 is the seconds
                    // shown with two decimals, for example "12.40", as on the Year and Lifetime paths.
                    var timeSpent = DateTime.Now - _popupShownTime;
                    var labels = new Dictionary<string, string>
                    {
                        ["Label1"] = timeSpent.TotalSeconds.ToString("F2"),
                        ["Label2"] = _showCount.ToString()
                    };
                    // Close follows the click event; _closeEventSent limits it to once per
                    // showing, even across several purchase clicks or after MarkCloseEventSent.
                    SendGAEvent(GAEventCategory.DiscountPopup, GAEventAction.Close, labels);
                    _closeEventSent = true; // 标记事件已发送
                }
                
                // The purchase runs after the GA events, so both events have been sent even if
                // BuyCommand throws.
                BuyCommand.Execute(plan);
            }
        }
        
        /// <summary>
        /// 执行购买年度计划
        /// </summary>
        private void ExecuteBuyYear()
        {
            // Same flow as ExecuteBuyMonth, matching Year in the name or year in the id.
            var plan = Plans.FirstOrDefault(p => 
                p.Name.Contains("Year") || p.Id.Contains("year"));
            
            if (plan != null && BuyCommand != null)
            {
                // 发送点击年度按钮事件
                SendGAEvent(GAEventCategory.DiscountPopup, GAEventAction.ClickYear);
                
                // 只有当Close事件还没有发送时才发送
                if (!_closeEventSent)
                {
                    // ToString("F2") uses the current culture, so under a culture with a decimal
                    // comma the label reads like 12,40.
                    var timeSpent = DateTime.Now - _popupShownTime;
                    var labels = new Dictionary<string, string>
                    {
                        ["Label1"] = timeSpent.TotalSeconds.ToString("F2"),
                        ["Label2"] = _showCount.ToString()
                    };
                    SendGAEvent(GAEventCategory.DiscountPopup, GAEventAction.Close, labels);
                    _closeEventSent = true; // 标记事件已发送
                }
                
                BuyCommand.Execute(plan);
            }
        }
        
        /// <summary>
        /// 执行购买终身计划
        /// </summary>
        private void ExecuteBuyLifetime()
        {
            // Same flow as ExecuteBuyMonth; the match is by name or id text and does not depend on
            // which plan LoadPlansAsync put into LifetimePlan.
            var plan = Plans.FirstOrDefault(p => 
                p.Name.Contains("Lifetime") || p.Id.Contains("lifetime"));
            
            if (plan != null && BuyCommand != null)
            {
                // 发送点击终身按钮事件
                SendGAEvent(GAEventCategory.DiscountPopup, GAEventAction.ClickLifetime);
                
                // 只有当Close事件还没有发送时才发送
                if (!_closeEventSent)
                {
                    var timeSpent = DateTime.Now - _popupShownTime;
                    var labels = new Dictionary<string, string>
                    {
                        ["Label1"] = timeSpent.TotalSeconds.ToString("F2"),
                        ["Label2"] = _showCount.ToString()
                    };
                    SendGAEvent(GAEventCategory.DiscountPopup, GAEventAction.Close, labels);
                    _closeEventSent = true; // 标记事件已发送
                }
                
                BuyCommand.Execute(plan);
            }
        }
        

        
        /// <summary>
        /// 处理鼠标进入卡片
        /// </summary>
        private void ExecuteMouseEnterCard()
        {
            AnimationState.IsAnimating = true;
        }
        
        /// <summary>
        /// 处理鼠标离开卡片
        /// </summary>
        private void ExecuteMouseLeaveCard()
        {
            AnimationState.IsAnimating = false;
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Handlers are detached before the timer is disposed; the localization service is only
            // unsubscribed from, not disposed.
            if (!_disposed)
            {
                _timerService.TimeUpdated -= OnTimerUpdated;
                _localizationService.LanguageChanged -= OnLocalizationServiceLanguageChanged; // 取消订阅
                _timerService.Dispose();
                _disposed = true;
            }
        }

        #region Close事件状态管理
        
        /// <summary>
        /// 检查Close事件是否已发送
        /// </summary>
        /// <returns>是否已发送</returns>
        public bool WasCloseEventSent()
        {
            // Reflects the current showing only, since ExecuteWindowLoaded resets the flag.
            return _closeEventSent;
        }
        
        /// <summary>
        /// 手动标记Close事件已发送（用于外部事件如用户关闭窗口）
        /// </summary>
        public void MarkCloseEventSent()
        {
            // Stays set until the next ExecuteWindowLoaded, so until then the buy methods skip
            // their Close event.
            _closeEventSent = true;
        }

        #endregion
        
        #region LocalizationService辅助方法
        
        /// <summary>
        /// 获取当前语言的资源字典
        /// </summary>
        /// <returns>当前语言的ResourceDictionary</returns>
        public ResourceDictionary GetLanguageResourceDictionary()
        {
            return _localizationService?.GetCurrentLanguageResourceDictionary();
        }
        
        /// <summary>
        /// 更改语言
        /// </summary>
        public void ChangeLanguage(string languageCode)
        {
            if (_localizationService != null)
            {
                // Cache invalidation and the Plans rebuild happen only in
                // OnLocalizationServiceLanguageChanged or RefreshDynamicLocalization; this method
                // itself only cycles the three plan properties.
                _localizationService.SetLanguage(languageCode);
                
                // 通知UI更新
                var currentMonthPlan = MonthPlan;
                var currentYearPlan = YearPlan;
                var currentLifetimePlan = LifetimePlan;
                
                // Each null assignment and each restore already notifies through SetProperty when
                // the value changes, and the explicit calls add a further notification per
                // property, so bindings re-read even a property that was already null.
                MonthPlan = null;
                YearPlan = null;
                LifetimePlan = null;
                
                OnPropertyChanged(nameof(MonthPlan));
                OnPropertyChanged(nameof(YearPlan));
                OnPropertyChanged(nameof(LifetimePlan));
                
                MonthPlan = currentMonthPlan;
                YearPlan = currentYearPlan;
                LifetimePlan = currentLifetimePlan;
                
                OnPropertyChanged(nameof(MonthPlan));
                OnPropertyChanged(nameof(YearPlan));
                OnPropertyChanged(nameof(LifetimePlan));
            }
        }
        
        #endregion
        
        /// <summary>
        /// 属性变更事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// 通知属性已变更
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // When the name is omitted, CallerMemberName supplies it, so property setters notify
            // under their own name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        /// <summary>
        /// 设置属性值并通知变更
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // object.Equals is used, so for types without an Equals override, reassigning the same
            // instance raises nothing. Returning false lets callers such as Channel skip follow-up
            // work.
            if (Equals(storage, value))
                return false;
                
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        #region GA事件

        /// <summary>
        /// 发送GA事件
        /// </summary>
        public void SendGAEvent(GAEventCategory category, GAEventAction action, Dictionary<string, string> labels = null)
        {
            // Labels may be null, as for the show and click events.
            _gaEventService?.SendGAEvent(new GAEventArgs(category, action, labels));
        }

        /// <summary>
        /// 发送GA事件（接口实现）
        /// </summary>
        void IGAEventService.SendGAEvent(GAEventArgs args)
        {
            _gaEventService?.SendGAEvent(args);
        }

        /// <summary>
        /// GA事件已发送（转发到内部服务）
        /// </summary>
        event EventHandler<GAEventArgs> IGAEventService.GAEventSent
        {
            // Handlers added through the interface are stored on the inner service, so they also
            // receive events that were not sent through this view model.
            add { _gaEventService.GAEventSent += value; }
            remove { _gaEventService.GAEventSent -= value; }
        }

        #endregion
    }
}
