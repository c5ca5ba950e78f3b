using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AccountCenterV3.Models;
using AccountCenterV3.Services;
using AccountCenterV3.Services.Helpers;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Services.Models;
using AccountCenterV3.Services.Services;
using AccountCenterV3.Utils;
using Xunit;

namespace Security.Tests.AccountCenterV3Services
{
    /// <summary>
    /// What AccountCenterManager.Init starts (the silent sign-in and its device registration), the
    /// registry cache it rests on, sub-product permissions and entitlements, and the host events.
    /// </summary>
    [Collection("ConfigManager")]
    public class SessionJobsTests : StandInTestBase
    {
        /// <summary>
        /// Holds every login state the singleton raises during one test; LastResult reads the final
        /// entry, so a run that raised no event would make Last() throw on the empty list.
        /// </summary>
        private readonly List<LoginStateChangedEventArgs> _loginStates = new List<LoginStateChangedEventArgs>();

        public SessionJobsTests()
        {
            // xUnit builds a new instance for each test, so each instance attaches once here and
            // detaches in Dispose; otherwise handlers from earlier instances would stay attached
            // to the shared manager.
            AccountCenterManager.Instance.OnLoginStateChanged += OnLoginStateChanged;
        }

        private void OnLoginStateChanged(object sender, LoginStateChangedEventArgs e) => _loginStates.Add(e);

        /// <summary>
        /// Only the latest event is read because a test may run Init twice; the sign-out test
        /// expects EMAI_LINVALID after its first run and NO_VALID_ACCOUNT after its second.
        /// </summary>
        private RegisterResultCode LastResult => _loginStates.Last().ResultCode;

        [Fact]
        public async Task Silent_sign_in_from_the_token_cache()
        {
            await CacheSignedInTokenAsync();

            Assert.True(await InitManagerAsync());
            Assert.Equal(RegisterResultCode.REGISTER_RESULT_SUCCESS, LastResult);
            Assert.True(AccountCenterManager.Instance.IsLoggedIn());
            Assert.Equal(Email, AccountCenterManager.Instance.GetUserEntitlements().UserInfo.Email);
        }

        [Fact]
        public async Task Silent_sign_in_from_the_remembered_credentials_when_the_token_is_refused()
        {
            // The token has not expired by the clock, so the cache treats it as fresh, but the
            // server refuses it; only the remembered email and password can let the sign-in
            // succeed.
            await Cache.WriteTokenCacheAsync(new TokenCacheData
            {
                AccessToken = "revoked", ExpiresIn = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600, Username = Email, PasswordOrRegCode = Password
            });

            Assert.True(await InitManagerAsync());
            // After the fallback login the cache must hold a new token, and fetching user info
            // with it shows the server accepts that token for this email.
            var cached = await Cache.ReadTokenCacheFreshAsync();
            Assert.NotEqual("revoked", cached.AccessToken);
            Assert.Equal(Email, (await NewAccountService().GetUserInfoAsync(cached.AccessToken)).Email);
            Assert.Equal(RegisterResultCode.REGISTER_RESULT_SUCCESS, LastResult);
        }

        [Fact]
        public async Task Silent_sign_in_without_a_usable_account_signs_the_host_out()
        {
            await Cache.WriteTokenCacheAsync(new TokenCacheData { Username = Email, PasswordOrRegCode = "Wrong1234" });

            Assert.False(await InitManagerAsync());
            Assert.Equal(RegisterResultCode.REGISTER_RESULT_EMAI_LINVALID, LastResult);
            Assert.Null(await Cache.ReadTokenCacheFreshAsync());
            // The refused login above emptied the cache, so this second Init has nothing to try
            // and reports no valid account instead of retrying the refused login.
            Assert.False(await InitManagerAsync());
            Assert.Equal(RegisterResultCode.REGISTER_RESULT_NO_VALID_ACCOUNT, LastResult);
            Assert.False(AccountCenterManager.Instance.IsLoggedIn());
        }

        [Theory]
        [InlineData("GET /api/v1/account/info", true)]
        [InlineData("POST /api/v1/account/login", false)]
        public async Task A_silent_sign_in_cancelled_midway_ends_in_cancellation_and_reports_nothing(string cancelledRequest, bool cachedToken)
        {
            // Init runs first so the manager holds this config and these options; its own sign-in
            // is awaited and its cache cleared, so the service built below starts from a known
            // state. The host account is given only in the case without a cached token, the case
            // whose cancelled request is the login POST.
            AccountCenterManager.Instance.Init(new AccountCenterInitializationOptions
            {
                ConfigPath = ConfigPath, Logger = new NullLogger(), RequestExternalAccountInfo = cachedToken ? null : new HostAccount()
            });
            await AccountCenterManager.Instance.SilentLoginTask;
            await Cache.ClearTokenCacheAsync();
            if (cachedToken)
            {
                await CacheSignedInTokenAsync();
            }
            // Drops the events from the Init above, so the final Assert.Empty sees only what the
            // cancelled run raised.
            _loginStates.Clear();

            using (var cancellation = new CancellationTokenSource())
            {
                // Requests arrive as "METHOD path" strings; cancelling the token when the named
                // one arrives stops the sign-in in the middle of that exchange.
                Server.RequestReceived = request => { if (request == cancelledRequest) cancellation.Cancel(); };
                var silentLogin = new SilentLoginService(new LocalCacheService(), NewAccountService());
                // ThrowsAnyAsync also accepts subclasses such as TaskCanceledException.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => silentLogin.ExecuteSilentLoginAsync(cancellation.Token));
            }
            Assert.Empty(_loginStates);
        }

        [Fact]
        public async Task Shared_sign_in_polling_goes_on_after_a_sign_in_that_timed_out()
        {
            WriteConfig(0, "\"ProductType\":\"File\"");
            var attempted = new TaskCompletionSource<bool>();
            // The sign-in delegate records that it ran and then throws TaskCanceledException,
            // which is what an HttpClient timeout throws, so the test shows the loop outlives a
            // timed-out sign-in.
            var coordinator = new AccountSharedLoginStateCoordinator(new AccountSessionCoordinator(), () => new NullLogger(), () => null,
                token => { attempted.TrySetResult(true); throw new TaskCanceledException(); }, (code, user, reason) => { });

            using (var stop = new CancellationTokenSource())
            {
                // The first poll runs while the cache holds no token; the loop started next sees
                // the token written after it.
                await coordinator.PollOnceAsync(stop.Token);
                var polling = coordinator.PollLoopAsync(stop.Token);
                await CacheSignedInTokenAsync();
                // Waits up to 15 seconds; Assert.Same passes only if the sign-in attempt finished
                // before the delay.
                Assert.Same(attempted.Task, await Task.WhenAny(attempted.Task, Task.Delay(15000)));
                // Gives the loop one more second: had the throw from the attempt ended polling,
                // the loop task would finish first and fail this check.
                Assert.NotSame(polling, await Task.WhenAny(polling, Task.Delay(1000)));
                stop.Cancel();
                // Awaiting would rethrow any fault, so the loop must end quietly once cancelled.
                await polling;
            }
        }

        [Fact]
        public async Task Device_registration_at_the_pc_limit_clears_the_cache_and_signals_the_other_products()
        {
            // With the permission granted, the sign-in reaches device registration, which the
            // limits set next refuse.
            Server.GrantPermission(Email, Pid, 0);
            Server.SetLimits(Email, 0, -1);
            await CacheSignedInTokenAsync();

            Assert.False(await InitManagerAsync());
            Assert.Null(await Cache.ReadTokenCacheFreshAsync());
            // Other products read this shared value, so the written reason is what tells them
            // about this sign-out.
            Assert.Equal("PcLimitExceeded", await Cache.ReadSharedLogoutSignalAsync());
            Assert.Equal(RegisterResultCode.REGISTER_RESULT_PC_LIMITED, LastResult);
        }

        [Fact]
        public async Task Token_cache_is_kept_encrypted_and_not_read_once_expired()
        {
            // Sixty seconds ahead, so the entry is still fresh for the read below.
            await Cache.WriteTokenCacheAsync(new TokenCacheData { AccessToken = "token-1", ExpiresIn = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 60 });
            // Reads the stored value under the brand name from the base config, to show the token
            // text does not appear in it as written.
            var raw = (string)RegistryHelper.ReadRegistryValue("CacheData", null, @"HKEY_CURRENT_USER\SOFTWARE\SecurityTestsBrand\AccountV3");
            Assert.Equal("token-1", (await Cache.ReadTokenCacheFreshAsync()).AccessToken);
            Assert.DoesNotContain("token-1", raw);

            // Expiry sixty seconds in the past makes the fresh read return null rather than the
            // stale token.
            await Cache.WriteTokenCacheAsync(new TokenCacheData { AccessToken = "token-2", ExpiresIn = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60 });
            Assert.Null(await Cache.ReadTokenCacheFreshAsync());
        }

        [Fact]
        public async Task Remembered_password_is_read_back_and_forgotten()
        {
            await Cache.SaveRememberedPasswordAsync(Email, Password);
            var remembered = await Cache.GetRememberedPasswordAsync();
            await Cache.ClearRememberedPasswordAsync();

            // Tuple equality compares item by item, so both the email and the password must come
            // back unchanged.
            Assert.Equal(Tuple.Create(Email, Password), remembered);
            Assert.Null(await Cache.GetRememberedPasswordAsync());
        }

        [Fact]
        public async Task A_new_sign_in_blanks_the_shared_logout_signal()
        {
            await Cache.WriteSharedLogoutSignalAsync("RegistrationCodeExpired");
            Assert.Equal("RegistrationCodeExpired", await Cache.ReadSharedLogoutSignalAsync());

            // The helper only writes the token cache, so that write is what resets the signal, to
            // an empty string rather than removing it.
            await CacheSignedInTokenAsync();

            Assert.Equal(string.Empty, await Cache.ReadSharedLogoutSignalAsync());
        }

        [Fact]
        public async Task Sub_product_permissions_and_entitlements_are_unpaid_until_granted()
        {
            await CacheSignedInTokenAsync();
            // Ties en-US to the main Pid and one sub-product "Sub" to SubPid with an entitlement
            // code, so each query below yields exactly one item.
            var mapping = new ProductInfoMappingConfiguration();
            mapping.MainProduct.GoodsIdLists["en-US"] = new LanguageGoodsMapping { Pid = Pid };
            mapping.SubProducts["Sub"] = new SubProductInfoMapping { EntitlementProductCode = "sub-code" };
            mapping.SubProducts["Sub"].Languages["en-US"] = new SubProductInfoMapping.LanguageInfoMapping { Pid = SubPid };
            Assert.True(await InitManagerAsync(mapping));
            var manager = AccountCenterManager.Instance;

            var unpaid = (await manager.QuerySubProductPermissionsAsync()).Items.Single();
            var unpaidEntitlement = (await manager.QuerySubProductEntitlementsAsync()).Items.Single();
            // Expiry 0 is the never-expiring case of IsPermissionValid, so both grants count as
            // valid from now on.
            Server.GrantPermission(Email, SubPid, 0);
            Server.GrantEntitlement(Email, Pid, "sub-code", 0);
            var paid = (await manager.QuerySubProductPermissionsAsync()).Items.Single();
            var paidEntitlement = (await manager.QuerySubProductEntitlementsAsync()).Items.Single();

            // Succeeded with an empty list tells "queried fine, nothing owned" apart from a failed
            // query.
            Assert.Equal(SubProductPermissionsItemStatus.Succeeded, unpaid.Status);
            Assert.Empty(unpaid.Permissions);
            // NotEqual(true) accepts both false and null, so an unknown entitlement also counts as
            // unpaid.
            Assert.NotEqual(true, unpaidEntitlement.HasValidEntitlement);
            Assert.Equal(SubPid, paid.Permissions.Single().UnitId);
            Assert.True(AccountCenterManager.IsPermissionValid(paid.Permissions.Single()));
            Assert.True(paidEntitlement.HasValidEntitlement);
        }

        [Fact]
        public async Task A_mapped_language_without_goods_ids_still_gives_the_main_product_pid()
        {
            var mapping = new ProductInfoMappingConfiguration();
            mapping.MainProduct.GoodsIdLists["en-US"] = new LanguageGoodsMapping { Pid = Pid, GoodsIds = null };

            // The sign-in result is not checked; the Pid is expected from the mapping whatever the
            // sign-in does.
            await InitManagerAsync(mapping);

            Assert.Equal(Pid, AccountCenterManager.Instance.GetMainProductPid());
            // A null GoodsIds list must come back as an empty collection, neither null nor an
            // exception.
            Assert.Empty(AccountCenterManager.Instance.ProductInfoResolver.GetMainProductGoodsIds(AccountCenterManager.Instance.GetCurrentCultureInfo()));
        }

        [Fact]
        public async Task Ga_events_and_external_link_requests_reach_the_host()
        {
            var gaEvents = new List<GaNotifyEventArgs>();
            ExternalLinkRequestEventArgs link = null;
            // Kept in variables so the same delegate instances can be removed in finally; the
            // singleton would otherwise keep them for later tests.
            EventHandler<GaNotifyEventArgs> onGa = (sender, e) => gaEvents.Add(e);
            EventHandler<ExternalLinkRequestEventArgs> onLink = (sender, e) => link = e;
            var manager = AccountCenterManager.Instance;
            manager.OnGaNotify += onGa;
            manager.OnExternalLinkRequest += onLink;
            try
            {
                // No token is cached, so the automatic sign-in fails and its GA event carries the
                // Fail label checked below.
                await InitManagerAsync();
                manager.NotifyExternalLinkRequest("privacy_link", "https://example.com/privacy", "p", "RegisterView.Privacy");
            }
            finally
            {
                manager.OnGaNotify -= onGa;
                manager.OnExternalLinkRequest -= onLink;
            }

            var result = gaEvents.Single(e => e.Action == "Result_AutoLogin");
            Assert.Equal("AccountV3_UserLogin", result.Category);
            Assert.Equal("Fail", result.Labels["Label1"]);
            Assert.Equal("privacy_link", link.DccKey);
            Assert.Equal("https://example.com/privacy", link.DefaultUrl);
        }

        /// <summary>The host's own account, which the silent sign-in tries when the cache has none.</summary>
        private sealed class HostAccount : IRequestExternalAccountInfo
        {
            /// <summary>
            /// Always hands over the test account's credentials, so the sign-in can log in with no
            /// cached token.
            /// </summary>
            public ExternalAccountInfo RequestAccountInfo() => new ExternalAccountInfo { Email = Email, PasswordOrRegCode = Password };

            public ExternalAccountInfo RequestLicenseKey(string email, string passwordOrRegCode) => null;
        }

        public override void Dispose()
        {
            // Detached before the base Dispose clears the registry and reloads the shipped config.
            AccountCenterManager.Instance.OnLoginStateChanged -= OnLoginStateChanged;
            base.Dispose();
        }
    }
}
