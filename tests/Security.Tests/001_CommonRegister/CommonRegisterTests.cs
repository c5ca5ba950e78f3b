using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AccountServer;
using CommonRegister.Enums;
using CommonRegister.Helpers;
using CommonRegister.HelpersInternal;
using CommonRegister.Models;
using CommonRegister.Models.HttpJsons;
using CommonRegisterShared.Models.HttpJsons;
using DllWrapper.Register;
using Xunit;

namespace Security.Tests.CommonRegister
{
    /// <summary>
    /// 001's account jobs below their view models. LogonViewModel and NewRegisterBuyHelper hold WPF
    /// types in their fields, so Mono cannot load them: these tests run the rest of each job (the
    /// module's own transport, envelope, result mapping, registry and format checks) against the
    /// account server stand-in on 127.0.0.1.
    /// </summary>
    public class CommonRegisterTests : IDisposable
    {
        private const int Pid = 1001;
        private readonly AccountServerStandIn _server = new AccountServerStandIn();
        private readonly string _domain;
        private readonly string _path = @"Software\CommonRegisterTests\" + Guid.NewGuid().ToString("N");

        public CommonRegisterTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server.Start(port);
            _domain = "http://127.0.0.1:" + port;
            _server.AddAccount("user@example.com", "Secret123");
        }

        public void Dispose()
        {
            _server.Stop();
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(_path, false);
        }

        /// <summary>The module's own request and envelope reading, as HttpClientHelper.Request runs them.</summary>
        private class Transport : HttpClientHelper
        {
            public static T Call<T>(string method, string domain, string api, object body, string token, out EnumResultType result)
            {
                var headers = new Dictionary<string, string> { { "Content-Type", "application/json" } };
                if (token != null)
                {
                    headers.Add("Authorization", "Bearer " + token);
                }
                string url = CombineUrl(domain, api);
                string answer = method == "POST" ? Post(url, ConvertHelper.SerializeObject(body), headers) : Get(url, string.Empty, headers);
                T data = GetData<T>(answer, out int status);
                result = (EnumResultType)ConvertHelper.ConvertHttpCode(status);
                return data;
            }
        }

        [Fact]
        public void LoginWithAWellFormedCodeIsRefusedAndTheHostIsToldTheCodeFailed()
        {
            string code = "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-1234567";
            Assert.True(CodeHelper.IsNewVertifyCode(code) && CodeHelper.QuickCheckSN(code));
            var login = new LogonRequestJson { pid = Pid, username = "user@example.com", password = code.ToUpper(), uuid = ConvertHelper.GetComputerUUID(), equipment = "Windows" };

            var data = Transport.Call<LogonResponseData>("POST", _domain, AccountApi.LoginApi, login, null, out var result);

            Assert.Null(data);
            Assert.Equal(EnumResultType.VertifyCodeError, result);
            Assert.Equal(RegisterResult.RESULT_FAILED_VERTIFYCODE_ERROR, ConvertHelper.ConverterEnumResultType2RegisterResult(result));
        }

        [Fact]
        public void CodeFormatChecksSeparateOldNewAndMalformedCodes()
        {
            Assert.True(CodeHelper.IsOldVertifyCode("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY"));
            Assert.False(CodeHelper.IsNewVertifyCode("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY"));
            Assert.False(CodeHelper.IsOldVertifyCode("ABCDE-FGHIJ-KLMNO-PQRST-UVWX*"));
            Assert.False(CodeHelper.QuickCheckSN("ABCDEFGHIJKLMNOPQRSTUVWXYZ12345!"));
            Assert.False(CodeHelper.IsNewVertifyCode("short"));
        }

        [Fact]
        public void SavedRegistrationIsReadBackBoundToThisMachineAndLogoutClearsIt()
        {
            string uuid = ConvertHelper.GetComputerUUID();
            Assert.False(string.IsNullOrEmpty(uuid));
            Assert.Equal(uuid, ConvertHelper.GetComputerUUID());
            var saved = new LogonResponseData { uid = "7", email = "user@example.com", access_token = "token", Password = "ABCDEFGHIJKLMNOPQRSTUVWXYZ123456", RegisterPCID = uuid };
            RegEditHelper.SetRegistryData(_path, RegEditHelper.ReginfoKey, ConvertHelper.EncryptObject(saved));

            string stored = RegEditHelper.GetRegistryData(_path, RegEditHelper.ReginfoKey);
            Assert.NotEqual(stored, ConvertHelper.Decrypt(stored));
            var model = new LogonModel { UserInfo = ConvertHelper.DecrypteObject<LogonResponseData>(stored) };
            Assert.Equal(uuid, model.UserInfo.RegisterPCID);
            Assert.True(model.IsRegisted);
            Assert.Equal("plain", ConvertHelper.Decrypt("plain"));

            RegEditHelper.DeleteRegistryData(_path, new List<string> { RegEditHelper.ReginfoKey });
            Assert.Null(RegEditHelper.GetRegistryData(_path, RegEditHelper.ReginfoKey));
            model.UserInfo = null;
            Assert.False(model.IsRegisted);
        }

        [Fact]
        public void AccountCentreLoadsAuthOrdersAndPermissionsOfTheSession()
        {
            string token = _server.CreateSession("user@example.com", Pid);
            var unpaid = Transport.Call<AccountPermissionsResponseData>("GET", _domain, AccountApi.ProductsPermissionsApi, null, token, out var result);
            Assert.Equal(EnumResultType.Success, result);
            Assert.Empty(unpaid.products);
            Assert.Empty(Transport.Call<AccountOrdersResponseData>("GET", _domain, AccountApi.OrdersApi, null, token, out _).orders);

            _server.GrantPermission("user@example.com", Pid, 4102444800, 5);
            _server.GrantOrder("user@example.com", "Licence", 9.9f, "USD");
            var auth = Transport.Call<LogonResponseData>("GET", _domain, AccountApi.RefreshAuthApi, null, token, out result).auth;
            var orders = Transport.Call<AccountOrdersResponseData>("GET", _domain, AccountApi.OrdersApi, null, token, out _).orders;
            var products = Transport.Call<AccountPermissionsResponseData>("GET", _domain, AccountApi.ProductsPermissionsApi, null, token, out _).products;

            Assert.Equal(EnumResultType.Success, result);
            Assert.Equal(4102444800UL, auth.expire_time);
            Assert.False(auth.IsExpired);
            Assert.False(auth.Equals(new LogonAuthData()));
            Assert.Equal("Licence", orders.Single().goods_name);
            Assert.Equal(Pid, products.Single().pid);
            Transport.Call<LogonResponseData>("GET", _domain, AccountApi.RefreshAuthApi, null, "expired", out result);
            Assert.Equal(EnumResultType.UnkownException, result);
        }

        [Fact]
        public void NewDevicesAreRegisteredUntilTheLimitWhichReadsAsTheDeviceLimitDialog()
        {
            _server.SetLimits("user@example.com", -1, 1);
            string token = _server.CreateSession("user@example.com", Pid);
            string key = ConvertHelper.ToBase64String("7");
            string[] known = RegEditHelper.GetRegistryDevices(_path, key, true);
            string[] fresh = new[] { "device-1" }.Except(known).ToArray();

            var registered = Transport.Call<DeviceRegisterResponseData>("POST", _domain, AccountApi.DeviceRegisterApi, new DeviceRegisterRequestJson { devices = fresh }, token, out var result);
            Assert.Equal(EnumResultType.Success, result);
            Assert.Equal(1, registered.auth.used_devices);
            RegEditHelper.AddRegisteryDevice(_path, key, "device-1");
            Assert.Equal(new[] { "device-1" }, Transport.Call<DeviceQueryRequestData>("GET", _domain, AccountApi.DeviceQueryApi, null, token, out _).devices);

            Transport.Call<DeviceRegisterResponseData>("POST", _domain, AccountApi.DeviceRegisterApi, new DeviceRegisterRequestJson { devices = new[] { "device-2" } }, token, out result);
            Assert.Equal(EnumResultType.RegisterExceedNumError, result);
            Assert.Equal(200016, (int)result);
            Assert.Equal(new[] { "device-1" }, RegEditHelper.GetRegistryDevices(_path, key, true));
            Assert.Null(RegEditHelper.GetRegistryDevices(_path, ConvertHelper.ToBase64String("old-code"), false));
            RegEditHelper.RemoveRegistryDevices(_path, key, "device-1");
            Assert.Empty(RegEditHelper.GetRegistryDevices(_path, key, true));
        }

        [Fact]
        public void UsedTimesAreConsumedOnTheServerOnlyWithinTheBoughtQuota()
        {
            string token = _server.CreateSession("user@example.com", Pid);
            Transport.Call<EquityConsumptionResponse>("POST", _domain, AccountApi.UserConsumeApi, new EquityConsumptionRequest(Pid, ConsumeType.Times, 1), token, out var result);
            Assert.NotEqual(EnumResultType.Success, result);

            _server.GrantPermission("user@example.com", Pid, 0, 2);
            Transport.Call<EquityConsumptionResponse>("POST", _domain, AccountApi.UserConsumeApi, new EquityConsumptionRequest(Pid, ConsumeType.Times, 2), token, out result);
            var auth = Transport.Call<LogonResponseData>("GET", _domain, AccountApi.RefreshAuthApi, null, token, out _).auth;
            Assert.Equal(EnumResultType.Success, result);
            Assert.Equal(2, auth.used_times);
            Assert.Equal(0, auth.total_times - auth.used_times);
        }

        [Fact]
        public void ServerCodesMapToTheResultsTheJobsCompare()
        {
            Assert.Equal(0, (int)ConvertHelper.ConvertHttpCodeToResultType(200));
            Assert.Equal(200006, ConvertHelper.ConvertHttpCode(401));
            Assert.Equal(EnumResultType.DeviceLimited, ConvertHelper.ConvertHttpCodeToResultType(401525));
            Assert.Equal(EnumResultType.Expired, ConvertHelper.ConvertHttpCodeToResultType(401523));
            Assert.Equal(EnumResultType.BlackList, ConvertHelper.ConvertHttpCodeToResultType(401522));
            Assert.Equal(EnumResultType.UnkownException, ConvertHelper.ConvertHttpCodeToResultType(0));
            Assert.Equal(RegisterResult.SUCCESSED, ConvertHelper.ConverterEnumResultType2RegisterResult(EnumResultType.Success));
            Assert.Equal(RegisterResult.RESULT_FAILED_DEVICE_LIMITED, ConvertHelper.ConverterEnumResultType2RegisterResult(EnumResultType.RegisterExceedNumError));
            Assert.Equal(RegisterResult.RESULT_FAILED, ConvertHelper.ConverterEnumResultType2RegisterResult(EnumResultType.UnkownException));
        }

        [Fact]
        public void EnvelopeDataIsReadPlainOrEncrypted()
        {
            var auth = new LogonResponseData { uid = "u1", access_token = "t1", auth = new LogonAuthData { total_times = 10 } };
            string plain = "{\"code\":200,\"msg\":\"ok\",\"data\":" + ConvertHelper.SerializeObject(auth) + "}";
            string encrypted = "{\"code\":200,\"msg\":\"ok\",\"data\":\"" + ConvertHelper.EncryptObject(auth) + "\"}";

            Assert.Equal("t1", HttpClientHelper.GetData<LogonResponseData>(plain, out int status).access_token);
            Assert.Equal(200, status);
            Assert.Equal(10, HttpClientHelper.GetData<LogonResponseData>(encrypted, out status).auth.total_times);
            Assert.Null(HttpClientHelper.GetData<LogonResponseData>("{\"code\":401510,\"msg\":\"no\",\"data\":null}", out status));
            Assert.Equal(401510, status);
            HttpClientHelper.GetData<LogonResponseData>("not json", out status);
            Assert.Equal(200003, status);
        }
    }
}
