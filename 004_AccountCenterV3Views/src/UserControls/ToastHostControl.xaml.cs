/*
 * Hosts a short stack of toast notifications. The public Show and ShowByResourceKey methods for
 * each severity turn plain text or a localized resource key into a ToastMessageItem, styled from
 * one of four theme palettes or a single unified palette, and append it to ToastItems on the UI
 * thread. Each toast gets its own pair of dispatcher timers: the first marks it fading after 2.6
 * seconds, and the second removes it 0.42 seconds later. Anything beyond three toasts is dropped
 * from the front at once. Palette brushes are looked up from resources with hex fallbacks and
 * resolved again on every Loaded. Language changes are relayed to live toasts while the handler is
 * attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using AccountCenterV3.Views.Languages;

namespace AccountCenterV3.Views.UserControls
{
    public partial class ToastHostControl : UserControl
    {
        /// <summary>
        /// Set and cleared only by AttachLanguageHandler and DetachLanguageHandler, so the
        /// constructor and every Loaded event can both call attach without registering
        /// OnLanguageChanged twice with LanguageManager.
        /// </summary>
        private bool _isLanguageHandlerAttached = false;

        /// <summary>
        /// The default is null rather than a collection, so no single collection is shared through
        /// metadata between instances; the constructor gives each control its own. Show, the timer
        /// handlers and OnLanguageChanged read this property at the moment they run, so replacing
        /// the collection affects only later additions and removals.
        /// </summary>
        public static readonly DependencyProperty ToastItemsProperty =
            DependencyProperty.Register(
                nameof(ToastItems),
                typeof(ObservableCollection<ToastMessageItem>),
                typeof(ToastHostControl),
                new PropertyMetadata(null));

        /// <summary>
        /// NaN is the WPF value meaning automatic width.
        /// </summary>
        public static readonly DependencyProperty ToastWidthProperty =
            DependencyProperty.Register(
                nameof(ToastWidth),
                typeof(double),
                typeof(ToastHostControl),
                new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty ToastMaxWidthProperty =
            DependencyProperty.Register(
                nameof(ToastMaxWidth),
                typeof(double),
                typeof(ToastHostControl),
                new PropertyMetadata(337d));

        public static readonly DependencyProperty ToastTextAlignmentProperty =
            DependencyProperty.Register(
                nameof(ToastTextAlignment),
                typeof(TextAlignment),
                typeof(ToastHostControl),
                new PropertyMetadata(TextAlignment.Left));

        /// <summary>
        /// When true, BuildMessageItem ignores severity and styles each new toast with the three
        /// Unified brushes, falling back to the info palette for any left null. It is read when a
        /// toast is built, so changing it does not restyle toasts already shown.
        /// </summary>
        public static readonly DependencyProperty UseUnifiedPaletteProperty =
            DependencyProperty.Register(
                nameof(UseUnifiedPalette),
                typeof(bool),
                typeof(ToastHostControl),
                new PropertyMetadata(false));

        public static readonly DependencyProperty ShowIconProperty =
            DependencyProperty.Register(
                nameof(ShowIcon),
                typeof(bool),
                typeof(ToastHostControl),
                new PropertyMetadata(true));

        public static readonly DependencyProperty UnifiedBackgroundBrushProperty =
            DependencyProperty.Register(
                nameof(UnifiedBackgroundBrush),
                typeof(Brush),
                typeof(ToastHostControl),
                new PropertyMetadata(null));

        public static readonly DependencyProperty UnifiedForegroundBrushProperty =
            DependencyProperty.Register(
                nameof(UnifiedForegroundBrush),
                typeof(Brush),
                typeof(ToastHostControl),
                new PropertyMetadata(null));

        public static readonly DependencyProperty UnifiedBorderBrushProperty =
            DependencyProperty.Register(
                nameof(UnifiedBorderBrush),
                typeof(Brush),
                typeof(ToastHostControl),
                new PropertyMetadata(null));

        /// <summary>
        /// Created once in the constructor; RefreshThemeResources replaces their brushes in place,
        /// and BuildMessageItem reads whatever brushes they hold when each toast is created.
        /// </summary>
        private readonly ToastPalette _successPalette;
        private readonly ToastPalette _warningPalette;
        private readonly ToastPalette _errorPalette;
        private readonly ToastPalette _infoPalette;

        /// <summary>
        /// Icon paths drawn in a 16-by-16 unit box and parsed once for all instances. The three
        /// circle paths are the same circle of radius 8 around (8,8), and Info and unified toasts
        /// reuse the warning shapes.
        /// </summary>
        private static readonly Geometry SuccessCircle = Geometry.Parse("M8 0C12.4183 0 16 3.58172 16 8C16 12.4183 12.4183 16 8 16C3.58172 16 0 12.4183 0 8C0 3.58172 3.58172 0 8 0Z");
        private static readonly Geometry SuccessCheck = Geometry.Parse("M12.8552 5.25522C13.0635 5.4635 13.0635 5.80119 12.8552 6.00947L7.4438 11.4209C7.23552 11.6292 6.89783 11.6292 6.68955 11.4209L3.81145 8.5428C3.60317 8.33453 3.60317 7.99684 3.81145 7.78856L4.18857 7.41143C4.39685 7.20315 4.73454 7.20315 4.94282 7.41143L7.06668 9.53529L11.7239 4.8781C11.9321 4.66982 12.2698 4.66982 12.4781 4.8781L12.8552 5.25522Z");
        private static readonly Geometry WarningCircle = Geometry.Parse("M8 0C12.4183 0 16 3.58172 16 8C16 12.4183 12.4183 16 8 16C3.58172 16 0 12.4183 0 8C0 3.58172 3.58172 0 8 0Z");
        private static readonly Geometry WarningBody = Geometry.Parse("M6.77071 3.76917C6.75954 3.62398 6.87434 3.5 7.01997 3.5H8.73003C8.87566 3.5 8.99046 3.62398 8.97929 3.76917L8.51776 9.76917C8.50774 9.89942 8.39913 10 8.26849 10H7.48151C7.35088 10 7.24226 9.89942 7.23225 9.76917L6.77071 3.76917Z");
        private static readonly Geometry WarningDot = Geometry.Parse("M6.75 11.875C6.75 11.2537 7.25368 10.75 7.875 10.75C8.49632 10.75 9 11.2537 9 11.875C9 12.4963 8.49632 13 7.875 13C7.25368 13 6.75 12.4963 6.75 11.875Z");
        private static readonly Geometry ErrorCircle = Geometry.Parse("M8 0C12.4183 0 16 3.58172 16 8C16 12.4183 12.4183 16 8 16C3.58172 16 0 12.4183 0 8C0 3.58172 3.58172 0 8 0Z");
        private static readonly Geometry ErrorLeft = Geometry.Parse("M10.8229 11.5772C10.7188 11.6813 10.55 11.6813 10.4458 11.5772L4.42294 5.55431C4.3188 5.45017 4.3188 5.28132 4.42294 5.17718L5.17718 4.42294C5.28132 4.3188 5.45017 4.3188 5.55431 4.42294L11.5772 10.4458C11.6813 10.55 11.6813 10.7188 11.5772 10.8229L10.8229 11.5772Z");
        private static readonly Geometry ErrorRight = Geometry.Parse("M5.17718 11.5772C5.28132 11.6813 5.45017 11.6813 5.55431 11.5772L11.5772 5.55431C11.6813 5.45017 11.6813 5.28132 11.5772 5.17718L10.8229 4.42294C10.7188 4.3188 10.55 4.3188 10.4458 4.42294L4.42294 10.4458C4.3188 10.55 4.3188 10.7188 4.42294 10.8229L5.17718 11.5772Z");

        public ToastHostControl()
        {
            InitializeComponent();

            // Show and OnLanguageChanged use this collection directly, so it is created before
            // anything else can run.
            ToastItems = new ObservableCollection<ToastMessageItem>();
            // During construction the control is not yet in a visual tree, so ResolveBrush finds
            // only its own and application resources; OnLoaded resolves the palettes again once
            // ancestors are reachable. Each hex string is used only when its key is not found.
            _infoPalette = BuildPalette("Ac_Brush_ToastBackgroundInfo", "Ac_Brush_ToastTextInfo", "Ac_Brush_ToastBorderInfo", "#FFFFFF", "#4E5969", "#E5E6EB");
            _successPalette = BuildPalette("Ac_Brush_ToastBackgroundSuccess", "Ac_Brush_ToastTextSuccess", "Ac_Brush_ToastBorderSuccess", "#D1F8EB", "#00A870", "#00CC87");
            _warningPalette = BuildPalette("Ac_Brush_ToastBackgroundWarning", "Ac_Brush_ToastTextWarning", "Ac_Brush_ToastBorderWarning", "#FFF8EB", "#F5A400", "#F5A400");
            _errorPalette = BuildPalette("Ac_Brush_ToastBackgroundError", "Ac_Brush_ToastTextError", "Ac_Brush_ToastBorderError", "#FBE5E5", "#EF4642", "#EF4642");
            // Subscribes at construction so toasts shown before the first Loaded still follow
            // language changes; the flag makes the later Loaded call a no-op.
            AttachLanguageHandler();

            // Unloaded detaches the language handler and Loaded reattaches it, so after the first
            // unload the control stays subscribed only while it is loaded.
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        public ObservableCollection<ToastMessageItem> ToastItems
        {
            get { return (ObservableCollection<ToastMessageItem>)GetValue(ToastItemsProperty); }
            set { SetValue(ToastItemsProperty, value); }
        }

        public double ToastWidth
        {
            get { return (double)GetValue(ToastWidthProperty); }
            set { SetValue(ToastWidthProperty, value); }
        }

        public double ToastMaxWidth
        {
            get { return (double)GetValue(ToastMaxWidthProperty); }
            set { SetValue(ToastMaxWidthProperty, value); }
        }

        public TextAlignment ToastTextAlignment
        {
            get { return (TextAlignment)GetValue(ToastTextAlignmentProperty); }
            set { SetValue(ToastTextAlignmentProperty, value); }
        }

        public bool UseUnifiedPalette
        {
            get { return (bool)GetValue(UseUnifiedPaletteProperty); }
            set { SetValue(UseUnifiedPaletteProperty, value); }
        }

        /// <summary>
        /// 控制是否显示 Toast 左侧的图标 (默认 true)
        /// </summary>
        public bool ShowIcon
        {
            get { return (bool)GetValue(ShowIconProperty); }
            set { SetValue(ShowIconProperty, value); }
        }

        public Brush UnifiedBackgroundBrush
        {
            get { return (Brush)GetValue(UnifiedBackgroundBrushProperty); }
            set { SetValue(UnifiedBackgroundBrushProperty, value); }
        }

        public Brush UnifiedForegroundBrush
        {
            get { return (Brush)GetValue(UnifiedForegroundBrushProperty); }
            set { SetValue(UnifiedForegroundBrushProperty, value); }
        }

        public Brush UnifiedBorderBrush
        {
            get { return (Brush)GetValue(UnifiedBorderBrushProperty); }
            set { SetValue(UnifiedBorderBrushProperty, value); }
        }

        /// <summary>
        /// Every public Show method may be called from any thread. The text overloads also look for
        /// a string resource whose value equals the message, and the ByResourceKey overloads
        /// translate the key first.
        /// </summary>
        public void ShowInfo(string message)
        {
            Show(message, ToastSeverity.Info);
        }

        public void ShowInfoByResourceKey(string resourceKey)
        {
            ShowByResourceKey(resourceKey, ToastSeverity.Info);
        }

        public void ShowSuccess(string message)
        {
            Show(message, ToastSeverity.Success);
        }

        public void ShowSuccessByResourceKey(string resourceKey)
        {
            ShowByResourceKey(resourceKey, ToastSeverity.Success);
        }

        public void ShowWarning(string message)
        {
            Show(message, ToastSeverity.Warning);
        }

        public void ShowWarningByResourceKey(string resourceKey)
        {
            ShowByResourceKey(resourceKey, ToastSeverity.Warning);
        }

        public void ShowError(string message)
        {
            Show(message, ToastSeverity.Error);
        }

        public void ShowErrorByResourceKey(string resourceKey)
        {
            ShowByResourceKey(resourceKey, ToastSeverity.Error);
        }

        /// <summary>
        /// Uses the same keys and fallbacks as the constructor. It runs on every Loaded and is
        /// public, so a theme switch can refresh colours for toasts shown afterwards.
        /// </summary>
        public void RefreshThemeResources()
        {
            ApplyPalette(_infoPalette, "Ac_Brush_ToastBackgroundInfo", "Ac_Brush_ToastTextInfo", "Ac_Brush_ToastBorderInfo", "#FFFFFF", "#4E5969", "#E5E6EB");
            ApplyPalette(_successPalette, "Ac_Brush_ToastBackgroundSuccess", "Ac_Brush_ToastTextSuccess", "Ac_Brush_ToastBorderSuccess", "#D1F8EB", "#00A870", "#00CC87");
            ApplyPalette(_warningPalette, "Ac_Brush_ToastBackgroundWarning", "Ac_Brush_ToastTextWarning", "Ac_Brush_ToastBorderWarning", "#FFF8EB", "#F5A400", "#F5A400");
            ApplyPalette(_errorPalette, "Ac_Brush_ToastBackgroundError", "Ac_Brush_ToastTextError", "Ac_Brush_ToastBorderError", "#FBE5E5", "#EF4642", "#EF4642");
        }

        private void ShowByResourceKey(string resourceKey, ToastSeverity severity)
        {
            // A blank key shows nothing.
            if (string.IsNullOrWhiteSpace(resourceKey))
            {
                return;
            }

            var localizedText = AccountCenterV3.Views.Languages.LanguageManager.GetString(resourceKey);
            // If translation returns blank text or echoes the key back, the key itself is shown
            // rather than nothing. For example, key "X" with no entry displays "X".
            if (string.IsNullOrWhiteSpace(localizedText) || localizedText == resourceKey)
            {
                localizedText = resourceKey;
            }

            // The key is stored on the item alongside the text it produced.
            Show(localizedText, severity, resourceKey);
        }

        private void Show(string message, ToastSeverity severity)
        {
            // The lookup reads application resources, so it too runs on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                // Re-enters on the UI thread asynchronously, so the toast appears after the
                // calling code moves on. BeginInvoke queues calls from one thread in order.
                Dispatcher.BeginInvoke(new Action(() => Show(message, severity)));
                return;
            }

            // The reverse lookup attaches a key to plain text that matches an application string
            // resource, so the item carries it as if it had been shown by key; the key is null
            // when nothing matches.
            Show(message, severity, ResolveResourceKeyByValue(message));
        }

        private void Show(string message, ToastSeverity severity, string messageResourceKey)
        {
            // Blank messages are dropped before any thread switch.
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            // Checked again because ShowByResourceKey calls this overload directly from whatever
            // thread its caller used.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(delegate ()
                {
                    Show(message, severity, messageResourceKey);
                }));
                return;
            }

            // Flags and brushes are read now, on the UI thread, so the item keeps the settings
            // that were in force when it was shown.
            var item = BuildMessageItem(
                message,
                severity,
                messageResourceKey,
                _infoPalette,
                _successPalette,
                _warningPalette,
                _errorPalette,
                UseUnifiedPalette,
                ShowIcon,
                UnifiedBackgroundBrush,
                UnifiedForegroundBrush,
                UnifiedBorderBrush);

            ToastItems.Add(item);

            // Each toast owns its timers, and a DispatcherTimer ticks on the dispatcher of this UI
            // thread, so the handlers may touch ToastItems directly. Timeline: visible for 2600
            // ms, then IsFadingOut is set, then the item is removed 420 ms later, about 3.0 s in
            // all.
            var timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(2600)
            };

            // Declared null first so the delegate can refer to itself. Stopping the timer and
            // unsubscribing on the first tick makes each timer fire exactly once and drop its
            // reference to the closure.
            EventHandler handler = null;
            handler = delegate (object sender, EventArgs args)
            {
                timer.Stop();
                timer.Tick -= handler;
                // The 420 ms wait below keeps the item in the collection while it is marked as
                // fading.
                item.IsFadingOut = true;

                var removeTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(420)
                };

                EventHandler removeHandler = null;
                removeHandler = delegate (object removeSender, EventArgs removeArgs)
                {
                    removeTimer.Stop();
                    removeTimer.Tick -= removeHandler;
                    // If the three-toast cap has already evicted the item, Remove finds nothing
                    // and returns false, so late timers change nothing.
                    ToastItems.Remove(item);
                };

                removeTimer.Tick += removeHandler;
                removeTimer.Start();
            };

            timer.Tick += handler;
            timer.Start();

            // Caps the stack at three by evicting the oldest item from index 0. Adding a fourth
            // toast leaves a count of 4, and one pass removes the first to return to 3. Evicted
            // items skip the fade step, although their timers still run.
            while (ToastItems.Count > 3)
            {
                ToastItems.RemoveAt(0);
            }
        }

        /// <summary>
        /// Maps severity and flags to a styled item. The unified branch wins over severity;
        /// otherwise Info, Success and Warning are matched in turn, and everything else falls to
        /// the last branch. Each call creates new icon brushes through BrushFrom.
        /// </summary>
        private static ToastMessageItem BuildMessageItem(
            string message,
            ToastSeverity severity,
            string messageResourceKey,
            ToastPalette infoPalette,
            ToastPalette successPalette,
            ToastPalette warningPalette,
            ToastPalette errorPalette,
            bool useUnifiedPalette,
            bool showIcon,
            Brush unifiedBackgroundBrush,
            Brush unifiedForegroundBrush,
            Brush unifiedBorderBrush)
        {
            if (useUnifiedPalette)
            {
                return new ToastMessageItem
                {
                    Message = message,
                    MessageResourceKey = messageResourceKey,
                    MessageText = message,
                    BackgroundBrush = unifiedBackgroundBrush ?? infoPalette.BackgroundBrush,
                    ForegroundBrush = unifiedForegroundBrush ?? infoPalette.ForegroundBrush,
                    BorderBrush = unifiedBorderBrush ?? infoPalette.BorderBrush,

                    IconCircleData = ToastHostControl.WarningCircle,
                    IconCircleBrush = ToastHostControl.BrushFrom("#4E5969"),
                    IconGlyphData = ToastHostControl.WarningBody,
                    IconGlyphBrush = ToastHostControl.BrushFrom("#FFFFFF"),
                    IconGlyphData2 = ToastHostControl.WarningDot,
                    IconGlyphBrush2 = ToastHostControl.BrushFrom("#FFFFFF"),
                    IconGlyphData2Visibility = Visibility.Visible,

                    IconVisibility = showIcon ? Visibility.Visible : Visibility.Collapsed
                };
            }

            if (severity == ToastSeverity.Info)
            {
                return new ToastMessageItem
                {
                    Message = message,
                    MessageResourceKey = messageResourceKey,
                    MessageText = message,
                    BackgroundBrush = infoPalette.BackgroundBrush,
                    ForegroundBrush = infoPalette.ForegroundBrush,
                    BorderBrush = infoPalette.BorderBrush,
                    IconCircleData = ToastHostControl.WarningCircle,
                    IconCircleBrush = ToastHostControl.BrushFrom("#4E5969"),
                    IconGlyphData = ToastHostControl.WarningBody,
                    IconGlyphBrush = ToastHostControl.BrushFrom("#FFFFFF"),
                    IconGlyphData2 = ToastHostControl.WarningDot,
                    IconGlyphBrush2 = ToastHostControl.BrushFrom("#FFFFFF"),
                    IconGlyphData2Visibility = Visibility.Visible,

                    IconVisibility = showIcon ? Visibility.Visible : Visibility.Collapsed
                };
            }

            if (severity == ToastSeverity.Success)
            {
                return new ToastMessageItem
                {
                    Message = message,
                    MessageResourceKey = messageResourceKey,
                    MessageText = message,
                    BackgroundBrush = successPalette.BackgroundBrush,
                    ForegroundBrush = successPalette.ForegroundBrush,
                    BorderBrush = successPalette.BorderBrush,
                    IconCircleData = ToastHostControl.SuccessCircle,
                    IconCircleBrush = ToastHostControl.BrushFrom("#79E9C3"),
                    IconGlyphData = ToastHostControl.SuccessCheck,
                    IconGlyphBrush = ToastHostControl.BrushFrom("#00CC87"),
                    IconGlyphData2Visibility = Visibility.Collapsed,

                    IconVisibility = showIcon ? Visibility.Visible : Visibility.Collapsed
                };
            }

            if (severity == ToastSeverity.Warning)
            {
                return new ToastMessageItem
                {
                    Message = message,
                    MessageResourceKey = messageResourceKey,
                    MessageText = message,
                    BackgroundBrush = warningPalette.BackgroundBrush,
                    ForegroundBrush = warningPalette.ForegroundBrush,
                    BorderBrush = warningPalette.BorderBrush,
                    IconCircleData = ToastHostControl.WarningCircle,
                    IconCircleBrush = ToastHostControl.BrushFrom("#FFDE99"),
                    IconGlyphData = ToastHostControl.WarningBody,
                    IconGlyphBrush = ToastHostControl.BrushFrom("#F5A400"),
                    IconGlyphData2 = ToastHostControl.WarningDot,
                    IconGlyphBrush2 = ToastHostControl.BrushFrom("#F5A400"),
                    IconGlyphData2Visibility = Visibility.Visible,

                    IconVisibility = showIcon ? Visibility.Visible : Visibility.Collapsed
                };
            }

            // Reached for Error and for any severity value not matched above.
            return new ToastMessageItem
            {
                Message = message,
                MessageResourceKey = messageResourceKey,
                MessageText = message,
                BackgroundBrush = errorPalette.BackgroundBrush,
                ForegroundBrush = errorPalette.ForegroundBrush,
                BorderBrush = errorPalette.BorderBrush,
                IconCircleData = ToastHostControl.ErrorCircle,
                IconCircleBrush = ToastHostControl.BrushFrom("#F9B9B8"),
                IconGlyphData = ToastHostControl.ErrorLeft,
                IconGlyphBrush = ToastHostControl.BrushFrom("#F15C59"),
                IconGlyphData2 = ToastHostControl.ErrorRight,
                IconGlyphBrush2 = ToastHostControl.BrushFrom("#F15C59"),
                IconGlyphData2Visibility = Visibility.Visible,

                IconVisibility = showIcon ? Visibility.Visible : Visibility.Collapsed
            };
        }

        private void ApplyPalette(
            ToastPalette palette,
            string backgroundResourceKey,
            string foregroundResourceKey,
            string borderResourceKey,
            string defaultBackground,
            string defaultForeground,
            string defaultBorder)
        {
            // Returns without change when the palette is missing. The three brushes are replaced
            // in place, so the readonly palette fields keep pointing at the same objects.
            if (palette == null)
            {
                return;
            }

            palette.BackgroundBrush = ResolveBrush(backgroundResourceKey, defaultBackground);
            palette.ForegroundBrush = ResolveBrush(foregroundResourceKey, defaultForeground);
            palette.BorderBrush = ResolveBrush(borderResourceKey, defaultBorder);
        }

        private static Brush BrushFrom(string color)
        {
            // Parses a colour string such as "#4E5969" into a Color and wraps it in a new brush;
            // an unparsable string makes ColorConverter throw.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
        }

        private ToastPalette BuildPalette(
            string backgroundResourceKey,
            string foregroundResourceKey,
            string borderResourceKey,
            string defaultBackground,
            string defaultForeground,
            string defaultBorder)
        {
            return new ToastPalette
            {
                BackgroundBrush = ResolveBrush(backgroundResourceKey, defaultBackground),
                ForegroundBrush = ResolveBrush(foregroundResourceKey, defaultForeground),
                BorderBrush = ResolveBrush(borderResourceKey, defaultBorder)
            };
        }

        private Brush ResolveBrush(string resourceKey, string fallbackColor)
        {
            // Lookup order is TryFindResource on this element and its ancestors, then the
            // application's resources directly, then a new brush parsed from the fallback hex. A
            // resource under the key that is not a Brush counts as missing.
            var brush = TryFindResource(resourceKey) as Brush;
            if (brush != null)
            {
                return brush;
            }

            var application = Application.Current;
            if (application != null)
            {
                var appBrush = application.TryFindResource(resourceKey) as Brush;
                if (appBrush != null)
                {
                    return appBrush;
                }
            }

            return BrushFrom(fallbackColor);
        }

        private static string ResolveResourceKeyByValue(string message)
        {
            if (string.IsNullOrWhiteSpace(message) || Application.Current == null)
            {
                return null;
            }

            // Scans the application-level dictionary in enumeration order and takes the first
            // string resource whose value equals the message exactly, case included. With no
            // match, FirstOrDefault yields a default DictionaryEntry whose Key is null, so the
            // method returns null. When two keys share the same text, the one enumerated first
            // wins.
            var match = Application.Current.Resources
                .Cast<System.Collections.DictionaryEntry>()
                .FirstOrDefault(entry =>
                    entry.Key is string &&
                    entry.Value is string &&
                    string.Equals((string)entry.Value, message, StringComparison.Ordinal));

            return match.Key as string;
        }

        private void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            // Iterates a snapshot, so a toast added or removed while items refresh cannot
            // invalidate the enumeration.
            foreach (ToastMessageItem item in ToastItems.ToList())
            {
                item.RefreshLanguage();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            DetachLanguageHandler();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Re-resolves the palettes now that the control is in the tree, so brushes defined by
            // ancestors or a changed theme apply to later toasts.
            RefreshThemeResources();
            AttachLanguageHandler();
        }

        private void AttachLanguageHandler()
        {
            if (_isLanguageHandlerAttached)
            {
                return;
            }

            LanguageManager.AddLanguageChangedHandler(OnLanguageChanged);
            _isLanguageHandlerAttached = true;
        }

        private void DetachLanguageHandler()
        {
            if (!_isLanguageHandlerAttached)
            {
                return;
            }

            LanguageManager.RemoveLanguageChangedHandler(OnLanguageChanged);
            _isLanguageHandlerAttached = false;
        }
    }
}
