/*
 * Isolates the one HTTP call that fetches sub-product entitlements for an access token, main
 * product PID and brand.
 */
using System.Threading;
using System.Threading.Tasks;
using AccountCenterV3.Services.Models;

namespace AccountCenterV3.Services.Services
{
    /// <summary>隔离嵌入式客户端使用的子产品权益 HTTP 边界。</summary>
    internal interface IEmbeddedSubProductEntitlementsApiClient
    {
        /// <summary>
        /// The cancellation token has no default here, so every caller must pass one.
        /// </summary>
        Task<EmbeddedSubProductEntitlementsApiResponse> GetAsync(string accessToken, int mainPid,
            int brandId, CancellationToken cancellationToken);
    }
}
