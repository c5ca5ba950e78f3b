using AccountCenterV3.Models;

namespace AccountCenterV3.Services.Interfaces
{
    /// <summary>
    /// 对外发送 HTTP 请求的相关操作
    /// </summary>
    public interface IRequestExternalAccountInfo
    {
        /// <summary>
        /// 请求发送用户登录信息相关操作
        /// </summary>
        ExternalAccountInfo RequestAccountInfo();

        /// <summary>
        /// 请求发送KEY操作
        /// </summary>
        ExternalAccountInfo RequestLicenseKey(string email, string passwordOrRegCode);
    }
}
