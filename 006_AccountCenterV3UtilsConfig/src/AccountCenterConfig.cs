/*
 * Holds the account center settings, with Clone to make an independent copy and Validate to repair
 * loaded values. CurrentUiConfig is computed and left out of the JSON. Each read of it builds a
 * new ThemeFileManager from ConfigManager.CurrentConfigPath, so it reflects the theme files as
 * they are at that moment.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AccountCenterV3.Utils.Config
{
    /// <summary>
    /// 账号中心配置（account_center_config.json 的根对象）
    /// </summary>
    public class AccountCenterConfig
    {
        /// <summary>
        /// 服务器环境
        /// </summary>
        public EnvironmentType ActiveEnvironment { get; set; } = EnvironmentType.Production;

        /// <summary>
        /// 账号服务器地址
        /// </summary>
        public string ApiBaseUrl { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        /// <summary>
        /// 当前产品 PID（IPC 管道名使用）
        /// </summary>
        public int ProductPid { get; set; }

        /// <summary>
        /// 产品配置
        /// </summary>
        public ProductConfigSection Product { get; set; } = new ProductConfigSection();

        /// <summary>
        /// 主配置中的 UI 定制（没有可用主题文件时使用）
        /// </summary>
        public UiCustomizationConfig UiCustomization { get; set; }

        /// <summary>
        /// 主题名称 → 主题文件路径（相对配置文件目录）
        /// </summary>
        public Dictionary<string, string> AvailableThemes { get; set; }

        /// <summary>
        /// 当前主题名称
        /// </summary>
        public string ActiveTheme { get; set; }

        /// <summary>
        /// 当前生效的 UI 定制：当前主题文件的定制，否则为主配置的 UiCustomization。
        /// </summary>
        [JsonIgnore]
        public UiCustomizationConfig CurrentUiConfig => new ThemeFileManager(ConfigManager.CurrentConfigPath).GetCurrentUiCustomization(this);

        /// <summary>
        /// 深拷贝
        /// </summary>
        public AccountCenterConfig Clone()
        {
            // UiCustomization is copied through a JSON round trip, so only the members Json.NET
            // serializes carry over. The theme map keeps its comparer, so its case rules for
            // lookup stay the same.
            return new AccountCenterConfig
            {
                ActiveEnvironment = ActiveEnvironment,
                ApiBaseUrl = ApiBaseUrl,
                ClientId = ClientId,
                ClientSecret = ClientSecret,
                ProductPid = ProductPid,
                Product = Product?.Clone(),
                UiCustomization = UiCustomization == null
                    ? null
                    : JsonConvert.DeserializeObject<UiCustomizationConfig>(JsonConvert.SerializeObject(UiCustomization)),
                AvailableThemes = AvailableThemes == null ? null : new Dictionary<string, string>(AvailableThemes, AvailableThemes.Comparer),
                ActiveTheme = ActiveTheme
            };
        }

        /// <summary>
        /// 校正配置：缺失的产品配置用默认值，服务器地址去掉末尾的 "/"。
        /// </summary>
        public void Validate()
        {
            // After this check, Product is never null.
            if (Product == null)
            {
                Product = new ProductConfigSection();
            }

            // Trims spaces and removes every trailing slash; for example, " api.host/v3// "
            // becomes "api.host/v3". A null address stays null.
            ApiBaseUrl = ApiBaseUrl?.Trim().TrimEnd('/');
        }
    }
}
