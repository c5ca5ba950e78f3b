using System;
using System.Threading;
using System.Threading.Tasks;
using AccountCenterV3.Models;

namespace AccountCenterV3.Services.Services
{
    /// <summary>
    /// 静默登录服务接口
    /// </summary>
    public interface ISilentLoginService
    {
        /// <summary>
        /// 检查缓存并尝试静默登录
        /// </summary>
        Task<SilentLoginResult> ExecuteSilentLoginAsync(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// 当静默登录成功时触发的事件
        /// </summary>
        event EventHandler<SilentLoginEventArgs> SilentLoginSucceeded;

        /// <summary>
        /// 当静默登录失败时触发的事件
        /// </summary>
        event EventHandler SilentLoginFailed;
    }
}
