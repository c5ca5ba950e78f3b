/*
 * Runs the register module's account jobs against a local HTTP account server that each test
 * instance starts on a free loopback port. Start points NewRegisterBuyHelper.AccountDomain at that
 * server, moves RegEditHelper.ProductInfoPath to a fresh key under HKCU and routes
 * CommonUrlAction.OnRegisterStateChanged into a blocking queue, so a test can wait for what the
 * host is told. Dispose undoes each of these, so the next test begins with no signed-in user, no
 * saved registration and no handler of this instance. Tests that need a session set the shared
 * LogonViewModel's user through SignInBehindTheLicenceCheck. Jobs that finish later are awaited by
 * Told or polled by WaitFor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using AccountServer;
using CommonRegister;
using CommonRegister.Enums;
using CommonRegister.Helpers;
using CommonRegister.HelpersInternal;
using CommonRegister.Models.HttpJsons;
using CommonRegisterShared.Models.HttpJsons;
using CommonRegister.ViewModels;
using CommonRegister.ViewModels.NewRegister;
using DllWrapper.Register;
using Xunit;

namespace Security.Tests.CommonRegister
{
    /// <summary>
    /// 001's account jobs through NewRegisterBuyHelper and the shared view models of
    /// ViewModelLocator, as the host and the views call them, against the account server stand-in
    /// on 127.0.0.1 (AccountDomain). The licence server refuses every code, so a signed-in account
    /// is written behind that check by the test. LogonViewModel.RegisterDevices and AddUsedTimes
    /// call Dispatcher.Invoke(Action), which Mono's WindowsBase lacks, so Mono cannot compile them:
    /// the device-limit and used-times tests send their requests through the module's transport
    /// (HttpClientHelper) and run the rest of those jobs through NewRegisterBuyHelper.
    /// </summary>
    public class CommonRegisterTests : IDisposable
    {
        /// <summary>
        /// Product id written into ResourceDictionaryHelper.ProductInfo and used when the server
        /// issues sessions and permissions; the account-centre test expects it back as the pid of
        /// the one permission.
        /// </summary>
        private const int Pid = 1001;
        private const string Email = "user@example.com";
        /// <summary>
        /// Shaped as a registration code: six dash-separated groups. The login tests expect the
        /// server to refuse it, which ends in RESULT_FAILED_VERTIFYCODE_ERROR.
        /// </summary>
        private const string Code = "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-1234567";
        private readonly AccountServerStandIn _server = new AccountServerStandIn();
        /// <summary>
        /// Each host notification, a result and its info, is added here by the handler set in
        /// Start. The test can wait for one with a timeout, and can check that no second one
        /// follows.
        /// </summary>
        private readonly BlockingCollection<Tuple<RegisterResult, RegisterInfoModel>> _told = new BlockingCollection<Tuple<RegisterResult, RegisterInfoModel>>();
        /// <summary>
        /// A new GUID for each test instance keeps the registry writes of one test away from
        /// another's; Dispose deletes the whole tree.
        /// </summary>
        private readonly string _path = @"Software\CommonRegisterTests\" + Guid.NewGuid().ToString("N");

        public CommonRegisterTests()
        {
            WpfTypeLoad.Allow();
            Start();
        }

        /// <summary>Apart from the constructor, so that Mono compiles it after the placeholders are there.</summary>
        private void Start()
        {
            // Binding to port 0 lets the system pick a free loopback port. The port is read and
            // the listener stopped at once, so the server can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server.Start(port);
            _server.AddAccount(Email, "Secret123");
            NewRegisterBuyHelper.AccountDomain = "http://127.0.0.1:" + port;
            // Saved registrations and devices go under this test's own key, which Saved reads
            // back.
            RegEditHelper.ProductInfoPath = _path;
            ResourceDictionaryHelper.ProductInfo.ProductID = Pid;
            // Replaces the host callback, so every result the module reports lands in _told.
            CommonUrlAction.OnRegisterStateChanged = (result, info) => _told.Add(Tuple.Create(result, info));
            // The LogonViewModel is shared through ViewModelLocator.Instance, so a user left by an
            // earlier test is cleared here.
            Logon.Model.UserInfo = null;
        }

        public void Dispose()
        {
            // A no-op handler rather than null: later reports from the module go nowhere instead
            // of into the queue of a finished test.
            CommonUrlAction.OnRegisterStateChanged = (result, info) => { };
            Logon.Model.UserInfo = null;
            _server.Stop();
            // false: no exception when the test never created the key.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(_path, false);
        }

        /// <summary>
        /// One instance for the whole process, which is why Start and Dispose both reset its
        /// UserInfo.
        /// </summary>
        private static LogonViewModel Logon => ViewModelLocator.Instance.LogonViewModel;

        /// <summary>
        /// Null when nothing is stored under ReginfoKey at this test's path; tests expect null
        /// after a refused login or a logout.
        /// </summary>
        private string Saved => RegEditHelper.GetRegistryData(_path, RegEditHelper.ReginfoKey);

        /// <summary>The account a successful login would leave, with a session the stand-in knows.</summary>
        private LogonResponseData SignInBehindTheLicenceCheck()
        {
            // The access token is a session the server issued for Email and Pid, so requests sent
            // with it are accepted. RegisterPCID is this machine's UUID, the value AutoLogon
            // compares in the test below.
            var user = new LogonResponseData { uid = "7", email = Email, access_token = _server.CreateSession(Email, Pid), Password = Code, RegisterPCID = ConvertHelper.GetComputerUUID() };
            Logon.Model.UserInfo = user;
            return user;
        }

        private Tuple<RegisterResult, RegisterInfoModel> Told()
        {
            // Waits up to 15 seconds; on timeout the test fails with this message instead of
            // hanging.
            Assert.True(_told.TryTake(out var told, 15000), "the host was not told");
            return told;
        }

        private static void WaitFor(Func<bool> done)
        {
            // Polls every 100 ms for at most 150 rounds, about 15 seconds. The final assert checks
            // once more, so a condition that turns true during the last sleep still passes.
            for (int i = 0; i < 150 && !done(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(done());
        }

        [Fact]
        public void LoginWithAWellFormedCodeIsRefusedByTheLicenceServerAndTheHostIsToldTheCodeFailed()
        {
            // The call returns false, and the refusal also reaches the host through the callback,
            // carrying the email of the attempt.
            Assert.False(NewRegisterBuyHelper.AotoRegisterAccountSystem(Email, Code));

            var told = Told();
            Assert.Equal(RegisterResult.RESULT_FAILED_VERTIFYCODE_ERROR, told.Item1);
            Assert.Equal(Email, told.Item2.RegisterEmail);
            // A refused login signs nobody in and writes nothing to the registry.
            Assert.False(NewRegisterBuyHelper.IsRegisted);
            Assert.Null(Saved);
        }

        /// <summary>The second click comes before the pool has started the first run: both runs are
        /// queued on a scheduler that starts them only after the two calls.</summary>
        [Fact]
        public void ALoginClickedTwiceCloseTogetherRunsOnce()
        {
            var clicks = new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler;
            // Wait covers only the outer task that makes the two clicks; the login itself ends
            // later and is seen through Told.
            Task.Factory.StartNew(() => { Logon.LogonOnByEmail(Email, Code); Logon.LogonOnByEmail(Email, Code); }, CancellationToken.None, TaskCreationOptions.None, clicks).Wait();

            Assert.Equal(RegisterResult.RESULT_FAILED_VERTIFYCODE_ERROR, Told().Item1);
            // A second notification within 3 seconds would mean that the second click started a
            // login of its own.
            Assert.False(_told.TryTake(out _, 3000), "the login ran twice");
            // IsRunning has to drop back, so the shared view model is idle for the next test.
            WaitFor(() => !Logon.Model.IsRunning);
        }

        [Fact]
        public void AutoLogonSignsInAgainWithTheRegistrationSavedOnThisMachineOnly()
        {
            // A registration for this machine, encrypted with ConvertHelper.EncryptObject before
            // it is written under ReginfoKey.
            var saved = new LogonResponseData { uid = "7", email = Email, access_token = "token", Password = Code, RegisterPCID = ConvertHelper.GetComputerUUID() };
            RegEditHelper.SetRegistryData(_path, RegEditHelper.ReginfoKey, ConvertHelper.EncryptObject(saved));
            // AutoLogon logs in again with the saved email and code, and the server refuses it
            // just as it refuses a typed login.
            NewRegisterBuyHelper.AutoLogon();

            var told = Told();
            Assert.Equal(RegisterResult.RESULT_FAILED_VERTIFYCODE_ERROR, told.Item1);
            Assert.Equal(Email, told.Item2.RegisterEmail);
            Assert.False(NewRegisterBuyHelper.IsRegisted);

            // The same registration marked with another machine's id. AutoLogon must not use it
            // and must not tell the host, and the saved value must be gone afterwards.
            saved.RegisterPCID = "another-machine";
            RegEditHelper.SetRegistryData(_path, RegEditHelper.ReginfoKey, ConvertHelper.EncryptObject(saved));
            NewRegisterBuyHelper.AutoLogon();
            Assert.Null(NewRegisterBuyHelper.UserInfo);
            Assert.Null(Saved);
            // 500 ms is only a short check that no notification came.
            Assert.False(_told.TryTake(out _, 500));
        }

        [Fact]
        public void AccountCentreLoadsAuthOrdersAndPermissionsOfTheSession()
        {
            var user = SignInBehindTheLicenceCheck();
            // Grants a permission with expire_time 4102444800 and total_times 5; both numbers are
            // read back from UserInfo.auth below.
            _server.GrantPermission(Email, Pid, 4102444800, 5);
            _server.GrantOrder(Email, "Licence", 9.9f, "USD");
            AccountInfoViewModel account = ViewModelLocator.Instance.AccountInfoViewModel;
            // Set to null first, so the wait below sees lists loaded by this call and not lists an
            // earlier test left on the shared view model.
            account.Orders = null;
            account.Permissions = null;

            // The loads can finish after the call returns, so the test polls until orders,
            // permissions and the refreshed expire_time are all present.
            Logon.GetAccountInfos();

            WaitFor(() => account.Orders != null && account.Permissions != null && user.auth.expire_time != 0);
            Assert.Equal(4102444800UL, NewRegisterBuyHelper.UserInfo.auth.expire_time);
            Assert.Equal(5, NewRegisterBuyHelper.UserInfo.auth.total_times);
            Assert.Equal("Licence", account.Orders.Single().goods_name);
            Assert.Equal(Pid, account.Permissions.Single().pid);
        }

        [Fact]
        public void TheRefreshedAccountIsNotWrittenToTheLogInPlainText()
        {
            var user = SignInBehindTheLicenceCheck();
            // Captures everything written to Trace while RefreshAuth runs.
            var log = new System.IO.StringWriter();
            var listener = new System.Diagnostics.TextWriterTraceListener(log);
            System.Diagnostics.Trace.Listeners.Add(listener);
            try
            {
                // With no argument RefreshAuth refreshes the signed-in session; the returned
                // account keeps the same token.
                Assert.Equal(user.access_token, NewRegisterBuyHelper.RefreshAuth().access_token);
            }
            finally
            {
                // Removed in finally, so a failing refresh does not leave this listener in the
                // process-wide Trace.Listeners; Flush runs before the StringWriter is read.
                System.Diagnostics.Trace.Listeners.Remove(listener);
                listener.Flush();
            }
            // The response is logged, but neither the token nor the email may appear in the log.
            Assert.Contains("Response info", log.ToString());
            Assert.DoesNotContain(user.access_token, log.ToString());
            Assert.DoesNotContain(Email, log.ToString());
        }

        /// <summary>The headers that RegisterDevices and AddUsedTimes send.</summary>
        private static Dictionary<string, string> Bearer(LogonResponseData user)
        {
            return new Dictionary<string, string> { { "Content-Type", "application/json" }, { "Authorization", "Bearer " + user.access_token } };
        }

        [Fact]
        public void NewDevicesAreRegisteredUntilTheDeviceLimit()
        {
            // Limits the account so that, as the asserts below show, one device registers and a
            // second is refused.
            _server.SetLimits(Email, -1, 1);
            var user = SignInBehindTheLicenceCheck();

            // Posted through the module's own transport with the Bearer headers; the callback
            // stores the returned auth on the signed-in user, and NewRegisterBuyHelper.UserInfo
            // shows that auth.
            int result = HttpClientHelper.Post<DeviceRegisterResponseData>(AccountApi.DeviceRegisterApi, new DeviceRegisterRequestJson { devices = new[] { "device-1" } }, data => user.auth = data.auth, Bearer(user));
            Assert.Equal(0, result);
            Assert.Equal(1, NewRegisterBuyHelper.UserInfo.auth.used_devices);
            // Records the device in the registry under the base64 uid, so ExistDeviceID finds it.
            RegEditHelper.AddRegisteryDevice(_path, ConvertHelper.ToBase64String(user.uid), "device-1");
            Assert.True(NewRegisterBuyHelper.ExistDeviceID("device-1"));
            // A device that is already registered does not count against the limit.
            Assert.False(NewRegisterBuyHelper.IsExceedDeviceLimit(new[] { "device-1" }));

            result = HttpClientHelper.Post<DeviceRegisterResponseData>(AccountApi.DeviceRegisterApi, new DeviceRegisterRequestJson { devices = new[] { "device-2" } }, data => user.auth = data.auth, Bearer(user));
            // The second device comes back as EnumResultType.RegisterExceedNumError, and
            // used_devices stays at 1.
            Assert.Equal(EnumResultType.RegisterExceedNumError, (EnumResultType)result);
            Assert.Equal(1, NewRegisterBuyHelper.UserInfo.auth.used_devices);
            Logon.Model.UserInfo = null;
            // With nobody signed in, IsExceedDeviceLimit reports the limit as exceeded even for
            // the registered device.
            Assert.True(NewRegisterBuyHelper.IsExceedDeviceLimit(new[] { "device-1" }));
        }

        [Fact]
        public void UsedTimesAreConsumedOnTheServerAndTheAuthIsRefreshed()
        {
            // Before any sign-in, AddUsedTimes is refused with VertifyFailed.
            Assert.Equal(EnumResultType.VertifyFailed, NewRegisterBuyHelper.AddUsedTimes(1));
            var user = SignInBehindTheLicenceCheck();

            // A permission with expire_time 0 and total_times 2; the consume request below asks
            // for 2 times.
            _server.GrantPermission(Email, Pid, 0, 2);
            // On success the callback refreshes the auth with the user's token; that refresh is
            // what fills the used_times and total_times asserted below.
            int result = HttpClientHelper.Post<EquityConsumptionResponse>(AccountApi.UserConsumeApi, new EquityConsumptionRequest(Pid, ConsumeType.Times, 2), data => NewRegisterBuyHelper.RefreshAuth(user.access_token), Bearer(user));

            // Both granted times are now used: used_times 2 of total_times 2.
            Assert.Equal(0, result);
            Assert.Equal(2, NewRegisterBuyHelper.UserInfo.auth.used_times);
            Assert.Equal(2, NewRegisterBuyHelper.UserInfo.auth.total_times);
        }

        [Fact]
        public void LogoutForgetsTheSignedInAndTheSavedAccount()
        {
            var user = SignInBehindTheLicenceCheck();
            // Also saves the user as this machine's registration, so the logout has both a session
            // and a saved account to clear.
            RegEditHelper.SetRegistryData(_path, RegEditHelper.ReginfoKey, ConvertHelper.EncryptObject(user));
            Assert.True(NewRegisterBuyHelper.IsRegisted);

            NewRegisterBuyHelper.LogoutAndClearAccountInfo();

            Assert.False(NewRegisterBuyHelper.IsRegisted);
            Assert.Null(NewRegisterBuyHelper.GetCachedUserInfoFromRegedit());
            Assert.Null(Saved);
        }

        [Fact]
        public void CodeFormatChecksSeparateOldNewAndMalformedCodes()
        {
            // A code of five groups of five passes the old-format check and fails the new one; one
            // illegal character at the end fails the old check.
            Assert.True(CodeHelper.IsOldVertifyCode("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY"));
            Assert.False(CodeHelper.IsNewVertifyCode("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY"));
            Assert.False(CodeHelper.IsOldVertifyCode("ABCDE-FGHIJ-KLMNO-PQRST-UVWX*"));
            // 32 characters with a '!' at the end are refused by the quick check.
            Assert.False(CodeHelper.QuickCheckSN("ABCDEFGHIJKLMNOPQRSTUVWXYZ12345!"));
            Assert.False(CodeHelper.IsNewVertifyCode("short"));
        }

        [Fact]
        public void ServerCodesMapToTheResultsTheJobsCompare()
        {
            // HTTP 200 maps to result 0 and HTTP 401 to 200006. The codes 401525, 401523 and
            // 401522 map to DeviceLimited, Expired and BlackList, and 0 falls to UnkownException.
            Assert.Equal(0, (int)ConvertHelper.ConvertHttpCodeToResultType(200));
            Assert.Equal(200006, ConvertHelper.ConvertHttpCode(401));
            Assert.Equal(EnumResultType.DeviceLimited, ConvertHelper.ConvertHttpCodeToResultType(401525));
            Assert.Equal(EnumResultType.Expired, ConvertHelper.ConvertHttpCodeToResultType(401523));
            Assert.Equal(EnumResultType.BlackList, ConvertHelper.ConvertHttpCodeToResultType(401522));
            Assert.Equal(EnumResultType.UnkownException, ConvertHelper.ConvertHttpCodeToResultType(0));
            // The second mapping turns job results into what the host is told; UnkownException
            // becomes the generic RESULT_FAILED.
            Assert.Equal(RegisterResult.SUCCESSED, ConvertHelper.ConverterEnumResultType2RegisterResult(EnumResultType.Success));
            Assert.Equal(RegisterResult.RESULT_FAILED_DEVICE_LIMITED, ConvertHelper.ConverterEnumResultType2RegisterResult(EnumResultType.RegisterExceedNumError));
            Assert.Equal(RegisterResult.RESULT_FAILED, ConvertHelper.ConverterEnumResultType2RegisterResult(EnumResultType.UnkownException));
        }

        [Fact]
        public void EnvelopeDataIsReadPlainOrEncrypted()
        {
            var auth = new LogonResponseData { uid = "u1", access_token = "t1", auth = new LogonAuthData { total_times = 10 } };
            // The same account sent two ways: data as a JSON object, and data as a string holding
            // EncryptObject's output. GetData reads both forms.
            string plain = "{\"code\":200,\"msg\":\"ok\",\"data\":" + ConvertHelper.SerializeObject(auth) + "}";
            string encrypted = "{\"code\":200,\"msg\":\"ok\",\"data\":\"" + ConvertHelper.EncryptObject(auth) + "\"}";

            Assert.Equal("t1", HttpClientHelper.GetData<LogonResponseData>(plain, out int status).access_token);
            Assert.Equal(200, status);
            Assert.Equal(10, HttpClientHelper.GetData<LogonResponseData>(encrypted, out status).auth.total_times);
            // A code other than 200 gives null data and passes the code out through status.
            Assert.Null(HttpClientHelper.GetData<LogonResponseData>("{\"code\":401510,\"msg\":\"no\",\"data\":null}", out status));
            Assert.Equal(401510, status);
            // Text that is not JSON gives status 200003, although the text carries no code.
            HttpClientHelper.GetData<LogonResponseData>("not json", out status);
            Assert.Equal(200003, status);
        }
    }
}
