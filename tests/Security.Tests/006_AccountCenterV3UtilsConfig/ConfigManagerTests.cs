/*
 * Exercises the static ConfigManager, ConfigFileLoader and ThemeFileManager by writing config
 * files into a fresh temporary folder, loading or reloading them, and checking the values, the
 * source recorded for each product property, and the theme files written beside the config. The
 * constructor gives each test object its own folder. Dispose clears any runtime product override,
 * reloads the shipped config and deletes the folder, so the next test in the collection starts
 * from the shipped state. The tests rely on Reload rereading the path given to the last
 * LoadConfig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AccountCenterV3.Utils;
using AccountCenterV3.Utils.Config;
using Xunit;

namespace Security.Tests.AccountCenterV3UtilsConfig
{
    /// <summary>
    /// ConfigManager is static; these tests share it, run one after another, and leave the
    /// shipped config loaded.
    /// </summary>
    [Collection("ConfigManager")]
    public class ConfigManagerTests : IDisposable
    {
        /// <summary>
        /// Minimal config: ActiveEnvironment 0 reads back as EnvironmentType.Test, and ApiBaseUrl
        /// is expected back without its trailing slash.
        /// </summary>
        private const string Json = "{\"ActiveEnvironment\":0,\"ApiBaseUrl\":\"http://127.0.0.1:8080/\",\"ClientId\":\"cid\","
            + "\"ProductPid\":7,\"Product\":{\"ProductName\":\"FileName\",\"BrandName\":\"FileBrand\",\"ProductType\":5}}";

        /// <summary>
        /// The shipped config is looked up beside the assembly that defines ConfigManager.
        /// </summary>
        private static readonly string ShippedPath = Path.Combine(Path.GetDirectoryName(typeof(ConfigManager).Assembly.Location), "account_center_config.json");

        /// <summary>
        /// A GUID in "N" format (no hyphens) makes each test object's folder unique, so repeated
        /// runs never share files.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "acv3-" + Guid.NewGuid().ToString("N"));
        private readonly string _path;

        public ConfigManagerTests()
        {
            Directory.CreateDirectory(_directory);
            _path = Path.Combine(_directory, "account_center_config.json");
        }

        public void Dispose()
        {
            // The override is cleared before reloading so that a runtime product section set by a
            // test does not stay merged over the shipped values.
            ConfigManager.SetRuntimeProductConfig(null);
            ConfigManager.LoadConfig(ShippedPath);
            // The recursive delete also removes anything else written under the folder, such as
            // theme files.
            Directory.Delete(_directory, true);
        }

        [Fact]
        public void ShippedConfigPointsAtTheLocalAccountServer()
        {
            ConfigManager.LoadConfig(ShippedPath);

            Assert.Equal("http://127.0.0.1:8080", ConfigManager.Instance.ApiBaseUrl);
            Assert.True(ConfigManager.Instance.Product.BrandId > 0);
            // The top-level ProductPid and the product section's Pid are expected to hold the same
            // number after loading.
            Assert.Equal(ConfigManager.Instance.ProductPid, ConfigManager.Instance.Product.Pid);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LoadsPlainAndEncryptedFiles(bool encrypted)
        {
            // The theory runs once with the JSON as is and once passed through EncryptConfig, so
            // LoadConfig must detect and decrypt the config cipher by itself and give identical
            // values either way.
            File.WriteAllText(_path, encrypted ? SecurityUtils.EncryptConfig(Json) : Json);

            ConfigManager.LoadConfig(_path);

            var config = ConfigManager.Instance;
            Assert.Equal(EnvironmentType.Test, config.ActiveEnvironment);
            Assert.Equal("http://127.0.0.1:8080", config.ApiBaseUrl);
            Assert.Equal("cid", config.ClientId);
            Assert.Equal(7, config.ProductPid);
            Assert.Equal("FileBrand", config.Product.BrandName);
            // An undefined product type from the file is migrated to Single.
            Assert.Equal(ProductType.Single, config.Product.ProductType);
            // Values read from the file are reported as ConfigSource.File, looked up by property
            // name.
            Assert.Equal(ConfigSource.File, ConfigManager.GetProductConfigSource("BrandName"));
            // LogoPath is not in the JSON, yet it resolves to logo.ico in the loaded file's own
            // folder, so relative paths resolve against the config directory.
            Assert.Equal(Path.Combine(_directory, "logo.ico"), ConfigManager.ResolveConfigRelativePath(config.Product.LogoPath));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("{\"a\":1}")]
        [InlineData("{\"ApiBaseUrl\": ")]
        [InlineData("not json and not encrypted")]
        public void MissingShortMalformedOrUndecryptableFileGivesDefaults(string content)
        {
            // A valid file is loaded first, so the test shows Reload replacing good values with
            // defaults rather than keeping the last ones.
            File.WriteAllText(_path, Json);
            ConfigManager.LoadConfig(_path);
            // null stands for a deleted file; the other cases are an object without known keys,
            // truncated JSON, and text that is neither JSON nor decryptable.
            if (content == null)
                File.Delete(_path);
            else
                File.WriteAllText(_path, content);

            ConfigManager.Reload();

            var config = ConfigManager.Instance;
            Assert.Equal(EnvironmentType.Production, config.ActiveEnvironment);
            Assert.Null(config.ApiBaseUrl);
            Assert.Equal("Peldabex", config.Product.BrandName);
            Assert.Equal(ConfigSource.Default, ConfigManager.GetProductConfigSource("BrandName"));
        }

        [Fact]
        public void RuntimeProductOverrideIsMergedOverTheFile()
        {
            File.WriteAllText(_path, Json);
            ConfigManager.LoadConfig(_path);

            // Two overrides are applied in turn. The second sets only BrandId; properties it
            // leaves unset keep the first override's values, and those that neither override sets
            // keep the file's values.
            ConfigManager.ApplyRuntimeProductOverride(new ProductConfigSection { ProductName = "Runtime", Pid = 42, SubPids = new List<int> { 43 } });
            ConfigManager.ApplyRuntimeProductOverride(new ProductConfigSection { BrandId = 9 });

            var product = ConfigManager.Instance.Product;
            Assert.Equal("Runtime", product.ProductName);
            Assert.Equal(9, product.BrandId);
            Assert.Equal(42, product.Pid);
            Assert.Equal(new[] { 43 }, product.SubPids);
            Assert.Equal("FileBrand", product.BrandName);
            Assert.Equal(ConfigSource.Runtime, ConfigManager.GetProductConfigSource("ProductName"));
            Assert.Equal(ConfigSource.File, ConfigManager.GetProductConfigSource("BrandName"));
            // After a successful file load, a property set by neither the file nor an override is
            // NotSet, whereas after a failed load the sources read Default.
            Assert.Equal(ConfigSource.NotSet, ConfigManager.GetProductConfigSource("Version"));
        }

        [Fact]
        public void ThemesAreSavedAndLoadedBack()
        {
            File.WriteAllText(_path, Json);
            ConfigManager.LoadConfig(_path);
            // ThemeFileManager is given the main config path; it writes theme files into
            // ThemesDirectoryPath and rewrites the main file.
            var manager = new ThemeFileManager(_path);
            var config = ConfigManager.Instance.Clone();
            var blue = new ThemeConfig { ThemeName = "Blue Sky", UiCustomization = new UiCustomizationConfig { PrimaryColor = "#0000FF" } };
            config.ActiveTheme = "blue-sky";

            manager.SaveThemes(config, new[] { blue, new ThemeConfig { ThemeName = "dark" } });

            // The theme named "Blue Sky" is saved as blue-sky-theme.json, and its name reads back
            // as blue-sky after loading.
            Assert.True(File.Exists(Path.Combine(manager.ThemesDirectoryPath, "blue-sky-theme.json")));
            // The main config was plain JSON, so it is rewritten as plain JSON.
            Assert.StartsWith("{", File.ReadAllText(_path));
            ConfigManager.Reload();
            var reloaded = ConfigManager.Instance;
            Assert.Equal("blue-sky", reloaded.ActiveTheme);
            // Themes come back in the order blue-sky, dark, and CurrentUiConfig takes its
            // PrimaryColor from the active theme.
            Assert.Equal(new[] { "blue-sky", "dark" }, manager.LoadThemes(reloaded).Select(t => t.ThemeName));
            Assert.Equal("#0000FF", reloaded.CurrentUiConfig.PrimaryColor);
        }

        [Fact]
        public void AFileThatIsNotThereLoadsAsNull()
        {
            // Load returns null for an absent path rather than throwing.
            Assert.Null(ConfigFileLoader.Load<AccountCenterConfig>(Path.Combine(_directory, "missing.json")));
        }

        [Fact]
        public void ThemesNamedWithAndWithoutTheSuffixKeepTheirOwnFilesUnderARelativeConfigPath()
        {
            // A relative folder name checks how the manager handles a config path that is not
            // rooted.
            var folder = "acv3-" + Guid.NewGuid().ToString("N");
            var manager = new ThemeFileManager(Path.Combine(folder, "account_center_config.json"));
            var config = new AccountCenterConfig();
            try
            {
                manager.SaveThemes(config, new[]
                {
                    new ThemeConfig { ThemeName = "ocean", UiCustomization = new UiCustomizationConfig { PrimaryColor = "#000001" } },
                    new ThemeConfig { ThemeName = "ocean-theme", UiCustomization = new UiCustomizationConfig { PrimaryColor = "#000002" } }
                });

                var themes = manager.LoadThemes(config);
                // The two colours read back in order show that "ocean" and "ocean-theme" did not
                // end up overwriting one file.
                Assert.Equal(new[] { "#000001", "#000002" }, themes.Select(t => t.UiCustomization.PrimaryColor));
                // AvailableThemes maps a theme name to its file path, and that path stays relative
                // when the config path is relative.
                Assert.False(Path.IsPathRooted(config.AvailableThemes["ocean"]));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
