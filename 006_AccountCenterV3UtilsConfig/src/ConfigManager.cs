/*
 * Holds the account center configuration as a process-wide cache built from up to three layers: a
 * default config, an optional JSON file and a runtime product override. LoadConfig reads the file
 * under _lock and keeps two things from it: a raw product snapshot used for source tracking, and a
 * migrated, validated config. RebuildCurrentConfig then clones the file layer, or the default
 * layer when there is none, and merges the runtime product section onto it. The runtime setters
 * change only the runtime layer and then rebuild. The source queries report, per product field,
 * which layer supplied the value. Every change to the static fields happens under _lock.
 */
using AccountCenterV3.Utils.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace AccountCenterV3.Utils.Config
{
    /// <summary>
    /// 配置管理器 - 负责加载和访问配置 (内存缓存 + 文件自动加载)
    /// </summary>
    public static class ConfigManager
    {
        /// <summary>
        /// Guards every read-modify-write of the layer fields below; Instance takes it only while
        /// the cache is still empty.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Merged result handed out by Instance; RebuildCurrentConfig replaces it as a whole and it
        /// is not edited in place here.
        /// </summary>
        private static AccountCenterConfig _currentConfig;
        private static AccountCenterConfig _defaultConfig;
        /// <summary>
        /// Stays null when the file is missing, unreadable or fails to parse; the default layer
        /// then stands in for it.
        /// </summary>
        private static AccountCenterConfig _fileConfig;

        private const string ConfigFileName = "account_center_config.json";
        private static string _currentConfigPath;
        /// <summary>
        /// Product section of the file as deserialized without migration or validation; used only
        /// to tell which product fields the file itself set.
        /// </summary>
        private static ProductConfigSection _fileSourceProductConfig;
        /// <summary>
        /// Runtime layer merged on top of the file or default product section; LoadConfig does not
        /// clear it, so it survives reloads.
        /// </summary>
        private static ProductConfigSection _runtimeProductConfig;
        /// <summary>
        /// Stored only for GetRuntimeMainProductPid; it takes no part in building _currentConfig.
        /// </summary>
        private static int? _runtimeMainProductPid;
        /// <summary>
        /// Field names reported by GetAllProductConfigSources; each one must match a case in
        /// ResolveProductConfigSource, or that call throws.
        /// </summary>
        private static readonly string[] ProductSourceFields =
        {
            "ProductName",
            "LogoPath",
            "LoginHelperImagePath",
            "BrandId",
            "BrandName",
            "ProductType",
            "Version",
            "FeaturesList",
            "CreditsList",
            "PrivilegeDisplay",
            "PrivilegeDisplay.ShowExpiryDate",
            "PrivilegeDisplay.ShowPcLimit",
            "PrivilegeDisplay.ShowDeviceLimit",
            "PrivilegeDisplay.ShowTimesLimit",
            "PrivilegeDisplay.ShowSubscriptionTab"
        };

        /// <summary>
        /// 获取当前配置实例 (从内存缓存读取)
        /// </summary>
        public static AccountCenterConfig Instance
        {
            get
            {
                // Double-checked: the unlocked test skips the lock once a config exists, and the
                // second test inside the lock stops two threads from both loading.
                if (_currentConfig == null)
                {
                    lock (_lock)
                    {
                        // LoadConfig takes _lock again; Monitor locks are reentrant, so this
                        // nested acquisition on the same thread does not block.
                        if (_currentConfig == null)
                        {
                            // 懒加载 - 如果配置未加载,则自动加载
                            LoadConfig();
                        }
                    }
                }
                return _currentConfig;
            }
        }

        /// <summary>
        /// 当前配置文件路径
        /// </summary>
        public static string CurrentConfigPath
        {
            get { return _currentConfigPath; }
        }

        /// <summary>
        /// 从文件加载配置 - 将文件内容读取到全局变量中
        /// </summary>
        /// <param name="customPath">自定义配置文件路径,如果为空则使用默认路径</param>
        public static void LoadConfig(string customPath = null)
        {
            lock (_lock)
            {
                var configPath = DetermineConfigPath(customPath);
                // The path is recorded even when the file does not exist, so Reload and
                // ResolveConfigRelativePath keep using it.
                _currentConfigPath = configPath;
                // A fresh default layer is built on every load and normalized the same way as file
                // configs.
                _defaultConfig = CreateDefaultConfig();
                MigrateLegacyProductConfig(_defaultConfig);
                // Both file layers are cleared before reading, so a missing or unreadable file
                // falls back to defaults instead of keeping the previous file's values.
                _fileConfig = null;
                _fileSourceProductConfig = null;
                
                if (File.Exists(configPath))
                {
                    try
                    {
                        var json = ConfigFileLoader.ReadJsonContent(configPath);
                        if (json != null)
                        {
                            // The raw snapshot is taken separately from DeserializeAndMigrate, so
                            // source queries see the fields the file actually contained rather
                            // than values produced by migration.
                            _fileSourceProductConfig = ExtractProductSourceSnapshot(json);
                            _fileConfig = DeserializeAndMigrate(json);
                        }
                    }
                    catch (JsonReaderException)
                    {
                        // JSON 格式错误时使用默认配置
                    }
                    catch (System.Security.Cryptography.CryptographicException)
                    {
                        // 配置解密失败时使用默认配置
                    }
                    catch (Exception)
                    {
                        // 其他错误时使用默认配置
                    }
                }
                // Runs on every path, including a missing or failed file, so the cache is rebuilt
                // from whatever layers are now present.
                RebuildCurrentConfig();
            }
        }

        /// <summary>
        /// 重新加载当前配置文件
        /// </summary>
        public static void Reload()
        {
            // Reuses the recorded path, including a custom one; before any load, the whitespace
            // check passes null, which selects the default path.
            LoadConfig(string.IsNullOrWhiteSpace(_currentConfigPath) ? null : _currentConfigPath);
        }

        /// <summary>
        /// 查询指定产品字段当前命中的配置来源
        /// </summary>
        public static ConfigSource GetProductConfigSource(string fieldName)
        {
            // ResolveProductConfigSource matches names case-sensitively; an unknown non-empty name
            // throws there instead.
            if (string.IsNullOrWhiteSpace(fieldName))
            {
                throw new ArgumentException("Field name cannot be empty.", "fieldName");
            }

            lock (_lock)
            {
                EnsureLayersInitialized();
                return ResolveProductConfigSource(fieldName);
            }
        }

        /// <summary>
        /// 查询当前产品配置各字段的来源映射
        /// </summary>
        public static Dictionary<string, ConfigSource> GetAllProductConfigSources()
        {
            lock (_lock)
            {
                EnsureLayersInitialized();
                // Lookups in the returned dictionary ignore case, although the keys are the
                // ProductSourceFields names exactly as written.
                var result = new Dictionary<string, ConfigSource>(StringComparer.OrdinalIgnoreCase);
                foreach (var fieldName in ProductSourceFields)
                {
                    result[fieldName] = ResolveProductConfigSource(fieldName);
                }
                return result;
            }
        }

        /// <summary>
        /// 将配置文件相对路径解析为绝对路径
        /// </summary>
        public static string ResolveConfigRelativePath(string relativeOrAbsolutePath)
        {
            // Null, empty and whitespace values are returned unchanged, and so are rooted paths.
            if (string.IsNullOrWhiteSpace(relativeOrAbsolutePath))
            {
                return relativeOrAbsolutePath;
            }

            if (Path.IsPathRooted(relativeOrAbsolutePath))
            {
                return relativeOrAbsolutePath;
            }

            // Relative paths resolve against the directory of the last loaded config file, so
            // logo.png in a custom config resolves to a file beside that config; before any load,
            // the application base directory is used.
            var baseDir = !string.IsNullOrWhiteSpace(_currentConfigPath)
                ? Path.GetDirectoryName(_currentConfigPath)
                : AppDomain.CurrentDomain.BaseDirectory;

            // Path.GetDirectoryName can return null or empty, for example for a root path, so the
            // base directory is the fallback here too.
            if (string.IsNullOrWhiteSpace(baseDir))
            {
                baseDir = AppDomain.CurrentDomain.BaseDirectory;
            }

            // GetFullPath collapses segments such as ..\ into a normalized absolute path.
            return Path.GetFullPath(Path.Combine(baseDir, relativeOrAbsolutePath));
        }

        internal static void SetRuntimeProductConfig(ProductConfigSection runtimeProduct)
        {
            lock (_lock)
            {
                EnsureLayersInitialized();
                // Replaces the whole runtime layer with a private copy, so later edits to the
                // caller's object have no effect; null removes the layer, and the rebuild then
                // shows the file or default product again.
                _runtimeProductConfig = runtimeProduct == null ? null : runtimeProduct.Clone();
                RebuildCurrentConfig();
            }
        }

        /// <summary>
        /// 设置当前运行态主产品 PID；为空或非正数时清除该覆盖值。
        /// </summary>
        public static void SetRuntimeMainProductPid(int? pid)
        {
            lock (_lock)
            {
                // Example: 0 or -3 become null, which clears the override; 5 is kept as given.
                _runtimeMainProductPid = pid.HasValue && pid.Value > 0 ? pid : (int?)null;
            }
        }

        /// <summary>
        /// 获取当前运行态 PID 覆盖值。
        /// </summary>
        public static int? GetRuntimeMainProductPid()
        {
            lock (_lock)
            {
                return _runtimeMainProductPid;
            }
        }

        internal static void ApplyRuntimeProductOverride(ProductConfigSection runtimeProduct)
        {
            // A null override is ignored here rather than clearing the layer.
            if (runtimeProduct == null)
            {
                return;
            }

            lock (_lock)
            {
                EnsureLayersInitialized();
                // Unlike SetRuntimeProductConfig, this layers the new values onto the existing
                // runtime layer; only fields whose Has flag is set in runtimeProduct change, so
                // repeated calls accumulate.
                _runtimeProductConfig = MergeProductConfig(_runtimeProductConfig, runtimeProduct);
                RebuildCurrentConfig();
            }
        }

        internal static ProductConfigSection GetRuntimeProductConfigSnapshot()
        {
            lock (_lock)
            {
                EnsureLayersInitialized();
                // Returns a copy, so callers cannot change the runtime layer without going through
                // the setters.
                return _runtimeProductConfig == null ? null : _runtimeProductConfig.Clone();
            }
        }

        /// <summary>
        /// 确定配置文件路径
        /// </summary>
        private static string DetermineConfigPath(string customPath)
        {
            if (string.IsNullOrEmpty(customPath))
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigFileName);
            }
            return customPath;
        }

        /// <summary>
        /// 创建默认配置
        /// </summary>
        private static AccountCenterConfig CreateDefaultConfig()
        {
            // Only the environment is set explicitly; every other setting keeps the initial values
            // defined by AccountCenterConfig.
            return new AccountCenterConfig
            {
                ActiveEnvironment = EnvironmentType.Production,
            };
        }

        /// <summary>
        /// Called by the runtime setters and the source queries so they work before any LoadConfig.
        /// </summary>
        private static void EnsureLayersInitialized()
        {
            if (_defaultConfig == null)
            {
                _defaultConfig = CreateDefaultConfig();
                MigrateLegacyProductConfig(_defaultConfig);
            }

            // This rebuild reads no file, and afterwards Instance no longer lazy-loads. Code that
            // needs the file layer must call LoadConfig before using these entry points.
            if (_currentConfig == null)
            {
                RebuildCurrentConfig();
            }
        }

        private static void RebuildCurrentConfig()
        {
            if (_defaultConfig == null)
            {
                _defaultConfig = CreateDefaultConfig();
                MigrateLegacyProductConfig(_defaultConfig);
            }

            // The file layer replaces the default layer as a whole, not field by field; cloning
            // keeps the cached layers untouched by the merge and validation that follow.
            var mergedConfig = (_fileConfig ?? _defaultConfig).Clone();
            // MergeProductConfig also accepts a null runtime layer; it then returns a normalized
            // copy of the base product.
            mergedConfig.Product = MergeProductConfig(mergedConfig.Product, _runtimeProductConfig);
            ValidateAccountCenterConfig(mergedConfig);
            // Published only after merging and validation finish, so a reader of Instance gets
            // either the previous config or the completed new one.
            _currentConfig = mergedConfig;
        }

        private static AccountCenterConfig DeserializeAndMigrate(string json)
        {
            // Passes CreateDefaultConfig and PrepareAccountCenterConfig to ConfigFileLoader as
            // callbacks for building and preparing the result.
            return ConfigFileLoader.Deserialize<AccountCenterConfig>(
                json,
                CreateDefaultConfig,
                PrepareAccountCenterConfig);
        }

        private static ProductConfigSection ExtractProductSourceSnapshot(string json)
        {
            try
            {
                // No factory or prepare callback is given, so the product section is neither
                // migrated nor validated before its Has flags are read.
                var snapshot = ConfigFileLoader.Deserialize<AccountCenterConfig>(json, null, null);
                return snapshot == null || snapshot.Product == null
                    ? null
                    : snapshot.Product.Clone();
            }
            catch (Exception)
            {
                // Any failure only means that no field is reported as coming from the file;
                // LoadConfig still attempts the full deserialize.
                return null;
            }
        }

        private static void PrepareAccountCenterConfig(AccountCenterConfig config)
        {
            // Migration runs before Validate, so validation sees the normalized product type and
            // collections.
            MigrateLegacyProductConfig(config);
            ValidateAccountCenterConfig(config);
        }

        private static void ValidateAccountCenterConfig(AccountCenterConfig config)
        {
            if (config == null)
            {
                return;
            }

            config.Validate();
        }

        private static void MigrateLegacyProductConfig(AccountCenterConfig config)
        {
            if (config == null || config.Product == null)
            {
                return;
            }

            // Order: NormalizeProductConfig first, then an undefined ProductType is reset, then
            // null feature and credit dictionaries become empty ones.
            NormalizeProductConfig(config.Product);
            NormalizeProductTypeCompatibility(config.Product);
            NormalizeProductCollections(config.Product);
        }

        private static void NormalizeProductTypeCompatibility(ProductConfigSection product)
        {
            // Catches numeric values with no named member, for example a ProductType of 99 read
            // from JSON, and resets them to Single.
            if (!Enum.IsDefined(typeof(ProductType), product.ProductType))
            {
                product.ProductType = ProductType.Single;
            }
        }

        private static void NormalizeProductCollections(ProductConfigSection product)
        {
            // Only this migration path fills null dictionaries; MergeProductConfig does not call
            // it, so a runtime override with an explicit null list stays null.
            if (product.FeaturesList == null)
            {
                product.FeaturesList = new Dictionary<string, List<string>>();
            }

            if (product.CreditsList == null)
            {
                product.CreditsList = new Dictionary<string, List<string>>();
            }
        }

        /// <summary>
        /// MergeProductConfig calls this on every merged result; a null product is ignored.
        /// </summary>
        public static void NormalizeProductConfig(ProductConfigSection product)
        {
            if (product == null)
            {
                return;
            }

            MaterializeProductDefaults(product);
            // NormalizePrivilegeDisplay returns early when the section is null.
            NormalizePrivilegeDisplay(product.PrivilegeDisplay);
        }

        internal static ProductConfigSection MergeProductConfig(
            ProductConfigSection current,
            ProductConfigSection overrideProduct)
        {
            // Neither argument is modified: the result starts as a clone of current, or as a blank
            // section when current is null.
            var merged = current == null ? new ProductConfigSection() : current.Clone();
            if (overrideProduct == null)
            {
                NormalizeProductConfig(merged);
                return merged;
            }

            // Each scalar field is copied only when the override's Has flag marks it as set, so an
            // unset field keeps current's value even if the override holds some default value.
            if (overrideProduct.HasProductName)
            {
                merged.ProductName = overrideProduct.ProductName;
            }

            if (overrideProduct.HasLogoPath)
            {
                merged.LogoPath = overrideProduct.LogoPath;
            }

            if (overrideProduct.HasLoginHelperImagePath)
            {
                merged.LoginHelperImagePath = overrideProduct.LoginHelperImagePath;
            }

            if (overrideProduct.HasBrandId)
            {
                merged.BrandId = overrideProduct.BrandId;
            }

            if (overrideProduct.HasBrandName)
            {
                merged.BrandName = overrideProduct.BrandName;
            }

            if (overrideProduct.HasProductType)
            {
                merged.ProductType = overrideProduct.ProductType;
            }

            if (overrideProduct.HasVersion)
            {
                merged.Version = overrideProduct.Version;
            }

            if (overrideProduct.HasPid)
            {
                merged.Pid = overrideProduct.Pid;
            }

            if (overrideProduct.HasComboRole)
            {
                merged.ComboRole = overrideProduct.ComboRole;
            }

            if (overrideProduct.HasSubPids)
            {
                // SubPids and both dictionaries are copied into new collections, so later edits to
                // the override do not leak into the merged result.
                merged.SubPids = new List<int>(overrideProduct.SubPids);
            }

            if (overrideProduct.HasFeaturesList)
            {
                // An explicit null is carried over as null. Otherwise keys become case-insensitive
                // and null value lists become empty lists. Override keys that differ only by case
                // make ToDictionary throw on the duplicate.
                merged.FeaturesList = overrideProduct.FeaturesList == null
                    ? null
                    : overrideProduct.FeaturesList.ToDictionary(
                        pair => pair.Key,
                        pair => pair.Value == null ? new List<string>() : new List<string>(pair.Value),
                        StringComparer.OrdinalIgnoreCase);
            }

            if (overrideProduct.HasCreditsList)
            {
                merged.CreditsList = overrideProduct.CreditsList == null
                    ? null
                    : overrideProduct.CreditsList.ToDictionary(
                        pair => pair.Key,
                        pair => pair.Value == null ? new List<string>() : new List<string>(pair.Value),
                        StringComparer.OrdinalIgnoreCase);
            }

            if (overrideProduct.HasPrivilegeDisplay)
            {
                // Privilege flags merge one at a time. The base is a copy of current's section
                // when it has one, otherwise a new section. Example: current has ShowPcLimit true
                // and the override sets only ShowExpiryDate false; the result has ShowExpiryDate
                // false and ShowPcLimit still true.
                var mergedPrivilegeDisplay = merged.HasPrivilegeDisplay && merged.PrivilegeDisplay != null
                    ? merged.PrivilegeDisplay.Clone()
                    : new PrivilegeDisplayConfig();
                var overridePrivilegeDisplay = overrideProduct.PrivilegeDisplay;

                // A set HasPrivilegeDisplay flag with a null section changes nothing, and merged
                // keeps its own section.
                if (overridePrivilegeDisplay != null)
                {
                    if (overridePrivilegeDisplay.HasShowExpiryDate)
                    {
                        mergedPrivilegeDisplay.ShowExpiryDate = overridePrivilegeDisplay.ShowExpiryDate;
                    }

                    if (overridePrivilegeDisplay.HasShowPcLimit)
                    {
                        mergedPrivilegeDisplay.ShowPcLimit = overridePrivilegeDisplay.ShowPcLimit;
                    }

                    if (overridePrivilegeDisplay.HasShowDeviceLimit)
                    {
                        mergedPrivilegeDisplay.ShowDeviceLimit = overridePrivilegeDisplay.ShowDeviceLimit;
                    }

                    if (overridePrivilegeDisplay.HasShowTimesLimit)
                    {
                        mergedPrivilegeDisplay.ShowTimesLimit = overridePrivilegeDisplay.ShowTimesLimit;
                    }

                    if (overridePrivilegeDisplay.HasShowSubscriptionTab)
                    {
                        mergedPrivilegeDisplay.ShowSubscriptionTab = overridePrivilegeDisplay.ShowSubscriptionTab;
                    }

                    merged.PrivilegeDisplay = mergedPrivilegeDisplay;
                }
            }

            // Both return paths normalize the result before handing it back.
            NormalizeProductConfig(merged);
            return merged;
        }

        private static void MaterializeProductDefaults(ProductConfigSection product)
        {
        }

        private static void NormalizePrivilegeDisplay(PrivilegeDisplayConfig privilegeDisplay)
        {
            if (privilegeDisplay == null)
            {
                return;
            }

            MaterializePrivilegeDisplayDefaults(privilegeDisplay);
        }

        private static ConfigSource ResolveProductConfigSource(string fieldName)
        {
            // Each case checks the runtime layer, then the raw file snapshot; nested
            // PrivilegeDisplay fields also require the parent section to be present and marked as
            // set.
            switch (fieldName)
            {
                case "ProductName":
                    return ResolveSource(_runtimeProductConfig != null && _runtimeProductConfig.HasProductName, _fileSourceProductConfig != null && _fileSourceProductConfig.HasProductName, true);
                case "LogoPath":
                    return ResolveSource(_runtimeProductConfig != null && _runtimeProductConfig.HasLogoPath, _fileSourceProductConfig != null && _fileSourceProductConfig.HasLogoPath, true);
                case "LoginHelperImagePath":
                    return ResolveSource(_runtimeProductConfig != null && _runtimeProductConfig.HasLoginHelperImagePath, _fileSourceProductConfig != null && _fileSourceProductConfig.HasLoginHelperImagePath, true);
                case "BrandId":
                    return ResolveSource(_runtimeProductConfig != null && _runtimeProductConfig.HasBrandId, _fileSourceProductConfig != null && _fileSourceProductConfig.HasBrandId, true);
                case "BrandName":
                    return ResolveSource(_runtimeProductConfig != null && _runtimeProductConfig.HasBrandName, _fileSourceProductConfig != null && _fileSourceProductConfig.HasBrandName, true);
                case "ProductType":
                    return ResolveSource(_runtimeProductConfig != null && _runtimeProductConfig.HasProductType, _fileSourceProductConfig != null && _fileSourceProductConfig.HasProductType, true);
                case "Version":
                    // Version passes false for the default layer, so it reports NotSet when
                    // neither runtime nor file sets it; every other field falls back to Default.
                    return ResolveSource(_runtimeProductConfig != null && _runtimeProductConfig.HasVersion, _fileSourceProductConfig != null && _fileSourceProductConfig.HasVersion, false);
                case "FeaturesList":
                    return ResolveSource(_runtimeProductConfig != null && _runtimeProductConfig.HasFeaturesList, _fileSourceProductConfig != null && _fileSourceProductConfig.HasFeaturesList, true);
                case "CreditsList":
                    return ResolveSource(_runtimeProductConfig != null && _runtimeProductConfig.HasCreditsList, _fileSourceProductConfig != null && _fileSourceProductConfig.HasCreditsList, true);
                case "PrivilegeDisplay":
                    return ResolveSource(_runtimeProductConfig != null && _runtimeProductConfig.HasPrivilegeDisplay, _fileSourceProductConfig != null && _fileSourceProductConfig.HasPrivilegeDisplay, true);
                case "PrivilegeDisplay.ShowExpiryDate":
                    return ResolveSource(_runtimeProductConfig != null && _runtimeProductConfig.HasPrivilegeDisplay && _runtimeProductConfig.PrivilegeDisplay != null && _runtimeProductConfig.PrivilegeDisplay.HasShowExpiryDate, _fileSourceProductConfig != null && _fileSourceProductConfig.HasPrivilegeDisplay && _fileSourceProductConfig.PrivilegeDisplay != null && _fileSourceProductConfig.PrivilegeDisplay.HasShowExpiryDate, true);
                case "PrivilegeDisplay.ShowPcLimit":
                    return ResolveSource(_runtimeProductConfig != null && _runtimeProductConfig.HasPrivilegeDisplay && _runtimeProductConfig.PrivilegeDisplay != null && _runtimeProductConfig.PrivilegeDisplay.HasShowPcLimit, _fileSourceProductConfig != null && _fileSourceProductConfig.HasPrivilegeDisplay && _fileSourceProductConfig.PrivilegeDisplay != null && _fileSourceProductConfig.PrivilegeDisplay.HasShowPcLimit, true);
                case "PrivilegeDisplay.ShowDeviceLimit":
                    return ResolveSource(_runtimeProductConfig != null && _runtimeProductConfig.HasPrivilegeDisplay && _runtimeProductConfig.PrivilegeDisplay != null && _runtimeProductConfig.PrivilegeDisplay.HasShowDeviceLimit, _fileSourceProductConfig != null && _fileSourceProductConfig.HasPrivilegeDisplay && _fileSourceProductConfig.PrivilegeDisplay != null && _fileSourceProductConfig.PrivilegeDisplay.HasShowDeviceLimit, true);
                case "PrivilegeDisplay.ShowTimesLimit":
                    return ResolveSource(_runtimeProductConfig != null && _runtimeProductConfig.HasPrivilegeDisplay && _runtimeProductConfig.PrivilegeDisplay != null && _runtimeProductConfig.PrivilegeDisplay.HasShowTimesLimit, _fileSourceProductConfig != null && _fileSourceProductConfig.HasPrivilegeDisplay && _fileSourceProductConfig.PrivilegeDisplay != null && _fileSourceProductConfig.PrivilegeDisplay.HasShowTimesLimit, true);
                case "PrivilegeDisplay.ShowSubscriptionTab":
                    return ResolveSource(_runtimeProductConfig != null && _runtimeProductConfig.HasPrivilegeDisplay && _runtimeProductConfig.PrivilegeDisplay != null && _runtimeProductConfig.PrivilegeDisplay.HasShowSubscriptionTab, _fileSourceProductConfig != null && _fileSourceProductConfig.HasPrivilegeDisplay && _fileSourceProductConfig.PrivilegeDisplay != null && _fileSourceProductConfig.PrivilegeDisplay.HasShowSubscriptionTab, true);
                default:
                    throw new ArgumentException(string.Format("Unsupported product config field '{0}'.", fieldName), "fieldName");
            }
        }

        private static ConfigSource ResolveSource(bool hasRuntime, bool hasFile, bool hasDefault)
        {
            // Precedence matches RebuildCurrentConfig: runtime first, then file. Example:
            // ProductName with no runtime layer and a file that omits it gives Default.
            if (hasRuntime)
            {
                return ConfigSource.Runtime;
            }

            if (hasFile)
            {
                return ConfigSource.File;
            }

            return hasDefault ? ConfigSource.Default : ConfigSource.NotSet;
        }

        private static bool TryGetMappedPid(
            Dictionary<string, int> languageMappings,
            CultureInfo cultureInfo,
            out int pid)
        {
            pid = 0;
            if (languageMappings == null || languageMappings.Count == 0 || cultureInfo == null)
            {
                return false;
            }

            string matchedCultureName;
            return LanguageMappingHelper.TryGetByCultureOrPrefix(
                languageMappings,
                cultureInfo,
                out matchedCultureName,
                out pid,
                value => value > 0);
        }

        private static void MaterializePrivilegeDisplayDefaults(PrivilegeDisplayConfig privilegeDisplay)
        {
            if (!privilegeDisplay.HasShowExpiryDate)
            {
                privilegeDisplay.ShowExpiryDate = privilegeDisplay.ShowExpiryDate;
            }

            if (!privilegeDisplay.HasShowPcLimit)
            {
                privilegeDisplay.ShowPcLimit = privilegeDisplay.ShowPcLimit;
            }

            if (!privilegeDisplay.HasShowDeviceLimit)
            {
                privilegeDisplay.ShowDeviceLimit = privilegeDisplay.ShowDeviceLimit;
            }

            if (!privilegeDisplay.HasShowTimesLimit)
            {
                privilegeDisplay.ShowTimesLimit = privilegeDisplay.ShowTimesLimit;
            }

            if (!privilegeDisplay.HasShowSubscriptionTab)
            {
                privilegeDisplay.ShowSubscriptionTab = privilegeDisplay.ShowSubscriptionTab;
            }
        }
    }
}
