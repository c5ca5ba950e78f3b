using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AccountCenterV3.Models;
using AccountCenterV3.Services.Clients;
using AccountCenterV3.Services.Exceptions;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Utils.Config;
using Newtonsoft.Json;

namespace AccountCenterV3.Services.Services
{
    /// <summary>
    /// 账户服务：账号中心 /api/v1/account/* 接口（信封 {code, msg, message, data}，200 为成功）。
    /// </summary>
    public class AccountService : IAccountService
    {
        private readonly ApiClient _apiClient;
        private readonly string _apiBaseUrl;
        private readonly ILogger _logger;

        /// <summary>
        /// A null apiBaseUrl leaves the paths relative, so ApiClient resolves them against the configured ApiBaseUrl.
        /// </summary>
        public AccountService(ApiClient apiClient, string apiBaseUrl, ILogger logger)
        {
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            // Trimming the trailing slash keeps the join to a single slash, because every path
            // passed to `Url` starts with "/".
            _apiBaseUrl = (apiBaseUrl ?? string.Empty).TrimEnd('/');
            _logger = logger ?? new NullLogger();
        }

        public async Task<LoginResult> LoginAsync(string email, string passwordOrLicenseCode, int pid,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var config = ConfigManager.Instance;
            // The anonymous property names are sent verbatim as JSON keys, hence snake_case.
            // `brand_id` is 0 when no `Product` is configured.
            var body = new
            {
                email,
                password = passwordOrLicenseCode,
                pid,
                brand_id = config.Product?.BrandId ?? 0,
                client_id = config.ClientId,
                client_secret = config.ClientSecret
            };
            // An error status with a readable envelope comes back here with the server's code
            // instead of throwing.
            var response = await _apiClient.PostAsync<ApiEnvelope<LoginData>>(Url("/api/v1/account/login"), body, null, cancellationToken).ConfigureAwait(false);
            var result = ToResult<LoginResult, LoginData>(response);
            // `Data` is copied whatever the code is, so check `Success` before using it.
            result.Data = response?.Data;
            // Values of 1000000000 or more count as already absolute and are kept; zero or
            // negative values stay as they are. For example, 7200 received at clock 1700000000
            // becomes 1700007200.
            if (result.Data != null && result.Data.ExpiresIn > 0 && result.Data.ExpiresIn < 1000000000L)
            {
                // A duration in seconds (any value below 2001-09-09 as a Unix time) becomes the absolute
                // Unix time the token cache compares with.
                result.Data.ExpiresIn += DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            }
            // Only the code is logged; the body holds the tokens.
            _logger.Debug($"Account login answered code {result.Code}.");
            return result;
        }

        public async Task<UserStatusResult> InspectUserUpgradeStatusAsync(string accessToken, int pid,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // `pid` is an int, so it needs no URL escaping.
            var response = await _apiClient.GetAsync<ApiEnvelope<UpgradeStatusData>>(Url("/api/v1/account/upgrade-status?pid=" + pid), Bearer(accessToken), cancellationToken).ConfigureAwait(false);
            var result = ToResult<UserStatusResult, UpgradeStatusData>(response);
            // `IsUpgrade` is taken from the data whatever the code is.
            result.IsUpgrade = response?.Data != null && response.Data.IsUpgrade;
            return result;
        }

        public async Task<UpgradeResult> UpgradeUserAsync(string accessToken, int? pid = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // A null `pid` is serialized as "pid": null, since Newtonsoft includes nulls by
            // default.
            var response = await _apiClient.PostAsync<ApiEnvelope<UpgradeData>>(Url("/api/v1/account/upgrade"), new { pid }, Bearer(accessToken), cancellationToken).ConfigureAwait(false);
            var result = ToResult<UpgradeResult, UpgradeData>(response);
            result.Data = response?.Data;
            return result;
        }

        public async Task<BasicResult> ResetPasswordAsync(string verifyToken, string newPassword,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // `confirm_password` always equals `password`. This call uses the v2 path, unlike the
            // others.
            var body = new { verify_token = verifyToken, password = newPassword, confirm_password = newPassword };
            var response = await _apiClient.PostAsync<ApiEnvelope<object>>(Url("/api/v2/account/find-password"), body, null, cancellationToken).ConfigureAwait(false);
            return ToResult<BasicResult, object>(response);
        }

        public async Task<BasicResult> RegisterAsync(string email, string password, string verificationCode, string verificationToken,
            int pid, int? brandId = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // A null `brandId` is sent as "brand_id": null, not left out.
            var body = new { email, password, code = verificationCode, token = verificationToken, pid, brand_id = brandId };
            var response = await _apiClient.PostAsync<ApiEnvelope<object>>(Url("/api/v1/account/register"), body, null, cancellationToken).ConfigureAwait(false);
            return ToResult<BasicResult, object>(response);
        }

        public async Task<UserInfo> GetUserInfoAsync(string accessToken,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var response = await _apiClient.GetAsync<ApiEnvelope<UserInfo>>(Url("/api/v1/account/info"), Bearer(accessToken), cancellationToken).ConfigureAwait(false);
            return ReadData(response);
        }

        public async Task<UserPermissions[]> GetUserPermissionsAsync(string accessToken,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var response = await _apiClient.GetAsync<ApiEnvelope<UserPermissions[]>>(Url("/api/v1/account/permissions"), Bearer(accessToken), cancellationToken).ConfigureAwait(false);
            return ReadData(response);
        }

        /// <summary>
        /// 查询指定产品（子产品）PID 的权限。
        /// </summary>
        public async Task<UserPermissions[]> GetUserPermissionsByPidAsync(string accessToken, int pid,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var response = await _apiClient.GetAsync<ApiEnvelope<UserPermissions[]>>(Url("/api/v1/account/permissions?pid=" + pid), Bearer(accessToken), cancellationToken).ConfigureAwait(false);
            return ReadData(response);
        }

        public async Task LogoutAsync(string accessToken, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The empty object is sent as "{}". A refusal is only logged; apart from exceptions
            // thrown by `ApiClient`, this method never reports failure.
            var response = await _apiClient.PostAsync<ApiEnvelope<object>>(Url("/api/v1/account/logout"), new { }, Bearer(accessToken), cancellationToken).ConfigureAwait(false);
            _logger.Debug($"Account logout answered code {response?.Code}.");
        }

        public async Task<DeviceRegisterResult> RegisterDeviceAsync(string accessToken, int pid, int deviceType, string deviceUuid,
            string deviceName, string orderId = "",
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // The default `orderId` goes out as "", not as an absent key.
            var body = new { pid, device_type = deviceType, device_uuid = deviceUuid, device_name = deviceName, order_id = orderId };
            var response = await _apiClient.PostAsync<ApiEnvelope<object>>(Url("/api/v1/account/device/register"), body, Bearer(accessToken), cancellationToken).ConfigureAwait(false);
            return ToResult<DeviceRegisterResult, object>(response);
        }

        public async Task<DeviceRegisterResult> ConsumeNotifyAsync(string accessToken, int pid,
            ConsumeType type, int consumedNum, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The enum is sent as its integer value, so renumbering `ConsumeType` changes what the
            // server receives.
            var body = new { pid, type = (int)type, consumed_num = consumedNum };
            var response = await _apiClient.PostAsync<ApiEnvelope<object>>(Url("/api/v1/account/consume-notify"), body, Bearer(accessToken), cancellationToken).ConfigureAwait(false);
            return ToResult<DeviceRegisterResult, object>(response);
        }

        private string Url(string path)
        {
            return _apiBaseUrl + path;
        }

        private static IDictionary<string, string> Bearer(string accessToken)
        {
            // A null token still yields the header "Bearer " with nothing after it.
            return new Dictionary<string, string> { { "Authorization", "Bearer " + accessToken } };
        }

        /// <summary>
        /// An empty answer gives code -1.
        /// </summary>
        private static TResult ToResult<TResult, TData>(ApiEnvelope<TData> response) where TResult : BasicResult, new()
        {
            // `ApiClient` returns null for a blank body. When both are present, `msg` wins over
            // `message`.
            var code = response?.Code ?? -1;
            return new TResult
            {
                Success = code == 200,
                Code = code,
                Message = response?.Msg ?? response?.Message
            };
        }

        /// <summary>
        /// The token path of silent login catches these two exceptions; any other refusal gives null.
        /// </summary>
        private static T ReadData<T>(ApiEnvelope<T> response) where T : class
        {
            if (response == null)
            {
                return null;
            }

            // These two codes throw before `Data` is looked at.
            if (response.Code == 401524)
            {
                throw new PcLimitExceededException();
            }

            if (response.Code == 401523)
            {
                throw new RegistrationCodeExpiredException();
            }

            // Every other code, including other 2xx codes, gives null, the same result as empty
            // data.
            return response.Code == 200 ? response.Data : null;
        }

        /// <summary>
        /// Both "msg" and "message" are mapped, and `ToResult` takes whichever is present.
        /// </summary>
        private sealed class ApiEnvelope<T>
        {
            [JsonProperty("code")]
            public int Code { get; set; }

            [JsonProperty("msg")]
            public string Msg { get; set; }

            [JsonProperty("message")]
            public string Message { get; set; }

            [JsonProperty("data")]
            public T Data { get; set; }
        }

        private sealed class UpgradeStatusData
        {
            [JsonProperty("is_upgrade")]
            public bool IsUpgrade { get; set; }
        }
    }
}
