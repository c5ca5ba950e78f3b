using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AccountCenterV3.Services.Clients;

namespace AccountCenterV3.Services.Interfaces
{
    /// <summary>
    /// API客户端接口
    /// </summary>
    public interface IApiClient
    {
        /// <summary>
        /// GET请求
        /// </summary>
        /// <typeparam name="T">返回数据类型</typeparam>
        /// <param name="url">请求URL（相对地址）</param>
        /// <param name="headers">请求头</param>
        /// <returns>响应数据</returns>
        Task<T> GetAsync<T>(string url, IDictionary<string, string> headers = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// POST请求
        /// </summary>
        /// <typeparam name="T">返回数据类型</typeparam>
        /// <param name="url">请求URL（相对地址）</param>
        /// <param name="content">请求体内容</param>
        /// <param name="headers">请求头</param>
        /// <returns>响应数据</returns>
        Task<T> PostAsync<T>(string url, object content, IDictionary<string, string> headers = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// PUT请求
        /// </summary>
        /// <typeparam name="T">返回数据类型</typeparam>
        /// <param name="url">请求URL（相对地址）</param>
        /// <param name="content">请求体内容</param>
        /// <param name="headers">请求头</param>
        /// <returns>响应数据</returns>
        Task<T> PutAsync<T>(string url, object content, IDictionary<string, string> headers = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// GET请求，返回反序列化结果与原始响应元数据（含状态码、响应头等）。
        /// </summary>
        /// <typeparam name="T">返回数据类型</typeparam>
        /// <param name="url">请求URL（相对地址）</param>
        /// <param name="headers">请求头</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>GetWithResponseResult，包含反序列化结果、状态码、是否成功、响应头</returns>
        Task<GetWithResponseResult<T>> GetWithResponseAsync<T>(string url, IDictionary<string, string> headers = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}
