using System;
using System.Threading;
using System.Threading.Tasks;
using AccountCenterV3.Models;

namespace AccountCenterV3.Services.Services
{
    /// <summary>
    /// Token 缓存服务接口
    /// </summary>
    public interface ILocalCacheService
    {
        /// <summary>
        /// 异步读取 Token 缓存
        /// </summary>
        Task<TokenCacheData> ReadTokenCacheAsync(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// 异步且强制从磁盘读取 Token 缓存（跳过内存缓存判定）
        /// </summary>
        Task<TokenCacheData> ReadTokenCacheFreshAsync(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// 异步写入 Token 缓存
        /// </summary>
        Task<bool> WriteTokenCacheAsync(TokenCacheData cacheData, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// 异步清除 Token 缓存
        /// </summary>
        Task<bool> ClearTokenCacheAsync(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// 写入共享退出信号，让其他 SDK 实例清理同一账号缓存。
        /// </summary>
        Task<bool> WriteSharedLogoutSignalAsync(string reason, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// 读取共享退出信号，未初始化时返回 null。
        /// </summary>
        Task<string> ReadSharedLogoutSignalAsync(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// 清除共享退出信号。
        /// </summary>
        Task<bool> ClearSharedLogoutSignalAsync(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// 检查 Token 缓存的新鲜度（过期时间验证）
        /// </summary>
        Task<bool> IsTokenValidAsync(TokenCacheData cacheData);

        /// <summary>
        /// 用完整账号标识和认证凭据本地加密保存密码。
        /// </summary>
        Task<bool> SaveRememberedPasswordAsync(string email, string password, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// 读取当前品牌和主产品 PID 下匹配的本地密码。
        /// </summary>
        Task<Tuple<string, string>> GetRememberedPasswordAsync(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// 清除当前品牌和主产品 PID 下的本地密码。
        /// </summary>
        Task<bool> ClearRememberedPasswordAsync(CancellationToken cancellationToken = default(CancellationToken));

    }
}
