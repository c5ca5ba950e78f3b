/*
 * Pushes UI customization settings into a WPF ResourceDictionary, by default the application's
 * resources, so anything looking up the fixed keys gets new colors, brushes, fonts, sizes and
 * radii. InitializeDefaultTheme and SetTheme remove merged LightTheme or DarkTheme dictionaries,
 * merge the global styles once, reset the default font and then pass the current config to
 * CustomizeTheme. CustomizeTheme runs either every entry of a static applier table or only those
 * named by dirty paths that NormalizeDirtyPropertyNames reduces to property names. Empty, null or
 * unparsable values leave existing resources untouched, and the only mutable shared state is the
 * initialization flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using AccountCenterV3.Utils.Config;

namespace AccountCenterV3.Views.Themes
{
    /// <summary>
    /// 主题管理器
    /// 负责动态加载和切换主题（自定义UI）
    /// </summary>
    public static class ThemeManager
    {
        /// <summary>
        /// Set to true by both InitializeDefaultTheme and SetTheme but read only by
        /// InitializeDefaultTheme, so once either has run, InitializeDefaultTheme returns at once
        /// while SetTheme keeps re-applying on every call.
        /// </summary>
        private static bool _isInitialized = false;
        /// <summary>
        /// Relative component URI handed to Application.LoadComponent. EnsureGlobalStylesMerged
        /// searches merged dictionary sources for this same path text, written there without the
        /// leading slash, so the two must stay in step if the styles file moves.
        /// </summary>
        private const string GlobalStylesComponentPath =
            "/AccountCenterV3.Views;component/Styles/GlobalStyles.xaml";
        /// <summary>
        /// Leading segment stripped from incoming dirty paths, compared case-insensitively, so
        /// "UiCustomization.PrimaryColor" and "PrimaryColor" select the same table entry.
        /// </summary>
        private const string UiCustomizationPathPrefix = "UiCustomization.";
        /// <summary>
        /// Maps each config property name to the action that writes its value into a resource
        /// dictionary; each entry reads only the config property of the same name. The comparer is
        /// case-insensitive, so a dirty path such as "primarycolor" still finds its entry. A full
        /// refresh runs every value, a partial one only the named keys; a config property with no
        /// entry here never reaches the resources.
        /// </summary>
        private static readonly Dictionary<string, Action<ResourceDictionary, UiCustomizationConfig>>
            _resourceAppliers = new Dictionary<string, Action<ResourceDictionary, UiCustomizationConfig>>(StringComparer.OrdinalIgnoreCase)
            {
                ["WindowBackground"] = (resources, config) =>
                {
                    // The same color is written as a new brush under each of two keys, so styles
                    // using either name change together; an empty or unparsable color leaves both
                    // keys as they were.
                    UpdateResourceIfValid(resources, "Ac_Brush_WindowBackgroundBrush", config.WindowBackground);
                    UpdateResourceIfValid(resources, "Ac_WindowBackgroundBrush", config.WindowBackground);
                },
                ["WindowBorderColor"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_WindowBorderBrush", config.WindowBorderColor);
                    UpdateResourceIfValid(resources, "Ac_WindowBorderBrush", config.WindowBorderColor);
                    // The third key gets a brush at half opacity: for "#FF0000" the brush color
                    // stays fully opaque red while Brush.Opacity is 0.5, so it renders as a
                    // translucent version of the border color.
                    UpdateResourceIfValid(resources, "Ac_Brush_CustomWindowBorderBrush", config.WindowBorderColor, 0.5);
                },
                ["InputBackgroundNormal"] = (resources, config) =>
                {
                    // Input entries each write one brush key; a config value left empty keeps
                    // whatever brush the global styles defined.
                    UpdateResourceIfValid(resources, "Ac_Brush_InputBackgroundNormal", config.InputBackgroundNormal);
                },
                ["InputBorderNormal"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_InputBorderNormal", config.InputBorderNormal);
                },
                ["InputBorderError"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_InputBorderError", config.InputBorderError);
                },
                ["InputTextNormal"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_InputTextNormal", config.InputTextNormal);
                },
                ["InputTextDisabled"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_InputTextDisabled", config.InputTextDisabled);
                },
                ["TextHintColor"] = (resources, config) =>
                {
                    // The hint color also drives the navigation icon hover brush, so changing
                    // TextHintColor restyles that icon state too; this table has no separate
                    // setting for it.
                    UpdateResourceIfValid(resources, "Ac_Brush_TextHintColorBrush", config.TextHintColor);
                    UpdateResourceIfValid(resources, "Ac_Brush_TextHintBrush", config.TextHintColor);
                    UpdateResourceIfValid(resources, "Ac_Brush_NavigationIconHoverBrush", config.TextHintColor);
                },
                ["TextPrimaryColor"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_TextPrimaryBrush", config.TextPrimaryColor);
                },
                ["TextNormalColor"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_TextNormalBrush", config.TextNormalColor);
                },
                ["TextSecondaryColor"] = (resources, config) =>
                {
                    // Secondary text color is reused for the secondary button foreground key.
                    UpdateResourceIfValid(resources, "Ac_Brush_TextSecondaryBrush", config.TextSecondaryColor);
                    UpdateResourceIfValid(resources, "Ac_Brush_SecondaryButtonForegroundBrush", config.TextSecondaryColor);
                },
                ["ModalOverlayColor"] = (resources, config) =>
                {
                    // No opacity is passed here, so any translucency of the overlay must come from
                    // the alpha digits in the color string, e.g. "#80000000" rather than
                    // "#000000".
                    UpdateResourceIfValid(resources, "Ac_Brush_ModalOverlayBrush", config.ModalOverlayColor);
                },
                ["InfoPanelBackgroundColor"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_InfoPanelBackgroundBrush", config.InfoPanelBackgroundColor);
                },
                ["SuccessColor"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_SuccessBrush", config.SuccessColor);
                },
                ["PromptTextPrimaryColor"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_PromptTextPrimary", config.PromptTextPrimaryColor);
                    UpdateResourceIfValid(resources, "Ac_PromptTextPrimary", config.PromptTextPrimaryColor);
                },
                ["PromptTextSecondaryColor"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_PromptTextSecondary", config.PromptTextSecondaryColor);
                    UpdateResourceIfValid(resources, "Ac_PromptTextSecondary", config.PromptTextSecondaryColor);
                },
                ["DialogTextPrimaryColor"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_DialogTextPrimaryBrush", config.DialogTextPrimaryColor);
                },
                ["PrimaryColor"] = (resources, config) =>
                {
                    // PrimaryColor fans out to more resources than any other entry: plain brushes,
                    // a translucent selection brush, derived link brushes, fixed-alpha Color
                    // resources and a gradient. Every helper parses the same string on its own, so
                    // a bad value fails in each of them and none of these keys change.
                    UpdateResourceIfValid(resources, "Ac_Brush_BrandColorBrush", config.PrimaryColor);
                    UpdateResourceIfValid(resources, "Ac_Brush_CustomDialogInfoIconBrush", config.PrimaryColor);
                    UpdateResourceIfValid(resources, "Ac_Brush_AccentTextColorBrush", config.PrimaryColor);
                    UpdateResourceIfValid(resources, "Ac_AccentTextColorBrush", config.PrimaryColor);
                    // The focused input border follows the primary color; there is no separate
                    // setting for it.
                    UpdateResourceIfValid(resources, "Ac_Brush_InputBorderFocused", config.PrimaryColor);
                    UpdateResourceIfValid(resources, "Ac_Brush_HyperlinkTextNormal", config.PrimaryColor);
                    // The selection brush keeps the full primary color but sets Brush.Opacity to
                    // 0.4, so it renders at 40 percent opacity.
                    UpdateResourceIfValid(resources, "Ac_Brush_SelectionBrush", config.PrimaryColor, 0.4);
                    // Computes lighter hover and darker pressed link brushes from the primary
                    // color; the arithmetic is in UpdateHyperlinkDerivedBrushes.
                    UpdateHyperlinkDerivedBrushes(resources, config.PrimaryColor);
                    // This key receives a Color struct, not a brush.
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessPlanSelectedBorderColor", config.PrimaryColor);
                    // Stored as a Color whose alpha is 0.6 × 255 truncated to 153, with the
                    // primary's red, green and blue.
                    UpdateResourceWithAlpha(resources, "Ac_Color_LoginSuccessPlanSelectedOriginalPriceColor", config.PrimaryColor, 0.6);
                    // Writes the accent colors with fixed alpha steps and the loading indicator
                    // colors.
                    UpdatePrimaryColorAlphaVariants(resources, config.PrimaryColor);
                    // Rebuilds the diagonal gradient brush from the primary color on every call.
                    UpdateGooglePollingSpinnerBrush(resources, config.PrimaryColor);
                },
                ["SecondaryColor"] = (resources, config) =>
                {
                    // SecondaryColor only drives the secondary button background; its foreground
                    // comes from TextSecondaryColor above.
                    UpdateResourceIfValid(resources, "Ac_Brush_SecondaryButtonBackgroundBrush", config.SecondaryColor);
                },
                ["SecondaryButtonBackgroundHover"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_SecondaryButtonBackgroundHover", config.SecondaryButtonBackgroundHover);
                },
                ["PrimaryButtonBackgroundNormal"] = (resources, config) =>
                {
                    // Primary button states are separate settings and are not derived from
                    // PrimaryColor, so changing PrimaryColor alone leaves these button brushes as
                    // they were.
                    UpdateResourceIfValid(resources, "Ac_Brush_PrimaryButtonBackgroundNormal", config.PrimaryButtonBackgroundNormal);
                },
                ["PrimaryButtonBackgroundHover"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_PrimaryButtonBackgroundHover", config.PrimaryButtonBackgroundHover);
                },
                ["PrimaryButtonBackgroundPressed"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_PrimaryButtonBackgroundPressed", config.PrimaryButtonBackgroundPressed);
                },
                ["PrimaryButtonBackgroundDisabled"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_PrimaryButtonBackgroundDisabled", config.PrimaryButtonBackgroundDisabled);
                },
                ["PrimaryButtonTextNormal"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_PrimaryButtonTextNormal", config.PrimaryButtonTextNormal);
                },
                ["PrimaryButtonTextDisabled"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_PrimaryButtonTextDisabled", config.PrimaryButtonTextDisabled);
                },
                ["LinkTextNormalColor"] = (resources, config) =>
                {
                    // The normal link color also sets the navigation icon normal brush; the hover
                    // link color below does not touch the navigation icon hover brush, which
                    // follows TextHintColor.
                    UpdateResourceIfValid(resources, "Ac_Brush_LinkTextNormal", config.LinkTextNormalColor);
                    UpdateResourceIfValid(resources, "Ac_Brush_NavigationIconNormalBrush", config.LinkTextNormalColor);
                },
                ["LinkTextHoverColor"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_LinkTextHover", config.LinkTextHoverColor);
                },
                ["LinkTextPressedColor"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_LinkTextPressed", config.LinkTextPressedColor);
                },
                ["ThirdlyButtonBackgroundNormal"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_ThirdlyButtonBackgroundNormal", config.ThirdlyButtonBackgroundNormal);
                },
                ["ThirdlyButtonBackgroundHover"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_ThirdlyButtonBackgroundHover", config.ThirdlyButtonBackgroundHover);
                },
                ["ThirdlyButtonBorderNormal"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_ThirdlyButtonBorderNormal", config.ThirdlyButtonBorderNormal);
                },
                ["ThirdlyButtonTextNormal"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_ThirdlyButtonTextNormal", config.ThirdlyButtonTextNormal);
                },
                ["ThirdlyButtonTextHover"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_ThirdlyButtonTextHover", config.ThirdlyButtonTextHover);
                },
                ["CustomDialogPrimaryButtonBackground"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_CustomDialogPrimaryButtonBackground", config.CustomDialogPrimaryButtonBackground);
                },
                ["CustomDialogSecondaryButtonBackground"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_CustomDialogSecondaryButtonBackground", config.CustomDialogSecondaryButtonBackground);
                },
                ["CustomDialogSecondaryButtonBorder"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_CustomDialogSecondaryButtonBorder", config.CustomDialogSecondaryButtonBorder);
                },
                ["CloseButtonHoverBackground"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_CloseButtonHoverBackground", config.CloseButtonHoverBackground);
                },
                ["CloseButtonPressedBackground"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_CloseButtonPressedBackground", config.CloseButtonPressedBackground);
                },
                ["CloseButtonIconNormal"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_CloseButtonIconNormal", config.CloseButtonIconNormal);
                },
                ["CloseButtonIconHover"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_CloseButtonIconHover", config.CloseButtonIconHover);
                },
                ["NudgeBorderColor"] = (resources, config) =>
                {
                    // Nudge border and text are separate brushes; the nudge shadow values come
                    // from NudgeShadowOpacity and NudgeShadowBlurRadius further down.
                    UpdateResourceIfValid(resources, "Ac_Brush_NudgeBorderBrush", config.NudgeBorderColor);
                },
                ["NudgeTextColor"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_NudgeTextBrush", config.NudgeTextColor);
                },
                ["ToastBackgroundInfo"] = (resources, config) =>
                {
                    // The twelve toast entries each write one brush for one state and role, so a
                    // partial toast setup keeps the global defaults for the rest.
                    UpdateResourceIfValid(resources, "Ac_Brush_ToastBackgroundInfo", config.ToastBackgroundInfo);
                },
                ["ToastTextInfo"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_ToastTextInfo", config.ToastTextInfo);
                },
                ["ToastBorderInfo"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_ToastBorderInfo", config.ToastBorderInfo);
                },
                ["ToastBackgroundSuccess"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_ToastBackgroundSuccess", config.ToastBackgroundSuccess);
                },
                ["ToastTextSuccess"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_ToastTextSuccess", config.ToastTextSuccess);
                },
                ["ToastBorderSuccess"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_ToastBorderSuccess", config.ToastBorderSuccess);
                },
                ["ToastBackgroundWarning"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_ToastBackgroundWarning", config.ToastBackgroundWarning);
                },
                ["ToastTextWarning"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_ToastTextWarning", config.ToastTextWarning);
                },
                ["ToastBorderWarning"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_ToastBorderWarning", config.ToastBorderWarning);
                },
                ["ToastBackgroundError"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_ToastBackgroundError", config.ToastBackgroundError);
                },
                ["ToastTextError"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_ToastTextError", config.ToastTextError);
                },
                ["ToastBorderError"] = (resources, config) =>
                {
                    UpdateResourceIfValid(resources, "Ac_Brush_ToastBorderError", config.ToastBorderError);
                },
                ["FontFamily"] = (resources, config) =>
                {
                    // CustomizeTheme makes this same call before running any entry, so on a full
                    // refresh the font is written twice with the same value.
                    ApplyFontFamily(resources, config);
                },
                ["WindowBorderThickness"] = (resources, config) =>
                {
                    // A null value leaves the existing resource alone; a set value becomes a
                    // uniform Thickness, so 2 gives 2 on the left, top, right and bottom edges.
                    if (config.WindowBorderThickness.HasValue)
                        resources["Ac_Size_WindowBorderThickness"] = new Thickness(config.WindowBorderThickness.Value);
                },
                ["InputCornerRadius"] = (resources, config) =>
                {
                    // A CornerRadius built from one value rounds all four corners alike, e.g. 6
                    // becomes 6,6,6,6.
                    if (config.InputCornerRadius.HasValue)
                        resources["Ac_Radius_InputCornerRadius"] = new CornerRadius(config.InputCornerRadius.Value);
                },
                ["PrimaryButtonCornerRadius"] = (resources, config) =>
                {
                    if (config.PrimaryButtonCornerRadius.HasValue)
                        resources["Ac_Radius_PrimaryButtonCornerRadius"] = new CornerRadius(config.PrimaryButtonCornerRadius.Value);
                },
                ["ThirdlyButtonCornerRadius"] = (resources, config) =>
                {
                    if (config.ThirdlyButtonCornerRadius.HasValue)
                        resources["Ac_Radius_ThirdlyButtonCornerRadius"] = new CornerRadius(config.ThirdlyButtonCornerRadius.Value);
                },
                ["ThirdlyButtonHeight"] = (resources, config) =>
                {
                    // Boxed as a double because a resource used by a double-typed property such as
                    // Height is not converted on lookup; a boxed integer would not fit.
                    if (config.ThirdlyButtonHeight.HasValue)
                        resources["Ac_Size_ThirdlyButtonHeight"] = (double)config.ThirdlyButtonHeight.Value;
                },
                ["CustomDialogCornerRadius"] = (resources, config) =>
                {
                    if (config.CustomDialogCornerRadius.HasValue)
                        resources["Ac_Radius_CustomDialogCornerRadius"] = new CornerRadius(config.CustomDialogCornerRadius.Value);
                },
                ["CustomDialogPrimaryButtonCornerRadius"] = (resources, config) =>
                {
                    if (config.CustomDialogPrimaryButtonCornerRadius.HasValue)
                        resources["Ac_Radius_CustomDialogPrimaryButtonCornerRadius"] = new CornerRadius(config.CustomDialogPrimaryButtonCornerRadius.Value);
                },
                ["CustomDialogSecondaryButtonCornerRadius"] = (resources, config) =>
                {
                    if (config.CustomDialogSecondaryButtonCornerRadius.HasValue)
                        resources["Ac_Radius_CustomDialogSecondaryButtonCornerRadius"] = new CornerRadius(config.CustomDialogSecondaryButtonCornerRadius.Value);
                },
                ["CustomDialogButtonHeight"] = (resources, config) =>
                {
                    if (config.CustomDialogButtonHeight.HasValue)
                        resources["Ac_Size_CustomDialogButtonHeight"] = (double)config.CustomDialogButtonHeight.Value;
                },
                ["CardCornerRadius"] = (resources, config) =>
                {
                    if (config.CardCornerRadius.HasValue)
                    {
                        // One CornerRadius value is written under two keys so both names stay
                        // equal.
                        var cornerRadius = new CornerRadius(config.CardCornerRadius.Value);
                        resources["Ac_Radius_CardCornerRadius"] = cornerRadius;
                        resources["Ac_CardCornerRadius"] = cornerRadius;
                    }
                },
                ["PromptTextLargeSize"] = (resources, config) =>
                {
                    if (config.PromptTextLargeSize.HasValue)
                        resources["Ac_Size_PromptTextLargeSize"] = (double)config.PromptTextLargeSize.Value;
                },
                ["PromptTextNormalSize"] = (resources, config) =>
                {
                    if (config.PromptTextNormalSize.HasValue)
                        resources["Ac_Size_PromptTextNormalSize"] = (double)config.PromptTextNormalSize.Value;
                },
                ["TitleFontSize"] = (resources, config) =>
                {
                    if (config.TitleFontSize.HasValue)
                    {
                        // Title and subtitle sizes each go to two keys, as doubles.
                        resources["Ac_Size_TitleFontSize"] = (double)config.TitleFontSize.Value;
                        resources["Ac_TitleFontSize"] = (double)config.TitleFontSize.Value;
                    }
                },
                ["SubtitleFontSize"] = (resources, config) =>
                {
                    if (config.SubtitleFontSize.HasValue)
                    {
                        resources["Ac_Size_SubtitleFontSize"] = (double)config.SubtitleFontSize.Value;
                        resources["Ac_SubtitleFontSize"] = (double)config.SubtitleFontSize.Value;
                    }
                },
                ["BodyFontSize"] = (resources, config) =>
                {
                    // Body and caption sizes write only one key each, unlike title and subtitle.
                    if (config.BodyFontSize.HasValue)
                        resources["Ac_Size_BodyFontSize"] = (double)config.BodyFontSize.Value;
                },
                ["CaptionFontSize"] = (resources, config) =>
                {
                    if (config.CaptionFontSize.HasValue)
                        resources["Ac_Size_CaptionFontSize"] = (double)config.CaptionFontSize.Value;
                },
                ["WindowShadowOpacity"] = (resources, config) =>
                {
                    // Shadow values are stored as the config holds them, with no cast, unlike the
                    // font sizes and heights above.
                    if (config.WindowShadowOpacity.HasValue)
                        resources["Ac_Size_WindowShadowOpacity"] = config.WindowShadowOpacity.Value;
                },
                ["WindowShadowBlurRadius"] = (resources, config) =>
                {
                    if (config.WindowShadowBlurRadius.HasValue)
                        resources["Ac_Size_WindowShadowBlurRadius"] = config.WindowShadowBlurRadius.Value;
                },
                ["NudgeShadowOpacity"] = (resources, config) =>
                {
                    if (config.NudgeShadowOpacity.HasValue)
                        resources["Ac_Size_NudgeShadowOpacity"] = config.NudgeShadowOpacity.Value;
                },
                ["NudgeShadowBlurRadius"] = (resources, config) =>
                {
                    if (config.NudgeShadowBlurRadius.HasValue)
                        resources["Ac_Size_NudgeShadowBlurRadius"] = config.NudgeShadowBlurRadius.Value;
                },
                ["LoginSuccessAvatarFallbackBackgroundColor"] = (resources, config) =>
                {
                    // Login-success entries store Color structs rather than brushes, through
                    // UpdateColorResourceIfValid; the same empty-or-unparsable rule applies.
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessAvatarFallbackBackgroundColor", config.LoginSuccessAvatarFallbackBackgroundColor);
                },
                ["LoginSuccessAvatarBorderColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessAvatarBorderColor", config.LoginSuccessAvatarBorderColor);
                },
                ["LoginSuccessTooltipBackgroundColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessTooltipBackgroundColor", config.LoginSuccessTooltipBackgroundColor);
                },
                ["LoginSuccessTooltipTextColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessTooltipTextColor", config.LoginSuccessTooltipTextColor);
                },
                ["LoginSuccessUsernameTextColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessUsernameTextColor", config.LoginSuccessUsernameTextColor);
                },
                ["LoginSuccessPaidBadgeStartColor"] = (resources, config) =>
                {
                    // Start and end colors are independent entries, so a dirty path naming one of
                    // them refreshes only that key.
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessPaidBadgeStartColor", config.LoginSuccessPaidBadgeStartColor);
                },
                ["LoginSuccessPaidBadgeEndColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessPaidBadgeEndColor", config.LoginSuccessPaidBadgeEndColor);
                },
                ["LoginSuccessPaidBadgeCheckColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessPaidBadgeCheckColor", config.LoginSuccessPaidBadgeCheckColor);
                },
                ["LoginSuccessPaidBadgeTextColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessPaidBadgeTextColor", config.LoginSuccessPaidBadgeTextColor);
                },
                ["LoginSuccessFreeBadgeStartColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessFreeBadgeStartColor", config.LoginSuccessFreeBadgeStartColor);
                },
                ["LoginSuccessFreeBadgeEndColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessFreeBadgeEndColor", config.LoginSuccessFreeBadgeEndColor);
                },
                ["LoginSuccessFreeBadgeTextColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessFreeBadgeTextColor", config.LoginSuccessFreeBadgeTextColor);
                },
                ["LoginSuccessRefreshIconColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessRefreshIconColor", config.LoginSuccessRefreshIconColor);
                },
                ["LoginSuccessRefreshIconHoverColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessRefreshIconHoverColor", config.LoginSuccessRefreshIconHoverColor);
                },
                ["LoginSuccessRefreshPressedBackgroundColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessRefreshPressedBackgroundColor", config.LoginSuccessRefreshPressedBackgroundColor);
                },
                ["LoginSuccessInfoIconColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessInfoIconColor", config.LoginSuccessInfoIconColor);
                },
                ["LoginSuccessInfoIconHoverColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessInfoIconHoverColor", config.LoginSuccessInfoIconHoverColor);
                },
                ["LoginSuccessCustomerSupportTextColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessCustomerSupportTextColor", config.LoginSuccessCustomerSupportTextColor);
                },
                ["LoginSuccessCustomerSupportHoverColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessCustomerSupportHoverColor", config.LoginSuccessCustomerSupportHoverColor);
                },
                ["LoginSuccessFeatureIconColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessFeatureIconColor", config.LoginSuccessFeatureIconColor);
                },
                ["LoginSuccessFeatureTextColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessFeatureTextColor", config.LoginSuccessFeatureTextColor);
                },
                ["LoginSuccessDividerColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessDividerColor", config.LoginSuccessDividerColor);
                },
                ["LoginSuccessPlanBackgroundColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessPlanBackgroundColor", config.LoginSuccessPlanBackgroundColor);
                },
                ["LoginSuccessPlanBorderColor"] = (resources, config) =>
                {
                    // This plan border color is separate from the selected plan border color,
                    // which the PrimaryColor entry sets.
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessPlanBorderColor", config.LoginSuccessPlanBorderColor);
                },
                ["LoginSuccessPlanRibbonStartColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessPlanRibbonStartColor", config.LoginSuccessPlanRibbonStartColor);
                },
                ["LoginSuccessPlanRibbonMiddleColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessPlanRibbonMiddleColor", config.LoginSuccessPlanRibbonMiddleColor);
                },
                ["LoginSuccessPlanRibbonEndColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessPlanRibbonEndColor", config.LoginSuccessPlanRibbonEndColor);
                },
                ["LoginSuccessPlanRibbonTextColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessPlanRibbonTextColor", config.LoginSuccessPlanRibbonTextColor);
                },
                ["LoginSuccessPlanOriginalPriceColor"] = (resources, config) =>
                {
                    // Independent from the selected plan original price color, which PrimaryColor
                    // derives at 0.6 alpha.
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessPlanOriginalPriceColor", config.LoginSuccessPlanOriginalPriceColor);
                },
                ["LoginSuccessSubProductBackgroundColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessSubProductBackgroundColor", config.LoginSuccessSubProductBackgroundColor);
                },
                ["LoginSuccessSubProductBorderColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessSubProductBorderColor", config.LoginSuccessSubProductBorderColor);
                },
                ["LoginSuccessLogoutTextColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessLogoutTextColor", config.LoginSuccessLogoutTextColor);
                },
                ["LoginSuccessLogoutHoverTextColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessLogoutHoverTextColor", config.LoginSuccessLogoutHoverTextColor);
                },
                ["LoginSuccessBuyButtonBackgroundNormal"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessBuyButtonBackgroundNormal", config.LoginSuccessBuyButtonBackgroundNormal);
                },
                ["LoginSuccessBuyButtonBackgroundHover"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessBuyButtonBackgroundHover", config.LoginSuccessBuyButtonBackgroundHover);
                },
                ["LoginSuccessBuyButtonBackgroundDisabled"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessBuyButtonBackgroundDisabled", config.LoginSuccessBuyButtonBackgroundDisabled);
                },
                ["LoginSuccessBuyButtonTextColor"] = (resources, config) =>
                {
                    UpdateColorResourceIfValid(resources, "Ac_Color_LoginSuccessBuyButtonTextColor", config.LoginSuccessBuyButtonTextColor);
                },
                ["LoginSuccessBuyButtonCornerRadius"] = (resources, config) =>
                {
                    // Unlike the other login-success entries this one is a radius, not a color,
                    // and is skipped when null.
                    if (config.LoginSuccessBuyButtonCornerRadius.HasValue)
                        resources["Ac_Radius_LoginSuccessBuyButtonCornerRadius"] = new CornerRadius(config.LoginSuccessBuyButtonCornerRadius.Value);
                }
            };
        
        /// <summary>
        /// 初始化默认主题
        /// </summary>
        public static void InitializeDefaultTheme()
        {
            // Returns on every later call, so changes to the config after the first call are not
            // picked up here; SetTheme and CustomizeTheme re-apply.
            if (_isInitialized)
                return;

            // Old theme dictionaries are removed before the global styles are merged, so
            // LightTheme or DarkTheme values no longer sit alongside them.
            RemoveLegacyThemeDictionaries();
            // Also resets Ac_FontFamily to the system-based default.
            EnsureGlobalStylesMerged();

            // 加载自定义UI配置（如果有）
            var uiConfig = ConfigManager.Instance?.CurrentUiConfig;
            if (uiConfig != null)
            {
                // Called with no dirty paths, so every applier runs against the application
                // resources.
                CustomizeTheme(uiConfig);
            }

            // Set even when no config was found, so a config that appears later is not applied by
            // this method.
            _isInitialized = true;
        }
        
        /// <summary>
        /// 设置主题
        /// </summary>
        public static void SetTheme(ResourceDictionary targetResources = null)
        {
            // An explicit dictionary takes priority; with none given and no running Application,
            // nothing happens.
            var resources = targetResources ?? Application.Current?.Resources;
            if (resources == null)
                return;

            // Same steps as InitializeDefaultTheme, but against the chosen dictionary and without
            // the initialized check, so it can re-apply the config any number of times.
            RemoveLegacyThemeDictionaries(resources);
            EnsureGlobalStylesMerged(resources);

            // 如果有自定义UI配置，重新应用
            var uiConfig = ConfigManager.Instance?.CurrentUiConfig;
            if (uiConfig != null)
            {
                CustomizeTheme(uiConfig, resources);
            }

            // Marks initialization done even when a non-application dictionary was targeted, so a
            // later InitializeDefaultTheme will not touch the application resources.
            _isInitialized = true;
        }

        /// <summary>
        /// 兼容旧签名：ThemeType 已废弃，忽略类型参数
        /// </summary>
        [Obsolete("ThemeType switching has been removed. Use SetTheme(ResourceDictionary) or InitializeDefaultTheme().")]
        public static void SetTheme(ThemeType theme, ResourceDictionary targetResources = null)
        {
            // The theme argument is discarded; every theme type takes the same path.
            SetTheme(targetResources);
        }
        
        /// <summary>
        /// 应用UI自定义配置（覆盖默认主题的自定义资源）
        /// </summary>
        public static void CustomizeTheme(UiCustomizationConfig config, ResourceDictionary targetResources = null)
        {
            // Null dirty paths make the full table run.
            CustomizeTheme(config, null, targetResources);
        }

        /// <summary>
        /// 应用UI自定义配置（按dirtyPaths精确刷新；为空时刷新全部）
        /// </summary>
        public static void CustomizeTheme(
            UiCustomizationConfig config,
            IEnumerable<string> dirtyPaths,
            ResourceDictionary targetResources = null)
        {
            // A null config returns before anything else, so not even the global styles get
            // merged.
            if (config == null)
                return;

            // Same target choice as SetTheme; no Application and no explicit dictionary means
            // nothing is written.
            var resources = targetResources ?? Application.Current?.Resources;
            if (resources == null)
                return;

            // Merges the global styles only if they are not already present, so repeated calls do
            // not stack copies.
            EnsureGlobalStylesMerged(resources);
            // That step has put the default font back, so the configured one is applied again
            // even when the dirty paths do not name it.
            ApplyFontFamily(resources, config);

            // Null paths give null and an empty list gives an empty set; both fall into the full
            // refresh below, as does a list whose entries are all blank or reduce to nothing.
            var dirtyPropertyNames = NormalizeDirtyPropertyNames(dirtyPaths);
            if (dirtyPropertyNames == null || dirtyPropertyNames.Count == 0)
            {
                // Every entry runs; each one guards its own empty or null value, so properties
                // left unset in the config keep their current resources.
                foreach (var applier in _resourceAppliers.Values)
                {
                    applier(resources, config);
                }
                return;
            }

            foreach (var propertyName in dirtyPropertyNames)
            {
                // Names not in the table are skipped silently. Example: {"PrimaryColor",
                // "Unknown"} runs only the PrimaryColor entry.
                if (!_resourceAppliers.TryGetValue(propertyName, out var applier))
                    continue;

                applier(resources, config);
            }
        }

        /// <summary>
        /// Looks for the global styles among the top-level merged dictionaries, adds them when
        /// absent, then resets Ac_FontFamily on every call. The appliers write into the parent
        /// dictionary itself, whose own keys take precedence over any merged dictionary, so custom
        /// values override the global style defaults without editing them.
        /// </summary>
        private static void EnsureGlobalStylesMerged(ResourceDictionary targetResources = null)
        {
            var resources = targetResources ?? Application.Current?.Resources;
            if (resources == null)
                return;

            // Only direct children of MergedDictionaries are inspected; a copy nested inside
            // another merged dictionary is not found and would be added again.
            bool hasGlobalStyles = false;
            foreach (var dict in resources.MergedDictionaries)
            {
                // First test: a dictionary loaded by URI whose Source contains the styles path.
                if (dict?.Source != null &&
                    dict.Source.OriginalString.Contains("AccountCenterV3.Views;component/Styles/GlobalStyles.xaml"))
                {
                    hasGlobalStyles = true;
                    break;
                }

                // Second test: the marker key stamped by LoadGlobalStylesDictionary, which also
                // covers the fallback dictionary that has no Source. A null entry yields null here
                // and fails the comparison.
                if (string.Equals(dict?["Ac_GlobalStylesMarker"] as string, "AccountCenterV3.Views", StringComparison.Ordinal))
                {
                    hasGlobalStyles = true;
                    break;
                }
            }

            if (!hasGlobalStyles)
            {
                // Appended last, so among the merged dictionaries its keys win over earlier ones.
                var globalStylesDict = LoadGlobalStylesDictionary();
                resources.MergedDictionaries.Add(globalStylesDict);
            }

            // Runs even when the styles were already present, which overwrites any custom font;
            // CustomizeTheme applies the configured font again afterwards.
            EnsureDefaultFontFamily(resources);
        }

        /// <summary>
        /// Sets Ac_FontFamily to a two-family fallback list: a fixed first family, then the system
        /// message font. WPF uses the first family that is installed, so machines without the first
        /// one render with the system font. If no system name can be found, the key keeps its
        /// previous value.
        /// </summary>
        private static void EnsureDefaultFontFamily(ResourceDictionary resources)
        {
            string baseFontName = GetDefaultSystemFontName();
            if (string.IsNullOrEmpty(baseFontName))
            {
                return;
            }

            resources["Ac_FontFamily"] = new FontFamily($"Microsoft YaHei, {baseFontName}");
        }

        /// <summary>
        /// Returns the message font's Source when it has one, otherwise the first non-empty name in
        /// its FamilyNames, otherwise null.
        /// </summary>
        private static string GetDefaultSystemFontName()
        {
            FontFamily messageFont = SystemFonts.MessageFontFamily;
            if (!string.IsNullOrEmpty(messageFont.Source))
            {
                return messageFont.Source;
            }

            // The order is whatever the FamilyNames dictionary enumerates, so with several
            // languages the chosen name is not tied to a particular culture.
            foreach (string familyName in messageFont.FamilyNames.Values)
            {
                if (!string.IsNullOrEmpty(familyName))
                {
                    return familyName;
                }
            }

            return null;
        }

        /// <summary>
        /// Loads the global styles from the component URI and stamps the marker key on the result.
        /// If LoadComponent returns something other than a ResourceDictionary, an empty dictionary
        /// holding just the marker is returned; once merged, that marker makes
        /// EnsureGlobalStylesMerged treat the styles as present, so the load is not retried later.
        /// </summary>
        private static ResourceDictionary LoadGlobalStylesDictionary()
        {
            var globalStylesUri = new Uri(GlobalStylesComponentPath, UriKind.Relative);
            if (Application.LoadComponent(globalStylesUri) is ResourceDictionary dictionary)
            {
                dictionary["Ac_GlobalStylesMarker"] = "AccountCenterV3.Views";
                return dictionary;
            }

            var fallback = new ResourceDictionary();
            fallback["Ac_GlobalStylesMarker"] = "AccountCenterV3.Views";
            return fallback;
        }

        /// <summary>
        /// Removes every top-level merged dictionary whose Source mentions the LightTheme or
        /// DarkTheme path. The loop runs from the last index down so RemoveAt never shifts an
        /// unvisited entry into a slot already checked: going forward over [A, Light, Dark] would
        /// remove Light at index 1, move Dark to 1, then step past it.
        /// </summary>
        private static void RemoveLegacyThemeDictionaries(ResourceDictionary targetResources = null)
        {
            var resources = targetResources ?? Application.Current?.Resources;
            if (resources == null)
                return;

            for (int i = resources.MergedDictionaries.Count - 1; i >= 0; i--)
            {
                var dict = resources.MergedDictionaries[i];
                var source = dict?.Source?.OriginalString;
                // Dictionaries created in code carry no Source and are never removed here,
                // including the fallback styles dictionary.
                if (string.IsNullOrEmpty(source))
                {
                    continue;
                }

                if (source.Contains("AccountCenterV3.Views;component/Themes/LightTheme.xaml") ||
                    source.Contains("AccountCenterV3.Views;component/Themes/DarkTheme.xaml"))
                {
                    resources.MergedDictionaries.RemoveAt(i);
                }
            }
        }
        
        #region 辅助方法

        /// <summary>
        /// Parses a color string with ColorConverter, which accepts forms such as "#RGB", "#ARGB",
        /// "#RRGGBB", "#AARRGGBB" and named colors, and stores a new SolidColorBrush under the key.
        /// Null or empty input and parse failures are ignored, leaving the old value. A new brush
        /// replaces the old one instead of changing it, so DynamicResource consumers see the change
        /// while StaticResource consumers keep the brush they resolved earlier.
        /// </summary>
        private static void UpdateResourceIfValid(ResourceDictionary resources, string key, string hexColor, double? opacity = null)
        {
            if (!string.IsNullOrEmpty(hexColor))
            {
                try
                {
                    var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hexColor));
                    // Only two calls in the table pass an opacity: 0.5 for the custom window
                    // border and 0.4 for selection.
                    if (opacity.HasValue)
                    {
                        // Brush opacity multiplies with the color's own alpha: "#80FF0000" with
                        // 0.5 renders at about a quarter opacity.
                        brush.Opacity = opacity.Value;
                    }
                    resources[key] = brush;
                }
                catch { }
            }
        }

        /// <summary>
        /// Same parsing and failure rules as UpdateResourceIfValid, but stores the Color struct
        /// itself rather than a brush.
        /// </summary>
        private static void UpdateColorResourceIfValid(ResourceDictionary resources, string key, string hexColor)
        {
            if (!string.IsNullOrEmpty(hexColor))
            {
                try
                {
                    var color = (Color)ColorConverter.ConvertFromString(hexColor);
                    resources[key] = color;
                }
                catch { }
            }
        }

        /// <summary>
        /// Derives fixed-alpha colors from the primary color's red, green and blue; its own alpha
        /// is discarded. The accent suffixes match the alpha bytes: 0x1A is 26/255, about 10
        /// percent, 0x40 about 25, 0x80 about 50 and 0xBF about 75. For "#3366FF" the 25 percent
        /// key becomes #403366FF.
        /// </summary>
        private static void UpdatePrimaryColorAlphaVariants(ResourceDictionary resources, string hexColor)
        {
            if (string.IsNullOrEmpty(hexColor))
            {
                return;
            }

            try
            {
                var primaryColor = (Color)ColorConverter.ConvertFromString(hexColor);
                resources["Ac_Color_AccentColor_10"] = Color.FromArgb(0x1A, primaryColor.R, primaryColor.G, primaryColor.B);
                resources["Ac_Color_AccentColor_25"] = Color.FromArgb(0x40, primaryColor.R, primaryColor.G, primaryColor.B);
                resources["Ac_Color_AccentColor_50"] = Color.FromArgb(0x80, primaryColor.R, primaryColor.G, primaryColor.B);
                resources["Ac_Color_AccentColor_75"] = Color.FromArgb(0xBF, primaryColor.R, primaryColor.G, primaryColor.B);
                // The loading colors reuse the same red, green and blue, each with its own fixed
                // alpha byte.
                resources["Ac_Color_LoginSuccessLoadingTopColor"] = Color.FromArgb(0xFF, primaryColor.R, primaryColor.G, primaryColor.B);
                resources["Ac_Color_LoginSuccessLoadingRightColor"] = Color.FromArgb(0x1A, primaryColor.R, primaryColor.G, primaryColor.B);
                resources["Ac_Color_LoginSuccessLoadingBottomColor"] = Color.FromArgb(0x50, primaryColor.R, primaryColor.G, primaryColor.B);
                resources["Ac_Color_LoginSuccessLoadingLeftColor"] = Color.FromArgb(0x80, primaryColor.R, primaryColor.G, primaryColor.B);
                resources["Ac_Color_LoginSuccessLoadingTopLeftColor"] = Color.FromArgb(0x66, primaryColor.R, primaryColor.G, primaryColor.B);
                resources["Ac_Color_LoginSuccessLoadingBottomLeftColor"] = Color.FromArgb(0x73, primaryColor.R, primaryColor.G, primaryColor.B);
                resources["Ac_Color_LoginSuccessLoadingBottomRightColor"] = Color.FromArgb(0x33, primaryColor.R, primaryColor.G, primaryColor.B);
                resources["Ac_Color_LoginSuccessLoadingTopRightStartColor"] = Color.FromArgb(0xFF, primaryColor.R, primaryColor.G, primaryColor.B);
                resources["Ac_Color_LoginSuccessLoadingTopRightMiddleColor"] = Color.FromArgb(0xE6, primaryColor.R, primaryColor.G, primaryColor.B);
                // This stop is opaque white whatever the primary color is.
                resources["Ac_Color_LoginSuccessLoadingTopRightEndColor"] = Color.FromArgb(0xFF, 255, 255, 255);
            }
            catch { }
        }

        /// <summary>
        /// Builds a diagonal gradient from the top-left corner, offset 0 in the primary color, to
        /// the bottom-right corner, offset 1 and transparent. A new brush is stored on each call.
        /// </summary>
        private static void UpdateGooglePollingSpinnerBrush(ResourceDictionary resources, string hexColor)
        {
            if (string.IsNullOrEmpty(hexColor))
            {
                return;
            }

            try
            {
                var baseColor = (Color)ColorConverter.ConvertFromString(hexColor);
                var brush = new LinearGradientBrush
                {
                    StartPoint = new System.Windows.Point(0, 0),
                    EndPoint = new System.Windows.Point(1, 1)
                };

                brush.GradientStops.Add(new GradientStop(baseColor, 0));
                // Colors.Transparent has white RGB with zero alpha, so the fade heads toward
                // transparent white rather than a transparent primary color.
                brush.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
                resources["Ac_Brush_GooglePollingSpinnerBrush"] = brush;
            }
            catch { }
        }

        /// <summary>
        /// Stores a Color whose alpha is opacity clamped to 0..1, times 255, truncated: 0.6 gives
        /// 153, -1 gives 0 and 2 gives 255. Unlike the opacity argument of UpdateResourceIfValid,
        /// the alpha is baked into the color and replaces the parsed alpha.
        /// </summary>
        private static void UpdateResourceWithAlpha(ResourceDictionary resources, string key, string hexColor, double opacity)
        {
            if (string.IsNullOrEmpty(hexColor))
            {
                return;
            }

            try
            {
                var baseColor = (Color)ColorConverter.ConvertFromString(hexColor);
                var alpha = (byte)(Math.Min(Math.Max(opacity, 0), 1) * 255);
                resources[key] = Color.FromArgb(alpha, baseColor.R, baseColor.G, baseColor.B);
            }
            catch { }
        }

        /// <summary>
        /// Derives link hover and pressed brushes. Hover moves each channel 15 percent of the way
        /// toward 255; pressed keeps 75 percent of each channel; results are truncated and forced
        /// opaque. For R = 51: hover gives 51 + 204 × 0.15 = 81.6, stored 81; pressed gives 38.25,
        /// stored 38. A channel at 255 stays 255 on hover, one at 0 stays 0 when pressed.
        /// </summary>
        private static void UpdateHyperlinkDerivedBrushes(ResourceDictionary resources, string hexColor)
        {
            if (string.IsNullOrEmpty(hexColor))
            {
                return;
            }

            try
            {
                var baseColor = (Color)ColorConverter.ConvertFromString(hexColor);
                var hoverColor = Color.FromArgb(
                    255,
                    (byte)Math.Min(255, baseColor.R + (255 - baseColor.R) * 0.15),
                    (byte)Math.Min(255, baseColor.G + (255 - baseColor.G) * 0.15),
                    (byte)Math.Min(255, baseColor.B + (255 - baseColor.B) * 0.15));
                var pressedColor = Color.FromArgb(
                    255,
                    (byte)(baseColor.R * 0.75),
                    (byte)(baseColor.G * 0.75),
                    (byte)(baseColor.B * 0.75));

                resources["Ac_Brush_HyperlinkTextHover"] = new SolidColorBrush(hoverColor);
                resources["Ac_Brush_HyperlinkTextPressed"] = new SolidColorBrush(pressedColor);
            }
            catch { }
        }

        /// <summary>
        /// Replaces Ac_FontFamily with the configured name; an empty name keeps whatever is there,
        /// usually the default from EnsureDefaultFontFamily. The string goes straight to the
        /// FontFamily constructor, so it may itself be a comma-separated fallback list.
        /// </summary>
        private static void ApplyFontFamily(ResourceDictionary resources, UiCustomizationConfig config)
        {
            if (string.IsNullOrEmpty(config.FontFamily))
            {
                return;
            }

            resources["Ac_FontFamily"] = new FontFamily(config.FontFamily);
        }

        /// <summary>
        /// Turns property paths into top-level config property names for the applier table. Null
        /// input returns null, which CustomizeTheme treats as refresh everything. Blank entries are
        /// skipped, the optional prefix is removed and only the text before the first dot is kept,
        /// so "UiCustomization.PrimaryColor.Value" becomes "PrimaryColor". The case-insensitive set
        /// drops duplicates, so a name listed twice runs once.
        /// </summary>
        private static HashSet<string> NormalizeDirtyPropertyNames(IEnumerable<string> dirtyPaths)
        {
            if (dirtyPaths == null)
            {
                return null;
            }

            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var rawPath in dirtyPaths.Where(path => !string.IsNullOrWhiteSpace(path)))
            {
                var path = rawPath;
                // "UiCustomization" with no trailing dot does not match the prefix, stays as it is
                // and later finds no entry.
                if (path.StartsWith(UiCustomizationPathPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    path = path.Substring(UiCustomizationPathPrefix.Length);
                }

                // A path starting with a dot, or the bare prefix "UiCustomization.", reduces to an
                // empty string here and is dropped by the check below.
                var firstSeparator = path.IndexOf('.');
                if (firstSeparator >= 0)
                {
                    path = path.Substring(0, firstSeparator);
                }

                if (!string.IsNullOrWhiteSpace(path))
                {
                    // The set ignores a name already added in any letter case.
                    set.Add(path);
                }
            }

            return set;
        }
        
        #endregion
    }
}
