using System.Net.Http;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using AccountCenterV3.Models;
using AccountCenterV3.Services.Models;

namespace AccountCenterV3.Services.Services
{
    /// <summary>
    /// 账户服务抽象接口。
    /// </summary>
    public interface IAccountService
    {
        /// <summary>使用邮箱和密码或授权码登录主产品。</summary>
        Task<LoginResult> LoginAsync(string email, string passwordOrLicenseCode, int pid,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>查询当前用户是否可以继续升级。</summary>
        Task<UserStatusResult> InspectUserUpgradeStatusAsync(string accessToken, int pid,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>执行用户升级业务。</summary>
        Task<UpgradeResult> UpgradeUserAsync(string accessToken, int? pid = null,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>使用邮箱验证结果重置密码。</summary>
        Task<BasicResult> ResetPasswordAsync(string verifyToken, string newPassword,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>使用邮箱验证码注册账号。</summary>
        Task<BasicResult> RegisterAsync(string email, string password, string verificationCode, string verificationToken,
            int pid, int? brandId = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>查询当前账户信息。</summary>
        Task<UserInfo> GetUserInfoAsync(string accessToken,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>查询当前账户权限。</summary>
        Task<UserPermissions[]> GetUserPermissionsAsync(string accessToken,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>退出当前设备授权并清理本地会话。</summary>
        Task LogoutAsync(string accessToken, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>注册设备授权状态。</summary>
        Task<DeviceRegisterResult> RegisterDeviceAsync(string accessToken, int pid, int deviceType, string deviceUuid,
            string deviceName, string orderId = "",
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>推送消耗日志或额度变更。</summary>
        Task<DeviceRegisterResult> ConsumeNotifyAsync(string accessToken, int pid,
            ConsumeType type, int consumedNum, CancellationToken cancellationToken = default(CancellationToken));
    }
}
