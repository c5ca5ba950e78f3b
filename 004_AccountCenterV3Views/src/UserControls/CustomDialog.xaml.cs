/*
 * Builds and shows a modal message dialog from CustomDialogOptions. The constructor applies the
 * options in a fixed order: texts, then button icons that wrap those texts, button visibility,
 * status icon, layout and corner radii. The static Show and ShowDetailed methods create the
 * window, give it an owner picked from the open application windows, block in ShowDialog, and then
 * read Result and CloseReason. The button click handlers and Window_Closing set both values while
 * the window closes. A close that does not come from the Yes, No or Cancel buttons is recorded as
 * CloseButton, and for exit dialogs it also fires an analytics event.
 */
using System.Windows;
using System.Windows.Controls;
using AccountCenterV3.Services;
using AccountCenterV3.Utils;
using AccountCenterV3.Utils.Config;
using AccountCenterV3.Views.Languages;
using AccountCenterV3.Views.Themes;
using System.IO;
using System.Windows.Media;
using System.Windows.Shapes;
using AccountCenterV3.Views.Views;
using AccountCenterV3.Views.Helpers;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;

namespace AccountCenterV3.Views.UserControls
{
    /// <summary>
    /// CustomDialog.xaml 的交互逻辑
    /// </summary>
    public partial class CustomDialog : Window
    {
        /// <summary>
        /// Copied from the options at construction. When true, any close that bypasses the Yes, No
        /// and Cancel buttons fires the exit analytics event in Window_Closing.
        /// </summary>
        private readonly bool _isExitDialog;
        /// <summary>
        /// The Yes, No and Cancel handlers set this before closing, so Window_Closing can tell
        /// their closes apart from the close button or any other way the window gets closed.
        /// </summary>
        private bool _isButtonClosed;

        /// <summary>
        /// Stays false unless the Yes button closed the dialog. The static Show methods return it
        /// after ShowDialog ends.
        /// </summary>
        public bool Result { get; private set; }
        /// <summary>
        /// None until the dialog closes. It then becomes Confirm for Yes, Secondary for both No and
        /// Cancel, and CloseButton for every other close.
        /// </summary>
        public CustomDialogCloseReason CloseReason { get; private set; }

        public CustomDialog(CustomDialogOptions options)
        {
            // The theme is initialized before InitializeComponent, so theme resources already
            // exist when the XAML and the Apply methods below look them up.
            ThemeManager.InitializeDefaultTheme();
            InitializeComponent();

            // Null options behave like default options: OkCancel buttons, status icon allowed,
            // Icon None and no texts.
            var dialogOptions = options ?? new CustomDialogOptions();
            _isExitDialog = dialogOptions.IsExitDialog;

            // ApplyTexts must run before ApplyButtonIcons, because ApplyButtonIcons reads each
            // button's Content back as a string and wraps it. Run the other way round, the buttons
            // would wrap whatever content the XAML gave them, or empty text.
            ApplyTexts(dialogOptions);
            ApplyButtonIcons(dialogOptions);
            ApplyButtons(dialogOptions);
            ApplyIcon(dialogOptions.Icon, dialogOptions.ShowStatusIcon);
            ApplyLayout(dialogOptions);
            ApplyButtonCornerRadius(dialogOptions);
        }

        /// <summary>
        /// Resolves a display string in three tiers. A non-blank explicit text wins. Next comes the
        /// localized value of resourceKey, unless it is blank or equal to the key itself. Last
        /// comes fallback. Example: text null, key "Lang_X" and a lookup that returns "Lang_X"
        /// gives fallback.
        /// </summary>
        private static string GetText(string text, string resourceKey, string fallback)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                return text;
            }

            if (!string.IsNullOrWhiteSpace(resourceKey))
            {
                var localized = LanguageManager.GetString(resourceKey);
                if (!string.IsNullOrWhiteSpace(localized) && localized != resourceKey)
                {
                    return localized;
                }
            }

            return fallback;
        }

        private void ApplyTexts(CustomDialogOptions options)
        {
            var productDisplayName = ProductDisplayResolver.ResolveProductName(
                ConfigManager.Instance.Product,
                LanguageManager.CurrentCultureInfo ?? new System.Globalization.CultureInfo("en-US"));

            // The title falls back to the resolved product name, or to a fixed name when the
            // resolver returns a blank string.
            Title = GetText(options.Title, options.TitleResourceKey, string.IsNullOrWhiteSpace(productDisplayName) ? "Peldabex" : productDisplayName);
            MessageTextBlock.Text = GetText(options.Message, options.MessageResourceKey, string.Empty);
            // Each button's default text also goes through GetText, so the global resource key is
            // tried before the English literal. An explicit text or a per-option resource key
            // still comes first.
            YesBtn.Content = GetText(options.YesText, options.YesTextResourceKey, GetText(null, "Lang_Global_Confirm_89ed", "Confirm"));
            NoBtn.Content = GetText(options.NoText, options.NoTextResourceKey, GetText(null, "Lang_Global_No", "No"));
            CancelBtn.Content = GetText(options.CancelText, options.CancelTextResourceKey, GetText(null, "Lang_Global_Cancel", "Cancel"));

            ApplyProductIcon();
        }

        private void ApplyDialogStyleOverrides()
        {
            try
            {
                var primaryBg = Application.Current.TryFindResource("Ac_Brush_CustomDialogPrimaryButtonBackground") as Brush;
                if (primaryBg != null)
                {
                    YesBtn.Background = primaryBg;
                }

                var secondaryBg = Application.Current.TryFindResource("Ac_Brush_CustomDialogSecondaryButtonBackground");
                var secondaryBorder = Application.Current.TryFindResource("Ac_Brush_CustomDialogSecondaryButtonBorder");

                if (secondaryBg != null)
                {
                    NoBtn.Background = secondaryBg as Brush;
                    CancelBtn.Background = secondaryBg as Brush;
                }

                if (secondaryBorder != null)
                {
                    NoBtn.BorderBrush = secondaryBorder as Brush;
                    CancelBtn.BorderBrush = secondaryBorder as Brush;
                }

                NoBtn.Foreground = Application.Current.TryFindResource("Ac_Brush_LinkTextNormal") as Brush ?? NoBtn.Foreground;
                CancelBtn.Foreground = Application.Current.TryFindResource("Ac_Brush_LinkTextNormal") as Brush ?? CancelBtn.Foreground;
            }
            catch
            {
                // Keep style defaults when custom brushes are unavailable.
            }
        }

        /// <summary>
        /// A missing, zero or negative width leaves the window at its XAML width. Each spacing
        /// value comes from an application resource of type Thickness when one exists under the
        /// key, and otherwise from the literal given here.
        /// </summary>
        private void ApplyLayout(CustomDialogOptions options)
        {
            if (options.DialogWidth.HasValue && options.DialogWidth.Value > 0)
            {
                Width = options.DialogWidth.Value;
            }

            var verticalPanelMargin = GetThicknessResource("Ac_Spacing_DialogButtonsPanelVerticalMargin", new Thickness(32, 20, 32, 32));
            var horizontalPanelMargin = GetThicknessResource("Ac_Spacing_DialogButtonsPanelMargin", new Thickness(20, 20, 32, 32));
            var horizontalGapMargin = GetThicknessResource("Ac_Spacing_DialogButtonGapMargin", new Thickness(10, 0, 0, 0));
            var verticalButtonBottomMargin = GetThicknessResource("Ac_Spacing_DialogButtonBottomSpacing", new Thickness(0, 0, 0, 12));
            var verticalButtonTopMargin = GetThicknessResource("Ac_Spacing_DialogButtonTopSpacing", new Thickness(0, 12, 0, 0));

            // Vertical mode stretches all three buttons across the panel. By default YesBtn gets
            // 12 units below it, CancelBtn 12 above it and NoBtn none. A collapsed button takes no
            // space, so its margin disappears with it.
            if (options.StackButtonsVertically)
            {
                ButtonsPanel.Orientation = Orientation.Vertical;
                ButtonsPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
                ButtonsPanel.Margin = verticalPanelMargin;
                ApplyVerticalButtonLayout(YesBtn, verticalButtonBottomMargin);
                ApplyVerticalButtonLayout(NoBtn, new Thickness(0, 0, 0, 0));
                ApplyVerticalButtonLayout(CancelBtn, verticalButtonTopMargin);
            }
            else
            {
                // Horizontal mode right-aligns the panel and gives every button the same left gap
                // (10 by default) and a minimum width of 120. A collapsed button's gap vanishes
                // with it.
                ButtonsPanel.Orientation = Orientation.Horizontal;
                ButtonsPanel.HorizontalAlignment = HorizontalAlignment.Right;
                ButtonsPanel.Margin = horizontalPanelMargin;
                ApplyHorizontalButtonLayout(CancelBtn, horizontalGapMargin);
                ApplyHorizontalButtonLayout(NoBtn, horizontalGapMargin);
                ApplyHorizontalButtonLayout(YesBtn, horizontalGapMargin);
            }
        }

        /// <summary>
        /// Returns fallback when there is no running Application, when the key is missing, or when
        /// the key maps to something other than a Thickness.
        /// </summary>
        private static Thickness GetThicknessResource(string resourceKey, Thickness fallback)
        {
            if (Application.Current == null)
            {
                return fallback;
            }

            return Application.Current.TryFindResource(resourceKey) is Thickness thickness
                ? thickness
                : fallback;
        }

        /// <summary>
        /// Width NaN is Auto in WPF, so together with Stretch the button fills the panel width
        /// instead of keeping a width set in XAML. MinWidth 0 lets it shrink to a narrow panel.
        /// </summary>
        private static void ApplyVerticalButtonLayout(Button button, Thickness margin)
        {
            button.HorizontalAlignment = HorizontalAlignment.Stretch;
            button.MinWidth = 0;
            button.Width = double.NaN;
            button.Margin = margin;
        }

        /// <summary>
        /// Left alignment with Auto width lets each button grow with its text, but never below 120
        /// units.
        /// </summary>
        private static void ApplyHorizontalButtonLayout(Button button, Thickness margin)
        {
            button.HorizontalAlignment = HorizontalAlignment.Left;
            button.MinWidth = 120;
            button.Width = double.NaN;
            button.Margin = margin;
        }

        /// <summary>
        /// Each radius array is read as top-left, top-right, bottom-right, bottom-left, the order
        /// of the CornerRadius constructor. Arrays with fewer than four entries are ignored, and
        /// entries after the fourth are unused. Example: {8, 8, 0, 0} rounds only the two top
        /// corners by 8.
        /// </summary>
        private void ApplyButtonCornerRadius(CustomDialogOptions options)
        {
            if (options.PrimaryButtonCornerRadius != null && options.PrimaryButtonCornerRadius.Length >= 4)
            {
                // The radius is written to the template part named "Border". The template is
                // applied first, since the constructor runs before layout would apply it; if it
                // has no such part, the styled radius stays.
                YesBtn.ApplyTemplate();
                var primaryBorder = YesBtn.Template?.FindName("Border", YesBtn) as Border;
                if (primaryBorder != null)
                {
                    primaryBorder.CornerRadius = new CornerRadius(
                        options.PrimaryButtonCornerRadius[0],
                        options.PrimaryButtonCornerRadius[1],
                        options.PrimaryButtonCornerRadius[2],
                        options.PrimaryButtonCornerRadius[3]);
                }
            }

            // The secondary radius is built once and written to both NoBtn and CancelBtn. Each
            // goes through its own template part named Border, after its template has been forced
            // to apply.
            if (options.SecondaryButtonCornerRadius != null && options.SecondaryButtonCornerRadius.Length >= 4)
            {
                var secondaryCornerRadius = new CornerRadius(
                    options.SecondaryButtonCornerRadius[0],
                    options.SecondaryButtonCornerRadius[1],
                    options.SecondaryButtonCornerRadius[2],
                    options.SecondaryButtonCornerRadius[3]);

                NoBtn.ApplyTemplate();
                CancelBtn.ApplyTemplate();
                var noBorder = NoBtn.Template?.FindName("Border", NoBtn) as Border;
                var cancelBorder = CancelBtn.Template?.FindName("Border", CancelBtn) as Border;

                if (noBorder != null)
                {
                    noBorder.CornerRadius = secondaryCornerRadius;
                }

                if (cancelBorder != null)
                {
                    cancelBorder.CornerRadius = secondaryCornerRadius;
                }
            }
        }

        private void ApplyProductIcon()
        {
            var productIconPath = ConfigManager.Instance.Product?.LogoPath;
            if (string.IsNullOrWhiteSpace(productIconPath))
            {
                return;
            }

            try
            {
                var resolved = ConfigManager.ResolveConfigRelativePath(productIconPath);
                if (File.Exists(resolved))
                {
                    return;
                }
            }
            catch
            {
                // Ignore invalid icon paths and keep the default window icon.
            }
        }

        /// <summary>
        /// With no geometry, the text is returned as plain string content. Otherwise a horizontal
        /// StackPanel holds a 12x12 icon, a 6-unit gap and then the text.
        /// </summary>
        private static object BuildButtonContent(string text, Geometry iconData)
        {
            if (iconData == null)
            {
                return text;
            }

            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };

            var icon = new System.Windows.Shapes.Path
            {
                Data = iconData,
                Width = 12,
                Height = 12,
                Stretch = Stretch.Uniform,
                Margin = new Thickness(0, 0, 6, 0)
            };

            // Freezing acts on the Geometry object the caller placed in the options, so the caller
            // cannot modify it afterwards. A geometry that cannot be frozen is used as it is.
            if (icon.Data != null && icon.Data.CanFreeze)
            {
                icon.Data.Freeze();
            }

            // A resource reference rather than a one-time lookup, so the icon fill follows the
            // brush if the theme replaces it later.
            icon.SetResourceReference(Shape.FillProperty, "Ac_Brush_PromptTextPrimary");

            var textBlock = new TextBlock
            {
                Text = text,
                VerticalAlignment = VerticalAlignment.Center
            };

            panel.Children.Add(icon);
            panel.Children.Add(textBlock);
            return panel;
        }

        /// <summary>
        /// Works on the texts already set by ApplyTexts. Content that is not a string becomes empty
        /// text.
        /// </summary>
        private void ApplyButtonIcons(CustomDialogOptions options)
        {
            YesBtn.Content = BuildButtonContent(
                YesBtn.Content as string ?? string.Empty,
                options.YesIconData);

            NoBtn.Content = BuildButtonContent(
                NoBtn.Content as string ?? string.Empty,
                options.NoIconData);

            CancelBtn.Content = BuildButtonContent(
                CancelBtn.Content as string ?? string.Empty,
                options.CancelIconData);
        }

        private void ApplyButtons(CustomDialogOptions options)
        {
            // All three buttons start collapsed, so each case lists only what to show. A value
            // outside the four cases leaves the dialog with no visible buttons.
            YesBtn.Visibility = Visibility.Collapsed;
            NoBtn.Visibility = Visibility.Collapsed;
            CancelBtn.Visibility = Visibility.Collapsed;

            switch (options.Buttons)
            {
                case CustomDialogButtons.Ok:
                    YesBtn.Visibility = Visibility.Visible;
                    break;
                case CustomDialogButtons.OkCancel:
                    YesBtn.Visibility = Visibility.Visible;
                    CancelBtn.Visibility = Visibility.Visible;
                    break;
                case CustomDialogButtons.YesNo:
                    YesBtn.Visibility = Visibility.Visible;
                    NoBtn.Visibility = Visibility.Visible;
                    break;
                case CustomDialogButtons.YesNoCancel:
                    YesBtn.Visibility = Visibility.Visible;
                    NoBtn.Visibility = Visibility.Visible;
                    CancelBtn.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Hidden when the options turn the status icon off or choose None. The four other values
        /// each pick an image from the application resources by key.
        /// </summary>
        private void ApplyIcon(CustomDialogIcon icon, bool showStatusIcon)
        {
            if (!showStatusIcon || icon == CustomDialogIcon.None)
            {
                StatusIconPath.Visibility = Visibility.Collapsed;
                return;
            }

            switch (icon)
            {
                case CustomDialogIcon.Info:
                    StatusIconPath.Source = Application.Current.TryFindResource("Ac_Icon_Info_Circle") as ImageSource;
                    StatusIconPath.Visibility = Visibility.Visible;
                    break;
                case CustomDialogIcon.Warning:
                    StatusIconPath.Source = Application.Current.TryFindResource("Ac_Icon_Warning_Circle") as ImageSource;
                    StatusIconPath.Visibility = Visibility.Visible;
                    break;
                case CustomDialogIcon.Error:
                    StatusIconPath.Source = Application.Current.TryFindResource("Ac_Icon_Error_Circle") as ImageSource;
                    StatusIconPath.Visibility = Visibility.Visible;
                    break;
                case CustomDialogIcon.Question:
                    StatusIconPath.Source = Application.Current.TryFindResource("Ac_Icon_Question_Circle") as ImageSource;
                    StatusIconPath.Visibility = Visibility.Visible;
                    break;
                default:
                    StatusIconPath.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Starts a window drag from the custom title bar. Double clicks do not drag. A press whose
        /// source is a button, or whose source's direct parent is a button, is left for that button
        /// to handle.
        /// </summary>
        private void TitleBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 允许通过自定义标题栏拖动
            try
            {
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    if (e.ClickCount == 2)
                    {
                        return;
                    }

                    // If the click originated from a button (e.g. close X), don't start dragging.
                    if (e.OriginalSource is System.Windows.FrameworkElement fe)
                    {
                        if (fe is System.Windows.Controls.Button || fe is System.Windows.Controls.Primitives.ButtonBase)
                        {
                            return;
                        }

                        var parentFe = fe.Parent as System.Windows.FrameworkElement;
                        if (parentFe is System.Windows.Controls.Button || parentFe is System.Windows.Controls.Primitives.ButtonBase)
                        {
                            return;
                        }
                    }

                    // DragMove runs until the mouse is released and throws if the left button is
                    // no longer down. The empty catch keeps such a failure inside the handler.
                    // Marking the event handled stops it from bubbling further.
                    this.DragMove();
                    e.Handled = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// Picks the owner for a new dialog by scanning Application.Windows from the end. The first
        /// visible LoginSuccessWindow or LoginView found is returned at once; otherwise the result
        /// is the first visible window met in that scan. It returns null when there is no
        /// application or no visible window, and the dialog is then shown without an owner.
        /// </summary>
        private static Window ResolveOwnerWindow()
        {
            if (Application.Current == null)
            {
                return null;
            }

            Window fallbackOwner = null;
            for (var i = Application.Current.Windows.Count - 1; i >= 0; i--)
            {
                var window = Application.Current.Windows[i];
                if (window == null || !window.IsVisible)
                {
                    continue;
                }

                if (window is LoginSuccessWindow || window is LoginView)
                {
                    return window;
                }

                if (fallbackOwner == null)
                {
                    fallbackOwner = window;
                }
            }

            return fallbackOwner;
        }

        /// <summary>
        /// The flag and reason are set before DialogResult and Close, either of which closes the
        /// window and runs Window_Closing. Closing therefore sees a button close, keeps Confirm and
        /// does not fire the exit event.
        /// </summary>
        private void YesBtn_Click(object sender, RoutedEventArgs e)
        {
            _isButtonClosed = true;
            CloseReason = CustomDialogCloseReason.Confirm;
            Result = true;
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// No and Cancel give identical outcomes: Secondary as the reason and false as the result.
        /// </summary>
        private void NoBtn_Click(object sender, RoutedEventArgs e)
        {
            _isButtonClosed = true;
            CloseReason = CustomDialogCloseReason.Secondary;
            Result = false;
            DialogResult = false;
            Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            _isButtonClosed = true;
            CloseReason = CustomDialogCloseReason.Secondary;
            Result = false;
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Sets neither _isButtonClosed nor CloseReason, so Window_Closing records CloseButton and,
        /// for an exit dialog, fires the exit event. Result stays false.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Runs for every way the window closes. CloseReason is filled in only when no button
        /// handler has set one, so a Confirm or Secondary reason is never replaced.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_isButtonClosed && CloseReason == CustomDialogCloseReason.None)
            {
                CloseReason = CustomDialogCloseReason.CloseButton;
            }

            if (_isExitDialog && !_isButtonClosed)
            {
                AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_Exit", "Close_Exit", null);
            }
        }

        /// <summary>
        /// Shows a modal dialog with OK and, unless showCancel is false, Cancel. Returns true only
        /// when OK was clicked. A null okText falls back to the localized Confirm text.
        /// </summary>
        public static bool Show(string title, string message, string okText = null, bool showCancel = true)
        {
            var dlg = new CustomDialog(new CustomDialogOptions
            {
                Title = title,
                Message = message,
                YesText = okText,
                Buttons = showCancel ? CustomDialogButtons.OkCancel : CustomDialogButtons.Ok
            });
            var owner = ResolveOwnerWindow();
            if (owner != null)
            {
                dlg.Owner = owner;
            }

            dlg.ShowDialog();
            return dlg.Result;
        }

        /// <summary>
        /// Same flow as above but with full options; null options give the defaults.
        /// </summary>
        public static bool Show(CustomDialogOptions options)
        {
            var dlg = new CustomDialog(options);
            var owner = ResolveOwnerWindow();
            if (owner != null)
            {
                dlg.Owner = owner;
            }

            dlg.ShowDialog();
            return dlg.Result;
        }

        /// <summary>
        /// Like Show, but also returns why the dialog closed. This lets callers tell a No or Cancel
        /// click from a close-button dismissal, since both have Result false.
        /// </summary>
        public static CustomDialogShowResult ShowDetailed(CustomDialogOptions options)
        {
            var dlg = new CustomDialog(options);
            var owner = ResolveOwnerWindow();
            if (owner != null)
            {
                dlg.Owner = owner;
            }

            dlg.ShowDialog();
            return new CustomDialogShowResult
            {
                Result = dlg.Result,
                CloseReason = dlg.CloseReason
            };
        }
    }

    /// <summary>
    /// 自定义对话框展示结果
    /// </summary>
    public sealed class CustomDialogShowResult
    {
        /// <summary>
        /// 对话框返回结果
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// 对话框关闭原因
        /// </summary>
        public CustomDialogCloseReason CloseReason { get; set; }
    }

    public enum CustomDialogIcon
    {
        None,
        Info,
        Warning,
        Error,
        Question
    }

    public enum CustomDialogButtons
    {
        Ok,
        OkCancel,
        YesNo,
        YesNoCancel
    }

    /// <summary>
    /// After ShowDialog returns, one of the three non-None values is set; None is only seen while
    /// the dialog is still open.
    /// </summary>
    public enum CustomDialogCloseReason
    {
        None,
        Confirm,
        Secondary,
        CloseButton
    }
}
