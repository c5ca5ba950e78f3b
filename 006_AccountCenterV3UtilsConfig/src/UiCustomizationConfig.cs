/*
 * Holds optional UI theme overrides read from configuration. Colors are strings, sizes are
 * nullable integers, shadow opacity and blur are nullable doubles, and there are text translations
 * per language and named color references. Every member is a plain auto-property with no
 * initializer, so a key missing from the config leaves it null. The nullable numbers let an
 * explicit 0 be told apart from an absent value. Nothing here parses, validates or range-checks a
 * value; each passes through as read. Serialized with Newtonsoft's default settings, unset members
 * are written as explicit null entries.
 */
using System.Collections.Generic;

namespace AccountCenterV3.Utils.Config
{
    /// <summary>
    /// UI 自定义配置
    /// </summary>
    public class UiCustomizationConfig
    {
        /// <summary>
        /// 自定义文本翻译（key 为语言代码，value 为文本字典）
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> CustomTranslations { get; set; }

        /// <summary>
        /// 主色调
        /// </summary>
        public string PrimaryColor { get; set; }

        /// <summary>
        /// 次要色调
        /// </summary>
        public string SecondaryColor { get; set; }

        /// <summary>
        /// 字体族名称（如 "Microsoft YaHei", "微软雅黑", "宋体", "SimHei" 等）
        /// </summary>
        public string FontFamily { get; set; }

        /// <summary>
        /// 颜色引用定义（用于在配置文件中定义颜色资源的引用）
        /// key 为引用名称（如 "DefaultBrand"），value 为颜色资源 key（如 "ThemeColor_BrandBlue"）
        /// 这样在配置文件中可以直接使用引用名称，而不需要方括号引用语法
        /// </summary>
        public Dictionary<string, string> ColorReferences { get; set; }

        // 窗口背景颜色
        public string WindowBackground { get; set; }

        // 窗口边框颜色
        public string WindowBorderColor { get; set; }

        // 窗口边框厚度
        public int? WindowBorderThickness { get; set; }

        // 输入框背景颜色（Normal 状态）
        public string InputBackgroundNormal { get; set; }

        // 输入框边框颜色（Normal 状态）
        public string InputBorderNormal { get; set; }

        // 输入框边框颜色（Error 状态）
        public string InputBorderError { get; set; }

        // 输入框文本颜色（Normal 状态）
        public string InputTextNormal { get; set; }

        // 输入框文本颜色（Disabled 状态）
        public string InputTextDisabled { get; set; }

        // 提示文字颜色
        public string TextHintColor { get; set; }

        // 输入框圆角半径
        public int? InputCornerRadius { get; set; }

        // 提示文本主色调
        public string PromptTextPrimaryColor { get; set; }

        // 提示文本次要色调
        public string PromptTextSecondaryColor { get; set; }

        // 提示文本大小
        public int? PromptTextLargeSize { get; set; }

        // 提示文本常规尺寸
        public int? PromptTextNormalSize { get; set; }

        /// <summary>
        /// Title, subtitle, body and caption sizes are whole numbers; null leaves a size
        /// unconfigured, while 0 is kept as a configured value.
        /// </summary>
        public int? TitleFontSize { get; set; }

        public int? SubtitleFontSize { get; set; }

        public int? BodyFontSize { get; set; }

        public int? CaptionFontSize { get; set; }

        /// <summary>
        /// Stored apart from TextPrimaryColor and PromptTextPrimaryColor; nothing in this class
        /// falls back from one to another when it is null.
        /// </summary>
        public string DialogTextPrimaryColor { get; set; }

        // 主按钮背景（正常状态）
        public string PrimaryButtonBackgroundNormal { get; set; }

        // 主按钮背景（悬停状态）
        public string PrimaryButtonBackgroundHover { get; set; }

        // 主按钮背景（按下状态）
        public string PrimaryButtonBackgroundPressed { get; set; }

        // 主按钮背景（禁用状态）
        public string PrimaryButtonBackgroundDisabled { get; set; }

        // 主按钮文本（正常状态）
        public string PrimaryButtonTextNormal { get; set; }

        // 主按钮文本（禁用状态）
        public string PrimaryButtonTextDisabled { get; set; }

        // 主按钮圆角半径
        public int? PrimaryButtonCornerRadius { get; set; }

        // 次要按钮背景（悬停状态）
        public string SecondaryButtonBackgroundHover { get; set; }

        // 第三按钮背景（正常状态）
        public string ThirdlyButtonBackgroundNormal { get; set; }

        // 第三按钮背景（悬停状态）
        public string ThirdlyButtonBackgroundHover { get; set; }

        // 第三按钮边框（正常状态）
        public string ThirdlyButtonBorderNormal { get; set; }

        // 第三按钮文本（正常状态）
        public string ThirdlyButtonTextNormal { get; set; }

        // 第三按钮文本（悬停状态）
        public string ThirdlyButtonTextHover { get; set; }

        // 第三按钮高度
        public int? ThirdlyButtonHeight { get; set; }

        // 第三按钮圆角半径
        public int? ThirdlyButtonCornerRadius { get; set; }

        // 自定义对话框圆角半径
        public int? CustomDialogCornerRadius { get; set; }

        // 自定义对话框主按钮圆角半径
        public int? CustomDialogPrimaryButtonCornerRadius { get; set; }

        // 自定义对话框次要按钮圆角半径
        public int? CustomDialogSecondaryButtonCornerRadius { get; set; }

        // 自定义对话框主按钮背景
        public string CustomDialogPrimaryButtonBackground { get; set; }

        // 自定义对话框次要按钮背景
        public string CustomDialogSecondaryButtonBackground { get; set; }

        // 自定义对话框次要按钮边框
        public string CustomDialogSecondaryButtonBorder { get; set; }

        // 自定义对话框按钮高度
        public int? CustomDialogButtonHeight { get; set; }

        // 关闭按钮悬停背景
        public string CloseButtonHoverBackground { get; set; }

        // 关闭按钮按下背景
        public string CloseButtonPressedBackground { get; set; }

        // 关闭按钮图标（正常状态）
        public string CloseButtonIconNormal { get; set; }

        // 关闭按钮图标（悬停状态）
        public string CloseButtonIconHover { get; set; }

        // 推荐窗口边框颜色
        public string NudgeBorderColor { get; set; }

        // 推荐窗口文本颜色
        public string NudgeTextColor { get; set; }

        // Toast Notification - Info
        public string ToastBackgroundInfo { get; set; }
        /// <summary>
        /// Each toast state, info, success, warning and error, has its own background, text and
        /// border value, and none is derived from another here.
        /// </summary>
        public string ToastTextInfo { get; set; }
        public string ToastBorderInfo { get; set; }

        // Toast Notification - Success
        public string ToastBackgroundSuccess { get; set; }
        public string ToastTextSuccess { get; set; }
        public string ToastBorderSuccess { get; set; }

        // Toast Notification - Warning
        public string ToastBackgroundWarning { get; set; }
        public string ToastTextWarning { get; set; }
        public string ToastBorderWarning { get; set; }

        // Toast Notification - Error
        public string ToastBackgroundError { get; set; }
        public string ToastTextError { get; set; }
        public string ToastBorderError { get; set; }

        // Text Colors
        public string TextPrimaryColor { get; set; }
        /// <summary>
        /// The primary, normal and secondary text colors are independent settings; an unset one
        /// stays null rather than copying a neighbor.
        /// </summary>
        public string TextNormalColor { get; set; }
        public string TextSecondaryColor { get; set; }

        // Modal Overlay and Info Panel
        public string ModalOverlayColor { get; set; }
        /// <summary>
        /// Set independently of ModalOverlayColor; either may be null on its own.
        /// </summary>
        public string InfoPanelBackgroundColor { get; set; }

        // Success Color
        public string SuccessColor { get; set; }

        // Link Text (Hyperlink) Colors
        public string LinkTextNormalColor { get; set; }
        /// <summary>
        /// Hover and pressed link colors are not derived from LinkTextNormalColor here, so leaving
        /// one out keeps it null even when the normal color is set.
        /// </summary>
        public string LinkTextHoverColor { get; set; }
        public string LinkTextPressedColor { get; set; }

        // Card Corner Radius
        public int? CardCornerRadius { get; set; }

        // Shadow Properties
        public double? WindowShadowOpacity { get; set; }
        /// <summary>
        /// Opacity and blur are doubles so fractional values such as 0.35 survive loading. No range
        /// is enforced, so any value is kept as given.
        /// </summary>
        public double? WindowShadowBlurRadius { get; set; }
        public double? NudgeShadowOpacity { get; set; }
        /// <summary>
        /// The nudge shadow pair is separate from the window shadow pair; setting only the window
        /// values leaves these null.
        /// </summary>
        public double? NudgeShadowBlurRadius { get; set; }

        // LoginSuccessWindow colors
        public string LoginSuccessAvatarFallbackBackgroundColor { get; set; }
        /// <summary>
        /// The LoginSuccess colors are strings in the same unchecked form as the rest of the class,
        /// each independent of the others.
        /// </summary>
        public string LoginSuccessAvatarBorderColor { get; set; }
        public string LoginSuccessTooltipBackgroundColor { get; set; }
        public string LoginSuccessTooltipTextColor { get; set; }
        public string LoginSuccessUsernameTextColor { get; set; }
        /// <summary>
        /// The paid badge start and end colors, like the free badge pair below, are separate
        /// settings and may be given one without the other.
        /// </summary>
        public string LoginSuccessPaidBadgeStartColor { get; set; }
        public string LoginSuccessPaidBadgeEndColor { get; set; }
        public string LoginSuccessPaidBadgeCheckColor { get; set; }
        public string LoginSuccessPaidBadgeTextColor { get; set; }
        public string LoginSuccessFreeBadgeStartColor { get; set; }
        public string LoginSuccessFreeBadgeEndColor { get; set; }
        public string LoginSuccessFreeBadgeTextColor { get; set; }
        public string LoginSuccessRefreshIconColor { get; set; }
        public string LoginSuccessRefreshIconHoverColor { get; set; }
        public string LoginSuccessRefreshPressedBackgroundColor { get; set; }
        public string LoginSuccessInfoIconColor { get; set; }
        public string LoginSuccessInfoIconHoverColor { get; set; }
        public string LoginSuccessCustomerSupportTextColor { get; set; }
        public string LoginSuccessCustomerSupportHoverColor { get; set; }
        public string LoginSuccessFeatureIconColor { get; set; }
        public string LoginSuccessFeatureTextColor { get; set; }
        public string LoginSuccessDividerColor { get; set; }
        public string LoginSuccessPlanBackgroundColor { get; set; }
        public string LoginSuccessPlanBorderColor { get; set; }
        /// <summary>
        /// Start, middle and end ribbon colors are three separate settings; any subset may be
        /// configured.
        /// </summary>
        public string LoginSuccessPlanRibbonStartColor { get; set; }
        public string LoginSuccessPlanRibbonMiddleColor { get; set; }
        public string LoginSuccessPlanRibbonEndColor { get; set; }
        public string LoginSuccessPlanRibbonTextColor { get; set; }
        public string LoginSuccessPlanOriginalPriceColor { get; set; }
        public string LoginSuccessSubProductBackgroundColor { get; set; }
        public string LoginSuccessSubProductBorderColor { get; set; }
        public string LoginSuccessLogoutTextColor { get; set; }
        public string LoginSuccessLogoutHoverTextColor { get; set; }
        /// <summary>
        /// Normal, hover and disabled buy button backgrounds are separate, and this group has no
        /// pressed-state background, unlike the primary button.
        /// </summary>
        public string LoginSuccessBuyButtonBackgroundNormal { get; set; }
        public string LoginSuccessBuyButtonBackgroundHover { get; set; }
        public string LoginSuccessBuyButtonBackgroundDisabled { get; set; }
        public string LoginSuccessBuyButtonTextColor { get; set; }
        /// <summary>
        /// The only number in the LoginSuccess group; null leaves the buy button's corner radius
        /// unconfigured, and 0 is kept as a configured value.
        /// </summary>
        public int? LoginSuccessBuyButtonCornerRadius { get; set; }
    }
}
