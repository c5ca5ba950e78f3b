using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace AccountCenterV3.Models
{
    /// <summary>
    /// 账号信息（服务端 snake_case 字段）
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
    public class UserInfo
    {
        /// <summary>
        /// The snake_case strategy maps `HeadPic` to "head_pic" and `IsFirstRegister` to
        /// "is_first_register". Renaming a property changes the JSON key it reads.
        /// </summary>
        public long Uid { get; set; }
        public string Username { get; set; }
        public string Nickname { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string HeadPic { get; set; }
        public int BrandId { get; set; }
        public string Birthday { get; set; }
        public int IsFirstRegister { get; set; }
        public int Vip { get; set; }
        public int Sex { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Address { get; set; }
        public string ContactEmail { get; set; }
        public string AccountId { get; set; }
        public string Uuid { get; set; }
        public string RequestId { get; set; }
        public long CreateTime { get; set; }
        public long UpdateTime { get; set; }
        public long LastLoginTime { get; set; }
        public bool IsEmailVerified { get; set; }
        public int Status { get; set; }
    }

    /// <summary>
    /// 单项权益（ExpireTime 为 Unix 秒，0 表示永久）
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
    public class UserPermissions
    {
        /// <summary>
        /// The snake_case strategy applies here too, so these property names decide the server
        /// keys.
        /// </summary>
        public long Id { get; set; }
        public long ExpireTime { get; set; }
        public int Pcs { get; set; }
        public int Devices { get; set; }
        public int Coins { get; set; }
        public int Score { get; set; }
        public long Flow { get; set; }
        public int Files { get; set; }
        public int Accounts { get; set; }
        public int BrandId { get; set; }
        public int UnitId { get; set; }
        public int System { get; set; }
        public long UserId { get; set; }
        public long CreateTime { get; set; }
        public int RuleTypeId1111 { get; set; }
        public int TotalPcs { get; set; }
        public int TotalDevices { get; set; }
        public int TotalCoins { get; set; }
        public int TotalScore { get; set; }
        public long TotalFlow { get; set; }
        public int TotalFiles { get; set; }
        public string UnitName { get; set; }
        public string BrandName { get; set; }
        public int Level { get; set; }
        public int MemberId { get; set; }
        public string MemberName { get; set; }
        public int MemberValue { get; set; }
        public int RuleTypeId { get; set; }
        public int RuleTypeValue { get; set; }
        public int Type { get; set; }
        public string RequestId { get; set; }
    }

    /// <summary>
    /// 注册表中的 Token 缓存（ExpiresIn 为过期时刻的 Unix 秒）
    /// </summary>
    public class TokenCacheData
    {
        /// <summary>
        /// This class has no naming attribute, so Newtonsoft uses the C# property names. Renaming a
        /// property stops older cached entries from filling it.
        /// </summary>
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string Username { get; set; }
        public string PasswordOrRegCode { get; set; }
        /// <summary>
        /// `LoginAsync` turns a relative `expires_in` into this absolute value before it reaches
        /// the cache.
        /// </summary>
        public long ExpiresIn { get; set; }
        public DateTime CacheTime { get; set; }
        public long SnapshotVersion { get; set; }
        public UserInfo UserInfo { get; set; }
        public UserPermissions Permissions { get; set; }
        /// <summary>
        /// Nullable, so a value that was never recorded stays distinct from 0.
        /// </summary>
        public int? Pid { get; set; }
        public int? BrandId { get; set; }
    }

    /// <summary>
    /// 宿主提供的外部账号信息
    /// </summary>
    public class ExternalAccountInfo
    {
        public string Email { get; set; }
        public string PasswordOrRegCode { get; set; }
        public string LicenseKey { get; set; }
    }

    /// <summary>
    /// 接口通用结果：Success 仅在 Code 为 200 时为 true
    /// </summary>
    public class BasicResult
    {
        /// <summary>
        /// `AccountService.ToResult` sets this from `Code == 200`. `Code` is -1 when no envelope
        /// came back.
        /// </summary>
        public bool Success { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
    }

    public class LoginResult : BasicResult
    {
        public LoginData Data { get; set; }
    }

    /// <summary>
    /// 登录数据；Password、RememberPassword、PendingSuccessMessage 由客户端填写
    /// </summary>
    public class LoginData
    {
        /// <summary>
        /// The names are explicit because this class has no snake_case strategy. The three
        /// client-filled properties keep their C# names.
        /// </summary>
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// This arrives either as seconds from now or as an absolute Unix time. `LoginAsync` leaves
        /// it absolute.
        /// </summary>
        [JsonProperty("expires_in")]
        public long ExpiresIn { get; set; }

        [JsonProperty("user_info")]
        public UserInfo UserInfo { get; set; }

        public string Password { get; set; }
        public bool RememberPassword { get; set; }
        public string PendingSuccessMessage { get; set; }
    }

    public class UserStatusResult : BasicResult
    {
        public bool IsUpgrade { get; set; }
    }

    public class UpgradeResult : BasicResult
    {
        public UpgradeData Data { get; set; }
    }

    public class UpgradeData
    {
        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("verify_token")]
        public string VerifyToken { get; set; }
    }

    /// <summary>
    /// `ConsumeNotifyAsync` also returns this type.
    /// </summary>
    public class DeviceRegisterResult : BasicResult
    {
    }

    /// <summary>
    /// This class has no `Code`, so `Error` is the only detail a failure carries.
    /// </summary>
    public class SilentLoginResult
    {
        public bool Success { get; set; }
        public string Error { get; set; }
        public bool NeedsUpgrade { get; set; }
        public UserInfo UserInfo { get; set; }
        public UserPermissions[] Permissions { get; set; }
    }

    public class SilentLoginEventArgs : EventArgs
    {
        public UserInfo UserInfo { get; set; }
        public UserPermissions[] Permissions { get; set; }
    }
}
