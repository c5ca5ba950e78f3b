/*
 * Stores UI themes as separate JSON files in a themes folder beside the main account-center
 * config, and keeps the main config's theme map and active theme name in step with them. Reading
 * goes through LoadThemes or GetCurrentUiCustomization. These resolve the map's relative paths and
 * load each file, falling back to themes built from the main config's own UiCustomization or from
 * the built-in light and dark palettes. Writing goes through SaveThemes, which sanitizes and
 * de-duplicates names, rewrites every theme file, rebuilds the map, deletes files that are no
 * longer referenced and then saves the main config. Every loaded or saved theme passes through
 * NormalizeTheme, which ties each color property to a named palette entry so that equal colors are
 * stored once. The instance holds only the config file path and its directory; all other state
 * lives in the objects passed in.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AccountCenterV3.Utils.Config
{
    /// <summary>
    /// 主题文件管理器
    /// 负责主配置文件和主题 JSON 文件之间的迁移、读取、保存和同步。
    /// </summary>
    public sealed class ThemeFileManager
    {
        /// <summary>
        /// Fallback name for a blank theme name, a blank active theme or a fully stripped sanitized
        /// name, and the name given to the light theme built from the main config.
        /// </summary>
        private const string DefaultLightThemeName = "light";
        /// <summary>
        /// Only this name, compared case-insensitively, selects the built-in dark palette;
        /// CreateFallbackTheme gives every other name a copy of the main config's UI, and
        /// GetDefaultUiCustomization gives every other name the light palette.
        /// </summary>
        private const string DefaultDarkThemeName = "dark";
        /// <summary>
        /// Main config file that PersistMainConfig writes back at the end of SaveThemes.
        /// </summary>
        private readonly string _configFilePath;
        /// <summary>
        /// Base for relative theme paths stored in AvailableThemes and parent of the themes folder;
        /// it is never blank once the constructor has run.
        /// </summary>
        private readonly string _configDirectory;

        /// <summary>
        /// 初始化 ThemeFileManager
        /// </summary>
        public ThemeFileManager(string configFilePath)
        {
            // A null or blank argument places the main config in the application base directory
            // under a fixed file name.
            _configFilePath = string.IsNullOrWhiteSpace(configFilePath)
                ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "account_center_config.json")
                : configFilePath;
            _configDirectory = Path.GetDirectoryName(_configFilePath);
            // GetDirectoryName returns an empty string for a bare file name such as "config.json"
            // and null for a root path, so both fall back to the base directory and relative theme
            // paths still resolve against a real folder.
            if (string.IsNullOrWhiteSpace(_configDirectory))
            {
                _configDirectory = AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        /// <summary>
        /// 主题目录
        /// </summary>
        public string ThemesDirectoryPath => Path.Combine(_configDirectory, "themes");

        /// <summary>
        /// Fills the gaps the rest of the class relies on: a missing UiCustomization or
        /// AvailableThemes becomes an empty object, and a blank ActiveTheme becomes "light". A null
        /// config is returned from untouched. A map created here uses the default ordinal comparer,
        /// while SaveThemes later builds a case-insensitive one.
        /// </summary>
        public static void NormalizeConfig(AccountCenterConfig config)
        {
            if (config == null)
            {
                return;
            }

            if (config.UiCustomization == null)
            {
                config.UiCustomization = new UiCustomizationConfig();
            }

            if (config.AvailableThemes == null)
            {
                config.AvailableThemes = new Dictionary<string, string>();
            }

            if (string.IsNullOrWhiteSpace(config.ActiveTheme))
            {
                config.ActiveTheme = DefaultLightThemeName;
            }
        }

        /// <summary>
        /// Returns the UI settings to apply now: the active theme file's UI if the theme is listed,
        /// its file exists and it loads with a UI section, otherwise the main config's own
        /// UiCustomization. The second path returns that object itself rather than a copy, so
        /// changes to the result change the config. A null config yields a fresh default instance.
        /// </summary>
        public UiCustomizationConfig GetCurrentUiCustomization(AccountCenterConfig config)
        {
            // Runs first so that ActiveTheme is never blank and the map is never null in the
            // checks below.
            NormalizeConfig(config);

            if (config == null)
            {
                return new UiCustomizationConfig();
            }

            if (config.AvailableThemes != null &&
                config.AvailableThemes.Count > 0 &&
                !string.IsNullOrWhiteSpace(config.ActiveTheme) &&
                TryLoadTheme(config.AvailableThemes, config.ActiveTheme, out var activeTheme) &&
                activeTheme != null &&
                activeTheme.UiCustomization != null)
            {
                // NormalizeTheme resolves each referenced color from the theme's palette before
                // the UI object is handed out.
                NormalizeTheme(activeTheme);
                return activeTheme.UiCustomization;
            }

            return config.UiCustomization ?? new UiCustomizationConfig();
        }

        /// <summary>
        /// Builds the full theme list. Each map entry is loaded from its file, or replaced by a
        /// fallback when the file is missing or unreadable, so a broken file never removes a theme
        /// from the list. An empty map yields a light theme copied from the main UI plus the
        /// default dark theme. As a side effect, ActiveTheme may be rewritten on the config.
        /// </summary>
        public List<ThemeConfig> LoadThemes(AccountCenterConfig config)
        {
            NormalizeConfig(config);
            var themes = new List<ThemeConfig>();

            if (config != null && config.AvailableThemes != null)
            {
                // Sorting by key while ignoring case gives a stable order; keys "dark", "Light"
                // and "blue" come out as blue, dark, Light. That order decides which theme becomes
                // active at the end if the current one is absent.
                foreach (var pair in config.AvailableThemes.OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase))
                {
                    if (!TryLoadTheme(config.AvailableThemes, pair.Key, out var theme))
                    {
                        theme = CreateFallbackTheme(config, pair.Key);
                    }

                    // The map key overrides whatever name the file or fallback carries, so the
                    // list always matches the map's names, even names that were never sanitized.
                    theme.ThemeName = pair.Key;
                    NormalizeTheme(theme);
                    themes.Add(theme);
                }
            }

            // This branch is also reached when config is null, because the loop above is then
            // skipped.
            if (themes.Count == 0)
            {
                themes.Add(CreateThemeFromUi(DefaultLightThemeName, "明亮主题", "从主配置迁移的默认主题", config?.UiCustomization));
                themes.Add(CreateDefaultDarkTheme());
            }

            // If no theme matches ActiveTheme (ignoring case), the first theme in sorted order
            // becomes active; with the fallback pair, that is "light".
            if (themes.All(t => !string.Equals(t.ThemeName, config.ActiveTheme, StringComparison.OrdinalIgnoreCase)))
            {
                config.ActiveTheme = themes[0].ThemeName;
            }

            return themes;
        }

        /// <summary>
        /// Writes the given themes as the complete new set. Every theme is rewritten, the map is
        /// rebuilt from scratch, theme files dropped from the set are deleted, and the main config
        /// is saved last. The theme objects passed in are changed in place: their names, palettes
        /// and timestamps are normalized. A null or empty sequence still saves one light theme
        /// copied from the main UI.
        /// </summary>
        public void SaveThemes(AccountCenterConfig config, IEnumerable<ThemeConfig> themes)
        {
            NormalizeConfig(config);

            // Old file locations are captured before the map is replaced further down, so that
            // stale files can still be found for deletion afterwards.
            var existingPaths = new List<string>();
            if (config.AvailableThemes != null)
            {
                foreach (var pair in config.AvailableThemes)
                {
                    existingPaths.Add(ResolveThemePath(pair.Value));
                }
            }

            // Names are sanitized and made unique here, so a theme called "My Theme" is saved as
            // "my-theme" and a second one with the same sanitized name as "my-theme-2". The list
            // always has at least one entry.
            var normalizedThemes = NormalizeThemesForSave(themes, config);
            // CreateDirectory does nothing when the folder already exists; matching files in it
            // are overwritten below.
            Directory.CreateDirectory(ThemesDirectoryPath);

            var usedFullPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var newThemeMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var theme in normalizedThemes)
            {
                // Every name is already sanitized and unique, so sanitizing it again leaves it
                // unchanged and each theme gets its own file; for example, "my-theme" is written
                // to themes\my-theme-theme.json.
                string fileName = BuildThemeFileName(theme.ThemeName);
                string absolutePath = Path.Combine(ThemesDirectoryPath, fileName);
                // The map stores paths relative to the config directory, such as
                // "themes\dark-theme.json", and ResolveThemePath joins them back onto that
                // directory when reading.
                string relativePath = MakeRelativePath(_configDirectory, absolutePath);
                // ModifiedAt is stamped in local time on every save. CreatedAt is set only when
                // the theme has none, so it keeps its first value across saves.
                theme.ModifiedAt = DateTime.Now;
                if (theme.CreatedAt == null)
                {
                    theme.CreatedAt = theme.ModifiedAt;
                }

                File.WriteAllText(absolutePath, JsonConvert.SerializeObject(theme, Formatting.Indented));
                // Full paths are recorded so the cleanup below can tell which old files were just
                // rewritten.
                usedFullPaths.Add(Path.GetFullPath(absolutePath));
                // The map is keyed case-insensitively, matching how the names were made unique.
                newThemeMap[theme.ThemeName] = relativePath;
            }

            config.AvailableThemes = newThemeMap;
            // If the active theme was renamed by sanitizing (for instance "My Theme" to
            // "my-theme") or was left out of the set, this lookup fails and the first saved theme
            // becomes active; index 0 always exists here.
            if (string.IsNullOrWhiteSpace(config.ActiveTheme) || !config.AvailableThemes.ContainsKey(config.ActiveTheme))
            {
                config.ActiveTheme = normalizedThemes[0].ThemeName;
            }

            // An old file is deleted only if it was not rewritten in this call, its full path
            // starts with the themes folder's full path, and it still exists; map entries that
            // pointed elsewhere stay on disk.
            foreach (var oldPath in existingPaths)
            {
                if (string.IsNullOrWhiteSpace(oldPath))
                {
                    continue;
                }

                var fullPath = Path.GetFullPath(oldPath);
                if (!usedFullPaths.Contains(fullPath) &&
                    fullPath.StartsWith(Path.GetFullPath(ThemesDirectoryPath), StringComparison.OrdinalIgnoreCase) &&
                    File.Exists(fullPath))
                {
                    File.Delete(fullPath);
                }
            }

            // The main config is written only after all theme files are written and stale ones
            // removed, so the map it stores names files that were just written.
            PersistMainConfig(config);
        }

        /// <summary>
        /// Makes a deep copy through a Json.NET round trip, so the clone shares no nested objects,
        /// such as ColorReferences, with the source; only members that Json.NET serializes are
        /// carried over. A null source or a null deserialization result gives a new default
        /// instance.
        /// </summary>
        public UiCustomizationConfig CloneUiCustomization(UiCustomizationConfig source)
        {
            if (source == null)
            {
                return new UiCustomizationConfig();
            }

            return JsonConvert.DeserializeObject<UiCustomizationConfig>(JsonConvert.SerializeObject(source))
                   ?? new UiCustomizationConfig();
        }

        /// <summary>
        /// Uses the same JSON round-trip copy for a palette list. A null source gives an empty
        /// list, and edits to the copy do not reach the original items.
        /// </summary>
        public List<ThemeColorItem> CloneColorPalette(IEnumerable<ThemeColorItem> source)
        {
            if (source == null)
            {
                return new List<ThemeColorItem>();
            }

            return JsonConvert.DeserializeObject<List<ThemeColorItem>>(JsonConvert.SerializeObject(source))
                   ?? new List<ThemeColorItem>();
        }

        /// <summary>
        /// Public entry to NormalizeTheme, for callers that have edited a theme and need its
        /// palette, references and color properties brought back into agreement.
        /// </summary>
        public void SynchronizeTheme(ThemeConfig theme)
        {
            NormalizeTheme(theme);
        }

        /// <summary>
        /// Turns any name into a file-name-friendly key. Letters and digits of any script are
        /// lowercased, '-' and '_' are kept, and any other character becomes '-' unless the result
        /// already ends in '-'. Leading and trailing hyphens are trimmed, and a blank or fully
        /// stripped result becomes "light". Example: "  My Theme!" trims to "My Theme!", builds
        /// "my-theme-" and returns "my-theme"; "!!!" builds "-", trims to empty and returns
        /// "light".
        /// </summary>
        public static string SanitizeThemeName(string themeName)
        {
            if (string.IsNullOrWhiteSpace(themeName))
            {
                return DefaultLightThemeName;
            }

            var builder = new System.Text.StringBuilder();
            var trimmedName = themeName.Trim();
            for (int i = 0; i < trimmedName.Length; i++)
            {
                char ch = trimmedName[i];
                if (char.IsLetterOrDigit(ch))
                {
                    builder.Append(char.ToLowerInvariant(ch));
                }
                else if (ch == '-' || ch == '_')
                {
                    builder.Append(ch);
                }
                else if (builder.Length == 0 || builder[builder.Length - 1] != '-')
                {
                    // Skipping the '-' when the builder already ends with one collapses "a  b" to
                    // "a-b"; an empty builder still gets one, which the final Trim removes.
                    builder.Append('-');
                }
            }

            // Trim('-') removes only hyphens, so a leading or trailing '_' survives.
            string result = builder.ToString().Trim('-');
            return string.IsNullOrWhiteSpace(result) ? DefaultLightThemeName : result;
        }

        /// <summary>
        /// Works like SanitizeThemeName but for palette keys: letters and digits are lowercased,
        /// while '-', '_' and every other character all map to '-', never twice in a row. Blank
        /// input, or a result with nothing left after trimming hyphens, becomes "color". Example: "
        /// Primary_Color!! " builds "primary-color-" and returns "primary-color";
        /// "WindowBackground" returns "windowbackground".
        /// </summary>
        public static string SanitizeColorKey(string colorKey)
        {
            if (string.IsNullOrWhiteSpace(colorKey))
            {
                return "color";
            }

            var builder = new System.Text.StringBuilder();
            var trimmedKey = colorKey.Trim();
            for (int i = 0; i < trimmedKey.Length; i++)
            {
                char ch = trimmedKey[i];
                if (char.IsLetterOrDigit(ch))
                {
                    builder.Append(char.ToLowerInvariant(ch));
                    continue;
                }

                // Unlike other characters, a leading '-' or '_' is still written here, but the
                // final Trim drops it. When the builder already ends in '-', the character falls
                // through to the check below, which adds nothing.
                if (ch == '-' || ch == '_')
                {
                    if (builder.Length == 0 || builder[builder.Length - 1] != '-')
                    {
                        builder.Append('-');
                        continue;
                    }
                }

                // Other characters become '-' only after some text has been written, and never
                // twice in a row.
                if (builder.Length > 0 && builder[builder.Length - 1] != '-')
                {
                    builder.Append('-');
                }
            }

            string result = builder.ToString().Trim('-');
            return string.IsNullOrWhiteSpace(result) ? "color" : result;
        }

        /// <summary>
        /// Looks up a theme by name in the map, resolves its path and loads it, using the map's own
        /// comparer for the name lookup. It returns false when the map or name is missing, the
        /// entry's file does not exist, loading throws or the result is null. All of these failures
        /// look the same, so callers fall back instead of failing.
        /// </summary>
        private bool TryLoadTheme(IDictionary<string, string> themeMap, string themeName, out ThemeConfig theme)
        {
            theme = null;
            if (themeMap == null || string.IsNullOrWhiteSpace(themeName) || !themeMap.ContainsKey(themeName))
            {
                return false;
            }

            // A relative entry resolves against the config directory. A blank entry resolves to an
            // empty string, which File.Exists reports as missing.
            string path = ResolveThemePath(themeMap[themeName]);
            if (!File.Exists(path))
            {
                return false;
            }

            try
            {
                theme = ConfigFileLoader.Load<ThemeConfig>(path, null, PrepareThemeForUse);
                return theme != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Prepares the save list. Null entries are skipped, and each theme is normalized,
        /// sanitized and made unique in input order, so of two themes named "Dark" and "dark" the
        /// first keeps "dark" and the second becomes "dark-2". If nothing remains, one light theme
        /// copied from the main UI is added, so callers can index the first item.
        /// </summary>
        private List<ThemeConfig> NormalizeThemesForSave(IEnumerable<ThemeConfig> themes, AccountCenterConfig config)
        {
            var normalized = new List<ThemeConfig>();
            var nameSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var theme in themes ?? Enumerable.Empty<ThemeConfig>())
            {
                if (theme == null)
                {
                    continue;
                }

                // Normalizing first turns a blank name into "light" before sanitizing, so a
                // blank-named theme takes part in the same uniqueness check as a theme really
                // named light.
                NormalizeTheme(theme);
                string sanitizedName = SanitizeThemeName(theme.ThemeName);
                string uniqueName = EnsureUniqueThemeName(sanitizedName, nameSet);
                theme.ThemeName = uniqueName;
                normalized.Add(theme);
            }

            if (normalized.Count == 0)
            {
                normalized.Add(CreateThemeFromUi(
                    DefaultLightThemeName,
                    "明亮主题",
                    "默认明亮主题",
                    config?.UiCustomization));
            }

            return normalized;
        }

        /// <summary>
        /// Returns the name unchanged if it is unused. Otherwise it appends -2, -3 and so on until
        /// a name is free. The result is recorded in the shared set so later calls see it: with
        /// "dark" and "dark-2" taken, "dark" returns "dark-3". The set's comparer decides whether
        /// case matters; NormalizeThemesForSave passes a case-insensitive one.
        /// </summary>
        private static string EnsureUniqueThemeName(string themeName, ISet<string> existingNames)
        {
            string baseName = string.IsNullOrWhiteSpace(themeName) ? DefaultLightThemeName : themeName;
            if (!existingNames.Contains(baseName))
            {
                existingNames.Add(baseName);
                return baseName;
            }

            int suffix = 2;
            while (existingNames.Contains(baseName + "-" + suffix))
            {
                suffix++;
            }

            baseName = baseName + "-" + suffix;
            existingNames.Add(baseName);
            return baseName;
        }

        /// <summary>
        /// 创建备用主题
        /// </summary>
        private ThemeConfig CreateFallbackTheme(AccountCenterConfig config, string themeName)
        {
            // Used when a listed theme's file cannot be loaded: "dark" in any case gets the
            // built-in dark theme, and any other name gets a theme copied from the main config's
            // UI with a derived display name.
            if (string.Equals(themeName, DefaultDarkThemeName, StringComparison.OrdinalIgnoreCase))
            {
                return CreateDefaultDarkTheme();
            }

            return CreateThemeFromUi(themeName, BuildDisplayName(themeName), "从主配置迁移的主题", config?.UiCustomization);
        }

        /// <summary>
        /// Returns a fresh default UI for a theme name: the dark palette for "dark" in any case,
        /// and the light palette for every other name, including null.
        /// </summary>
        public UiCustomizationConfig GetDefaultUiCustomization(string themeName)
        {
            if (string.Equals(themeName, DefaultDarkThemeName, StringComparison.OrdinalIgnoreCase))
            {
                return CreateDefaultDarkThemeUi();
            }

            return CreateDefaultLightThemeUi();
        }

        /// <summary>
        /// Built fresh on each call, so callers can edit the result without affecting later
        /// defaults. FontFamily is the one string property that NormalizeTheme does not treat as a
        /// color.
        /// </summary>
        private UiCustomizationConfig CreateDefaultLightThemeUi()
        {
            return new UiCustomizationConfig
            {
                PrimaryColor = "#0078D7",
                SecondaryColor = "#E6F2FA",
                FontFamily = "Microsoft YaHei",
                WindowBackground = "#FFFFFF",
                WindowBorderColor = "#E0E0E0",
                WindowBorderThickness = 1,
                InputBackgroundNormal = "#FFFFFF",
                InputBorderNormal = "#D0D0D0",
                InputBorderError = "#FF4D4F",
                InputTextNormal = "#1A1A1A",
                InputTextDisabled = "#A0A0A0",
                TextHintColor = "#999999",
                InputCornerRadius = 4,
                PromptTextPrimaryColor = "#1A1A1A",
                PromptTextSecondaryColor = "#666666",
                PromptTextLargeSize = 24,
                PromptTextNormalSize = 14,
                TitleFontSize = 16,
                SubtitleFontSize = 18,
                BodyFontSize = 13,
                CaptionFontSize = 12,
                DialogTextPrimaryColor = "#1A1A1A",
                PrimaryButtonBackgroundNormal = "#0078D7",
                PrimaryButtonBackgroundHover = "#1A8AE8",
                PrimaryButtonBackgroundPressed = "#006CBE",
                PrimaryButtonBackgroundDisabled = "#C0C0C0",
                PrimaryButtonTextNormal = "#FFFFFF",
                PrimaryButtonTextDisabled = "#808080",
                PrimaryButtonCornerRadius = 20,
                SecondaryButtonBackgroundHover = "#E0E0E0",
                ThirdlyButtonBackgroundNormal = "#1A0078D7",
                ThirdlyButtonBackgroundHover = "#0078D7",
                ThirdlyButtonBorderNormal = "#1A0078D7",
                ThirdlyButtonTextNormal = "#0078D7",
                ThirdlyButtonTextHover = "#FFFFFF",
                ThirdlyButtonHeight = 32,
                ThirdlyButtonCornerRadius = 16,
                CustomDialogCornerRadius = 6,
                CustomDialogPrimaryButtonCornerRadius = 4,
                CustomDialogSecondaryButtonCornerRadius = 4,
                CustomDialogPrimaryButtonBackground = "#0078D7",
                CustomDialogSecondaryButtonBackground = "#F0F0F0",
                CustomDialogSecondaryButtonBorder = "#D0D0D0",
                CustomDialogButtonHeight = 40,
                CloseButtonHoverBackground = "#EF4642",
                CloseButtonPressedBackground = "#C03030",
                CloseButtonIconNormal = "#666666",
                CloseButtonIconHover = "#FFFFFF",
                NudgeBorderColor = "#14000000",
                NudgeTextColor = "#1A1A1A",
                ToastBackgroundInfo = "#F0F0F0",
                ToastTextInfo = "#1A1A1A",
                ToastBorderInfo = "#D0D0D0",
                ToastBackgroundSuccess = "#E6F7E6",
                ToastTextSuccess = "#2E7D32",
                ToastBorderSuccess = "#2E7D32",
                ToastBackgroundWarning = "#FFF8E1",
                ToastTextWarning = "#F57C00",
                ToastBorderWarning = "#F57C00",
                ToastBackgroundError = "#FDECEA",
                ToastTextError = "#D32F2F",
                ToastBorderError = "#D32F2F",
                TextPrimaryColor = "#1A1A1A",
                TextNormalColor = "#666666",
                TextSecondaryColor = "#999999",
                ModalOverlayColor = "#80000000",
                InfoPanelBackgroundColor = "#F5F5F5",
                SuccessColor = "#2E7D32",
                LinkTextNormalColor = "#0078D7",
                LinkTextHoverColor = "#1A8AE8",
                LinkTextPressedColor = "#006CBE",
                CardCornerRadius = 12,
                WindowShadowOpacity = 0.16,
                WindowShadowBlurRadius = 24,
                NudgeShadowOpacity = 0.14,
                NudgeShadowBlurRadius = 8,
                LoginSuccessAvatarFallbackBackgroundColor = "#7488A9",
                LoginSuccessAvatarBorderColor = "#7488A9",
                LoginSuccessTooltipBackgroundColor = "#333333",
                LoginSuccessTooltipTextColor = "#FFFFFF",
                LoginSuccessUsernameTextColor = "#1A1A1A",
                LoginSuccessPaidBadgeStartColor = "#FFE81A",
                LoginSuccessPaidBadgeEndColor = "#FFB60B",
                LoginSuccessPaidBadgeCheckColor = "#FF8E1E",
                LoginSuccessPaidBadgeTextColor = "#FFB60B",
                LoginSuccessFreeBadgeStartColor = "#919CB6",
                LoginSuccessFreeBadgeEndColor = "#596173",
                LoginSuccessFreeBadgeTextColor = "#FFFFFF",
                LoginSuccessRefreshIconColor = "#666666",
                LoginSuccessRefreshIconHoverColor = "#333333",
                LoginSuccessRefreshPressedBackgroundColor = "#1A000000",
                LoginSuccessInfoIconColor = "#666666",
                LoginSuccessInfoIconHoverColor = "#333333",
                LoginSuccessCustomerSupportTextColor = "#0078D7",
                LoginSuccessCustomerSupportHoverColor = "#1A8AE8",
                LoginSuccessFeatureIconColor = "#666666",
                LoginSuccessFeatureTextColor = "#333333",
                LoginSuccessDividerColor = "#E0E0E0",
                LoginSuccessPlanBackgroundColor = "#F5F5F5",
                LoginSuccessPlanBorderColor = "#D0D0D0",
                LoginSuccessPlanRibbonStartColor = "#C338FE",
                LoginSuccessPlanRibbonMiddleColor = "#3866FE",
                LoginSuccessPlanRibbonEndColor = "#4F38FE",
                LoginSuccessPlanRibbonTextColor = "#FFFFFF",
                LoginSuccessPlanOriginalPriceColor = "#999999",
                LoginSuccessSubProductBackgroundColor = "#FFFFFF",
                LoginSuccessSubProductBorderColor = "#E0E0E0",
                LoginSuccessLogoutTextColor = "#666666",
                LoginSuccessLogoutHoverTextColor = "#0078D7",
                LoginSuccessBuyButtonBackgroundNormal = "#FEA838",
                LoginSuccessBuyButtonBackgroundHover = "#FF7029",
                LoginSuccessBuyButtonBackgroundDisabled = "#55FF7029",
                LoginSuccessBuyButtonTextColor = "#FFFFFF",
                LoginSuccessBuyButtonCornerRadius = 8
            };
        }

        /// <summary>
        /// Dark counterpart of the light defaults, also built fresh on each call. Its font, sizes,
        /// radii, thickness and shadow values match the light set; the two differ only in color
        /// strings.
        /// </summary>
        private UiCustomizationConfig CreateDefaultDarkThemeUi()
        {
            return new UiCustomizationConfig
            {
                PrimaryColor = "#0E639C",
                SecondaryColor = "#2D2D30",
                FontFamily = "Microsoft YaHei",
                WindowBackground = "#1E1E1E",
                WindowBorderColor = "#3E3E3E",
                WindowBorderThickness = 1,
                InputBackgroundNormal = "#252526",
                InputBorderNormal = "#3E3E3E",
                InputBorderError = "#FF4D4F",
                InputTextNormal = "#F3F3F3",
                InputTextDisabled = "#7F7F7F",
                TextHintColor = "#A8A9AD",
                InputCornerRadius = 4,
                PromptTextPrimaryColor = "#F3F3F3",
                PromptTextSecondaryColor = "#C8C8C8",
                PromptTextLargeSize = 24,
                PromptTextNormalSize = 14,
                TitleFontSize = 16,
                SubtitleFontSize = 18,
                BodyFontSize = 13,
                CaptionFontSize = 12,
                DialogTextPrimaryColor = "#F3F3F3",
                PrimaryButtonBackgroundNormal = "#0E639C",
                PrimaryButtonBackgroundHover = "#1177BB",
                PrimaryButtonBackgroundPressed = "#0A4774",
                PrimaryButtonBackgroundDisabled = "#565656",
                PrimaryButtonTextNormal = "#FFFFFF",
                PrimaryButtonTextDisabled = "#D0D0D0",
                PrimaryButtonCornerRadius = 20,
                SecondaryButtonBackgroundHover = "#3E3E3E",
                ThirdlyButtonBackgroundNormal = "#1A0E639C",
                ThirdlyButtonBackgroundHover = "#0E639C",
                ThirdlyButtonBorderNormal = "#1A0E639C",
                ThirdlyButtonTextNormal = "#0E639C",
                ThirdlyButtonTextHover = "#FFFFFF",
                ThirdlyButtonHeight = 32,
                ThirdlyButtonCornerRadius = 16,
                CustomDialogCornerRadius = 6,
                CustomDialogPrimaryButtonCornerRadius = 4,
                CustomDialogSecondaryButtonCornerRadius = 4,
                CustomDialogPrimaryButtonBackground = "#0E639C",
                CustomDialogSecondaryButtonBackground = "#2D2D30",
                CustomDialogSecondaryButtonBorder = "#505050",
                CustomDialogButtonHeight = 40,
                CloseButtonHoverBackground = "#EF4642",
                CloseButtonPressedBackground = "#8C2827",
                CloseButtonIconNormal = "#C8C8C8",
                CloseButtonIconHover = "#FFFFFF",
                NudgeBorderColor = "#14FFFFFF",
                NudgeTextColor = "#F3F3F3",
                ToastBackgroundInfo = "#2D2D30",
                ToastTextInfo = "#F3F3F3",
                ToastBorderInfo = "#3E3E3E",
                ToastBackgroundSuccess = "#1A3D2C",
                ToastTextSuccess = "#52C41A",
                ToastBorderSuccess = "#52C41A",
                ToastBackgroundWarning = "#3D2F1A",
                ToastTextWarning = "#F5A400",
                ToastBorderWarning = "#F5A400",
                ToastBackgroundError = "#3D1A1A",
                ToastTextError = "#EF4642",
                ToastBorderError = "#EF4642",
                TextPrimaryColor = "#F3F3F3",
                TextNormalColor = "#C8C8C8",
                TextSecondaryColor = "#C8C8C8",
                ModalOverlayColor = "#80000000",
                InfoPanelBackgroundColor = "#2D2D30",
                SuccessColor = "#52C41A",
                LinkTextNormalColor = "#7C7D80",
                LinkTextHoverColor = "#4FC3F7",
                LinkTextPressedColor = "#29B6F6",
                CardCornerRadius = 12,
                WindowShadowOpacity = 0.16,
                WindowShadowBlurRadius = 24,
                NudgeShadowOpacity = 0.14,
                NudgeShadowBlurRadius = 8,
                LoginSuccessAvatarFallbackBackgroundColor = "#7488A9",
                LoginSuccessAvatarBorderColor = "#7488A9",
                LoginSuccessTooltipBackgroundColor = "#2D2D30",
                LoginSuccessTooltipTextColor = "#F3F3F3",
                LoginSuccessUsernameTextColor = "#F3F3F3",
                LoginSuccessPaidBadgeStartColor = "#FFE81A",
                LoginSuccessPaidBadgeEndColor = "#FFB60B",
                LoginSuccessPaidBadgeCheckColor = "#FF8E1E",
                LoginSuccessPaidBadgeTextColor = "#FFB60B",
                LoginSuccessFreeBadgeStartColor = "#919CB6",
                LoginSuccessFreeBadgeEndColor = "#596173",
                LoginSuccessFreeBadgeTextColor = "#F3F3F3",
                LoginSuccessRefreshIconColor = "#F3F3F3",
                LoginSuccessRefreshIconHoverColor = "#C8C8C8",
                LoginSuccessRefreshPressedBackgroundColor = "#1FF3F3F3",
                LoginSuccessInfoIconColor = "#F3F3F3",
                LoginSuccessInfoIconHoverColor = "#C8C8C8",
                LoginSuccessCustomerSupportTextColor = "#F3F3F3",
                LoginSuccessCustomerSupportHoverColor = "#C8C8C8",
                LoginSuccessFeatureIconColor = "#C8C8C8",
                LoginSuccessFeatureTextColor = "#C8C8C8",
                LoginSuccessDividerColor = "#3E3E3E",
                LoginSuccessPlanBackgroundColor = "#252526",
                LoginSuccessPlanBorderColor = "#003E3E3E",
                LoginSuccessPlanRibbonStartColor = "#C338FE",
                LoginSuccessPlanRibbonMiddleColor = "#3866FE",
                LoginSuccessPlanRibbonEndColor = "#4F38FE",
                LoginSuccessPlanRibbonTextColor = "#FFFFFF",
                LoginSuccessPlanOriginalPriceColor = "#A8A9AD",
                LoginSuccessSubProductBackgroundColor = "#2D2D30",
                LoginSuccessSubProductBorderColor = "#3E3E3E",
                LoginSuccessLogoutTextColor = "#C8C8C8",
                LoginSuccessLogoutHoverTextColor = "#4FC3F7",
                LoginSuccessBuyButtonBackgroundNormal = "#FEA838",
                LoginSuccessBuyButtonBackgroundHover = "#FF7029",
                LoginSuccessBuyButtonBackgroundDisabled = "#55FF7029",
                LoginSuccessBuyButtonTextColor = "#FFFFFF",
                LoginSuccessBuyButtonCornerRadius = 8
            };
        }

        /// <summary>
        /// Builds the complete default dark theme named "dark". CreateThemeFromUi deep-copies these
        /// UI settings, so the returned theme shares no UI object with anything else.
        /// </summary>
        private ThemeConfig CreateDefaultDarkTheme()
        {
            var ui = new UiCustomizationConfig
            {
                PrimaryColor = "#0E639C",
                SecondaryColor = "#2D2D30",
                FontFamily = "Microsoft YaHei",
                WindowBackground = "#1E1E1E",
                WindowBorderColor = "#3E3E3E",
                WindowBorderThickness = 1,
                InputBackgroundNormal = "#252526",
                InputBorderNormal = "#3E3E3E",
                InputBorderError = "#FF4D4F",
                InputTextNormal = "#F3F3F3",
                InputTextDisabled = "#7F7F7F",
                TextHintColor = "#A8A9AD",
                InputCornerRadius = 4,
                PromptTextPrimaryColor = "#F3F3F3",
                PromptTextSecondaryColor = "#C8C8C8",
                PromptTextLargeSize = 24,
                PromptTextNormalSize = 14,
                TitleFontSize = 16,
                SubtitleFontSize = 18,
                BodyFontSize = 13,
                CaptionFontSize = 12,
                DialogTextPrimaryColor = "#F3F3F3",
                PrimaryButtonBackgroundNormal = "#0E639C",
                PrimaryButtonBackgroundHover = "#1177BB",
                PrimaryButtonBackgroundPressed = "#0A4774",
                PrimaryButtonBackgroundDisabled = "#565656",
                PrimaryButtonTextNormal = "#FFFFFF",
                PrimaryButtonTextDisabled = "#D0D0D0",
                PrimaryButtonCornerRadius = 20,
                SecondaryButtonBackgroundHover = "#3E3E3E",
                ThirdlyButtonBackgroundNormal = "#1A0E639C",
                ThirdlyButtonBackgroundHover = "#0E639C",
                ThirdlyButtonBorderNormal = "#1A0E639C",
                ThirdlyButtonTextNormal = "#0E639C",
                ThirdlyButtonTextHover = "#FFFFFF",
                ThirdlyButtonHeight = 32,
                ThirdlyButtonCornerRadius = 16,
                CustomDialogCornerRadius = 6,
                CustomDialogPrimaryButtonCornerRadius = 4,
                CustomDialogSecondaryButtonCornerRadius = 4,
                CustomDialogPrimaryButtonBackground = "#0E639C",
                CustomDialogSecondaryButtonBackground = "#2D2D30",
                CustomDialogSecondaryButtonBorder = "#505050",
                CustomDialogButtonHeight = 40,
                CloseButtonHoverBackground = "#EF4642",
                CloseButtonPressedBackground = "#8C2827",
                CloseButtonIconNormal = "#C8C8C8",
                CloseButtonIconHover = "#FFFFFF",
                NudgeBorderColor = "#14FFFFFF",
                NudgeTextColor = "#F3F3F3",
                ToastBackgroundInfo = "#2D2D30",
                ToastTextInfo = "#F3F3F3",
                ToastBorderInfo = "#3E3E3E",
                ToastBackgroundSuccess = "#1A3D2C",
                ToastTextSuccess = "#52C41A",
                ToastBorderSuccess = "#52C41A",
                ToastBackgroundWarning = "#3D2F1A",
                ToastTextWarning = "#F5A400",
                ToastBorderWarning = "#F5A400",
                ToastBackgroundError = "#3D1A1A",
                ToastTextError = "#EF4642",
                ToastBorderError = "#EF4642",
                TextPrimaryColor = "#F3F3F3",
                TextNormalColor = "#C8C8C8",
                TextSecondaryColor = "#C8C8C8",
                ModalOverlayColor = "#80000000",
                InfoPanelBackgroundColor = "#2D2D30",
                SuccessColor = "#52C41A",
                LinkTextNormalColor = "#7C7D80",
                LinkTextHoverColor = "#4FC3F7",
                LinkTextPressedColor = "#29B6F6",
                CardCornerRadius = 12,
                WindowShadowOpacity = 0.16,
                WindowShadowBlurRadius = 24,
                NudgeShadowOpacity = 0.14,
                NudgeShadowBlurRadius = 8,
                LoginSuccessAvatarFallbackBackgroundColor = "#7488A9",
                LoginSuccessAvatarBorderColor = "#7488A9",
                LoginSuccessTooltipBackgroundColor = "#2D2D30",
                LoginSuccessTooltipTextColor = "#F3F3F3",
                LoginSuccessUsernameTextColor = "#F3F3F3",
                LoginSuccessPaidBadgeStartColor = "#FFE81A",
                LoginSuccessPaidBadgeEndColor = "#FFB60B",
                LoginSuccessPaidBadgeCheckColor = "#FF8E1E",
                LoginSuccessPaidBadgeTextColor = "#FFB60B",
                LoginSuccessFreeBadgeStartColor = "#919CB6",
                LoginSuccessFreeBadgeEndColor = "#596173",
                LoginSuccessFreeBadgeTextColor = "#F3F3F3",
                LoginSuccessRefreshIconColor = "#F3F3F3",
                LoginSuccessRefreshIconHoverColor = "#C8C8C8",
                LoginSuccessRefreshPressedBackgroundColor = "#1FF3F3F3",
                LoginSuccessInfoIconColor = "#F3F3F3",
                LoginSuccessInfoIconHoverColor = "#C8C8C8",
                LoginSuccessCustomerSupportTextColor = "#F3F3F3",
                LoginSuccessCustomerSupportHoverColor = "#C8C8C8",
                LoginSuccessFeatureIconColor = "#C8C8C8",
                LoginSuccessFeatureTextColor = "#C8C8C8",
                LoginSuccessDividerColor = "#3E3E3E",
                LoginSuccessPlanBackgroundColor = "#252526",
                LoginSuccessPlanBorderColor = "#003E3E3E",
                LoginSuccessPlanRibbonStartColor = "#C338FE",
                LoginSuccessPlanRibbonMiddleColor = "#3866FE",
                LoginSuccessPlanRibbonEndColor = "#4F38FE",
                LoginSuccessPlanRibbonTextColor = "#FFFFFF",
                LoginSuccessPlanOriginalPriceColor = "#A8A9AD",
                LoginSuccessSubProductBackgroundColor = "#2D2D30",
                LoginSuccessSubProductBorderColor = "#3E3E3E",
                LoginSuccessLogoutTextColor = "#C8C8C8",
                LoginSuccessLogoutHoverTextColor = "#4FC3F7",
                LoginSuccessBuyButtonBackgroundNormal = "#FEA838",
                LoginSuccessBuyButtonBackgroundHover = "#FF7029",
                LoginSuccessBuyButtonBackgroundDisabled = "#55FF7029",
                LoginSuccessBuyButtonTextColor = "#FFFFFF",
                LoginSuccessBuyButtonCornerRadius = 8
            };

            return CreateThemeFromUi(DefaultDarkThemeName, "暗黑主题", "默认暗黑主题", ui);
        }

        /// <summary>
        /// 从主配置创建主题
        /// </summary>
        private ThemeConfig CreateThemeFromUi(string themeName, string displayName, string description, UiCustomizationConfig uiCustomization)
        {
            // Wraps UI settings into a new theme. The name is sanitized, a blank display name is
            // derived from the given name, the UI is deep-copied (null becomes defaults), and both
            // timestamps are set to now. ColorPalette is not set here; NormalizeTheme fills it in
            // later.
            return new ThemeConfig
            {
                ThemeName = SanitizeThemeName(themeName),
                DisplayName = string.IsNullOrWhiteSpace(displayName) ? BuildDisplayName(themeName) : displayName,
                Description = description,
                UiCustomization = CloneUiCustomization(uiCustomization),
                CreatedAt = DateTime.Now,
                ModifiedAt = DateTime.Now
            };
        }

        /// <summary>
        /// 构建显示名称
        /// </summary>
        private static string BuildDisplayName(string themeName)
        {
            // "light" and "dark" get fixed display names regardless of case. Any other name gets a
            // fixed suffix appended after a space, and a null name gives just that suffix with a
            // leading space.
            if (string.Equals(themeName, DefaultLightThemeName, StringComparison.OrdinalIgnoreCase))
            {
                return "明亮主题";
            }
            if (string.Equals(themeName, DefaultDarkThemeName, StringComparison.OrdinalIgnoreCase))
            {
                return "暗黑主题";
            }
            return themeName + " 主题";
        }

        /// <summary>
        /// Brings a theme into a consistent state. A blank name becomes "light", a blank display
        /// name is derived, and a missing UI or palette becomes empty. Then palette keys are
        /// cleaned and every color property is tied to a palette entry. Cleaning must come before
        /// synchronizing, because SynchronizeColorReferences indexes the palette by key and needs
        /// those keys unique and non-null. A null theme is ignored.
        /// </summary>
        private static void NormalizeTheme(ThemeConfig theme)
        {
            if (theme == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(theme.ThemeName))
            {
                theme.ThemeName = DefaultLightThemeName;
            }

            if (string.IsNullOrWhiteSpace(theme.DisplayName))
            {
                theme.DisplayName = BuildDisplayName(theme.ThemeName);
            }

            if (theme.UiCustomization == null)
            {
                theme.UiCustomization = new UiCustomizationConfig();
            }

            // The references are always copied into a new case-insensitive dictionary. Lookups by
            // property name then ignore case whatever comparer the loaded dictionary had, and the
            // map is never null afterwards.
            theme.UiCustomization.ColorReferences = theme.UiCustomization.ColorReferences == null
                ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, string>(theme.UiCustomization.ColorReferences, StringComparer.OrdinalIgnoreCase);

            if (theme.ColorPalette == null)
            {
                theme.ColorPalette = new List<ThemeColorItem>();
            }

            NormalizeColorPalette(theme);
            SynchronizeColorReferences(theme);
        }

        /// <summary>
        /// Rebuilds the palette in order without null entries. Each item gets a sanitized key that
        /// is unique ignoring case (taken from Key, or from Description when Key is blank), a
        /// trimmed description (or the key when blank) and a non-null value. Duplicate keys get
        /// numbered, so "Brand" and "brand" become "brand" and "brand-2".
        /// </summary>
        private static void NormalizeColorPalette(ThemeConfig theme)
        {
            var normalized = new List<ThemeColorItem>();
            var keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var paletteItem in theme.ColorPalette.Where(paletteItem => paletteItem != null))
            {
                // When both Key and Description are blank, sanitizing yields "color", then
                // "color-2" and so on for later items.
                string baseKey = string.IsNullOrWhiteSpace(paletteItem.Key) ? paletteItem.Description : paletteItem.Key;
                string uniqueKey = EnsureUniqueColorKey(baseKey, keys);
                paletteItem.Key = uniqueKey;
                paletteItem.Description = string.IsNullOrWhiteSpace(paletteItem.Description)
                    ? uniqueKey
                    : paletteItem.Description.Trim();
                paletteItem.Value = paletteItem.Value ?? string.Empty;
                normalized.Add(paletteItem);
            }

            theme.ColorPalette = normalized;
        }

        /// <summary>
        /// Ties each managed color property on the UI to a palette entry and writes the entry's
        /// value back to the property. A valid reference wins: the palette value overwrites the
        /// property, and only an empty palette value is first filled from the property. Without a
        /// valid reference, the property's color is matched to an existing entry by value, or added
        /// as a new entry named after the property, so equal colors share one entry. A blank
        /// property without a reference stays blank and unreferenced.
        /// </summary>
        private static void SynchronizeColorReferences(ThemeConfig theme)
        {
            var ui = theme.UiCustomization;
            // This relies on NormalizeColorPalette having made every key unique and non-null;
            // ToDictionary throws on a duplicate or null key.
            var paletteByKey = theme.ColorPalette.ToDictionary(item => item.Key, StringComparer.OrdinalIgnoreCase);
            // Only the first entry with a given value is indexed, so when two entries both hold
            // "#FFFFFF", new matches go to the earlier one.
            var paletteByValue = new Dictionary<string, ThemeColorItem>(StringComparer.OrdinalIgnoreCase);

            foreach (var item in theme.ColorPalette)
            {
                if (!string.IsNullOrWhiteSpace(item.Value) && !paletteByValue.ContainsKey(item.Value))
                {
                    paletteByValue[item.Value] = item;
                }
            }

            // Example with an empty palette: if WindowBackground "#FFFFFF" is reached first, it
            // creates entry "windowbackground" and a reference to it. InputBackgroundNormal
            // "#FFFFFF" then finds that entry by value and also references "windowbackground".
            foreach (var property in GetManagedColorProperties())
            {
                string currentKey;
                ThemeColorItem referencedItem = null;

                if (ui.ColorReferences.TryGetValue(property.Name, out currentKey) &&
                    !string.IsNullOrWhiteSpace(currentKey) &&
                    paletteByKey.TryGetValue(currentKey, out referencedItem))
                {
                    // An entry without a value takes the property's current color, so a fresh
                    // reference does not blank the property; the entry is also indexed by that
                    // value for later matches.
                    if (string.IsNullOrWhiteSpace(referencedItem.Value))
                    {
                        var currentValue = property.GetValue(ui, null) as string;
                        if (!string.IsNullOrWhiteSpace(currentValue))
                        {
                            referencedItem.Value = currentValue;
                            if (!paletteByValue.ContainsKey(currentValue))
                            {
                                paletteByValue[currentValue] = referencedItem;
                            }
                        }
                    }

                    // The palette decides the color, even when the property held a different one.
                    property.SetValue(ui, referencedItem.Value, null);
                    continue;
                }

                // The reference names a key that is not in the palette, so it is dropped and the
                // property is matched by value below instead.
                if (!string.IsNullOrWhiteSpace(currentKey))
                {
                    ui.ColorReferences.Remove(property.Name);
                }

                var colorValue = property.GetValue(ui, null) as string;
                if (string.IsNullOrWhiteSpace(colorValue))
                {
                    continue;
                }

                // The value match ignores case, so "#ffffff" reuses an entry holding "#FFFFFF",
                // and the property is rewritten with the entry's spelling.
                if (!paletteByValue.TryGetValue(colorValue, out referencedItem))
                {
                    // The new key comes from the property name, numbered if needed, for example
                    // "primarycolor-2" when "primarycolor" already exists. Both lookup tables are
                    // updated so that later properties with the same color reuse this entry.
                    referencedItem = new ThemeColorItem
                    {
                        Key = EnsureUniqueColorKey(property.Name, theme.ColorPalette.Select(item => item.Key)),
                        Description = property.Name,
                        Value = colorValue
                    };
                    theme.ColorPalette.Add(referencedItem);
                    paletteByKey[referencedItem.Key] = referencedItem;
                    paletteByValue[colorValue] = referencedItem;
                }

                ui.ColorReferences[property.Name] = referencedItem.Key;
                property.SetValue(ui, referencedItem.Value, null);
            }
        }
        /// <summary>
        /// Hook that TryLoadTheme hands to ConfigFileLoader.Load; it only forwards to
        /// NormalizeTheme.
        /// </summary>
        private static void PrepareThemeForUse(ThemeConfig theme)
        {
            NormalizeTheme(theme);
        }

        /// <summary>
        /// Saves the main config back to its own file. The format comes from
        /// ConfigFileLoader.UsesEncryptedFormat, whose second argument is true for every
        /// environment except Develop. Nothing is written for a null config.
        /// </summary>
        private void PersistMainConfig(AccountCenterConfig config)
        {
            if (config == null || string.IsNullOrWhiteSpace(_configFilePath))
            {
                return;
            }

            bool encrypted = ConfigFileLoader.UsesEncryptedFormat(
                _configFilePath,
                config.ActiveEnvironment != Environments.Develop);

            ConfigFileLoader.Save(_configFilePath, config, encrypted);
        }

        /// <summary>
        /// 获取所有颜色属性
        /// </summary>
        private static IEnumerable<PropertyInfo> GetManagedColorProperties()
        {
            // Treats every public instance string property that can be read and written as a
            // color, except FontFamily. Numeric sizes, radii and the ColorReferences map are
            // excluded by their type, so adding a string property to UiCustomizationConfig makes
            // it a managed color automatically.
            return typeof(UiCustomizationConfig).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(property =>
                    property.CanRead &&
                    property.CanWrite &&
                    property.PropertyType == typeof(string) &&
                    !string.Equals(property.Name, nameof(UiCustomizationConfig.FontFamily), StringComparison.Ordinal));
        }

        /// <summary>
        /// 确保颜色键唯一
        /// </summary>
        private static string EnsureUniqueColorKey(string baseKey, IEnumerable<string> existingKeys)
        {
            // Overload for a plain sequence. It checks against a fresh copy and does not record
            // the key it returns, so the caller must add that key itself, as
            // SynchronizeColorReferences does by appending the new item to the palette. With
            // "color" and "color-2" taken, a blank base returns "color-3".
            var sanitizedKey = SanitizeColorKey(baseKey);
            var keySet = new HashSet<string>(existingKeys ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);

            if (!keySet.Contains(sanitizedKey))
            {
                return sanitizedKey;
            }

            int suffix = 2;
            while (keySet.Contains(sanitizedKey + "-" + suffix))
            {
                suffix++;
            }

            return sanitizedKey + "-" + suffix;
        }

        /// <summary>
        /// Set-based overload, chosen when the argument is a HashSet, as in NormalizeColorPalette.
        /// It numbers keys the same way, but adds the chosen key to the set so the next item in the
        /// same pass sees it.
        /// </summary>
        private static string EnsureUniqueColorKey(string baseKey, ISet<string> existingKeys)
        {
            var sanitizedKey = SanitizeColorKey(baseKey);
            if (!existingKeys.Contains(sanitizedKey))
            {
                existingKeys.Add(sanitizedKey);
                return sanitizedKey;
            }

            int suffix = 2;
            while (existingKeys.Contains(sanitizedKey + "-" + suffix))
            {
                suffix++;
            }

            var uniqueKey = sanitizedKey + "-" + suffix;
            existingKeys.Add(uniqueKey);
            return uniqueKey;
        }

        /// <summary>
        /// 解析主题路径
        /// </summary>
        private string ResolveThemePath(string relativeOrAbsolutePath)
        {
            // Turns a map entry into an absolute path. A blank entry gives an empty string, which
            // SaveThemes skips and TryLoadTheme reports as missing. A rooted path is returned as
            // it is. A relative one is joined to the config directory and normalized, so
            // "themes\dark-theme.json" under C:\app becomes C:\app\themes\dark-theme.json.
            if (string.IsNullOrWhiteSpace(relativeOrAbsolutePath))
            {
                return string.Empty;
            }

            if (Path.IsPathRooted(relativeOrAbsolutePath))
            {
                return relativeOrAbsolutePath;
            }

            return Path.GetFullPath(Path.Combine(_configDirectory, relativeOrAbsolutePath));
        }

        /// <summary>
        /// 构建主题文件名
        /// </summary>
        private static string BuildThemeFileName(string themeName)
        {
            // The suffix is always added, so "x" and "x-theme" get different files.
            return SanitizeThemeName(themeName) + "-theme.json";
        }

        /// <summary>
        /// 计算相对路径
        /// </summary>
        private static string MakeRelativePath(string baseDirectory, string absolutePath)
        {
            // Blank input on either side returns the absolute path unchanged.
            if (string.IsNullOrWhiteSpace(baseDirectory) || string.IsNullOrWhiteSpace(absolutePath))
            {
                return absolutePath;
            }

            // The base must end with a separator, because otherwise Uri treats its last segment as
            // a file name: from C:\app, the file C:\app\themes\x.json would come out as
            // app/themes/x.json instead of themes/x.json.
            var basePath = baseDirectory;
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            var baseUri = new Uri(Path.GetFullPath(basePath), UriKind.Absolute);
            var fileUri = new Uri(Path.GetFullPath(absolutePath), UriKind.Absolute);
            // Uri escapes characters such as spaces as %20 and uses '/', so the result is
            // unescaped and converted back to the platform's separator.
            return Uri.UnescapeDataString(baseUri.MakeRelativeUri(fileUri).ToString()).Replace('/', Path.DirectorySeparatorChar);
        }
    }
}
