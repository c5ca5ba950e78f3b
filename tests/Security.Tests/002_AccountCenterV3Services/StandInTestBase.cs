using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AccountCenterV3.Services;
using AccountCenterV3.Services.Clients;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Services.Services;
using AccountCenterV3.Utils.Config;
using AccountServer;

namespace Security.Tests.AccountCenterV3Services
{
    /// <summary>
    /// Starts the account server stand-in on a free port with one account, and points the SDK's
    /// config (ApiBaseUrl, brand, registry key) at it. ConfigManager is static: the tests share the
    /// "ConfigManager" collection and leave the shipped config loaded.
    /// </summary>
    public abstract class StandInTestBase : IDisposable
    {
        protected const string Email = "user@example.com";
        protected const string Password = "Secret123";
        protected const int BrandId = 7;
        protected const int Pid = 7301;
        protected const int SubPid = 7302;

        protected readonly AccountServerStandIn Server = new AccountServerStandIn();
        protected readonly LocalCacheService Cache = new LocalCacheService();
        protected readonly string ConfigPath;
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "acv3-server-" + Guid.NewGuid().ToString("N"));
        private readonly int _port;

        protected StandInTestBase()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server.Start(_port);
            Server.AddAccount(Email, Password, BrandId);
            Directory.CreateDirectory(_directory);
            ConfigPath = Path.Combine(_directory, "account_center_config.json");
            WriteConfig(0, "\"ProductType\":\"Single\"");
            ClearRegistry();
        }

        /// <summary>Writes and loads a config; a productPid above 0 makes Init listen on the pipe.</summary>
        protected void WriteConfig(int productPid, string productMembers)
        {
            File.WriteAllText(ConfigPath, "{\"ActiveEnvironment\":\"Test\",\"ApiBaseUrl\":\"http://127.0.0.1:" + _port + "\",\"ClientId\":\"c\","
                + "\"ClientSecret\":\"s\",\"ProductPid\":" + productPid + ",\"Product\":{\"Pid\":" + productPid + ",\"BrandId\":" + BrandId
                + ",\"BrandName\":\"SecurityTestsBrand\"," + productMembers + "}}");
            ConfigManager.LoadConfig(ConfigPath);
        }

        protected static AccountService NewAccountService() => new AccountService(new ApiClient(), null, new NullLogger());

        /// <summary>Runs the manager's Init as a host does and waits for its silent sign-in.</summary>
        protected async Task<bool> InitManagerAsync(ProductInfoMappingConfiguration mapping = null)
        {
            var manager = AccountCenterManager.Instance;
            manager.Init(new AccountCenterInitializationOptions { ConfigPath = ConfigPath, Logger = new NullLogger(), ProductInfoMapping = mapping });
            return await manager.SilentLoginTask;
        }

        /// <summary>Signs in on the stand-in and keeps the answer in the token cache, as the login window does.</summary>
        protected async Task<string> CacheSignedInTokenAsync()
        {
            var login = await NewAccountService().LoginAsync(Email, Password, Pid);
            await Cache.WriteTokenCacheAsync(new AccountCenterV3.Models.TokenCacheData
            {
                AccessToken = login.Data.AccessToken, ExpiresIn = login.Data.ExpiresIn, Username = Email, UserInfo = login.Data.UserInfo
            });
            return login.Data.AccessToken;
        }

        private void ClearRegistry()
        {
            Cache.ClearTokenCacheAsync().Wait();
            Cache.ClearRememberedPasswordAsync().Wait();
            Cache.ClearSharedLogoutSignalAsync().Wait();
        }

        public virtual void Dispose()
        {
            ClearRegistry();
            Server.Stop();
            ConfigManager.LoadConfig(Path.Combine(Path.GetDirectoryName(typeof(ConfigManager).Assembly.Location), "account_center_config.json"));
            Directory.Delete(_directory, true);
        }
    }
}
