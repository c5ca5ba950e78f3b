/*
 * Wraps one authenticated GET that fetches embedded sub-product entitlements for a main product id
 * and a brand id, and hands transport and deserialization to the injected IApiClient. The
 * constructor validates and normalizes the base URL once. Each call checks its arguments before
 * building the bearer header and the query string.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Services.Models;

namespace AccountCenterV3.Services.Services
{
    /// <summary>
    /// 内嵌子产品权益 API 客户端实现
    /// </summary>
    internal sealed class EmbeddedSubProductEntitlementsApiClient : IEmbeddedSubProductEntitlementsApiClient
    {
        private readonly IApiClient _apiClient;
        private readonly string _apiBaseUrl;

        public EmbeddedSubProductEntitlementsApiClient(IApiClient apiClient, string apiBaseUrl)
        {
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            // Trailing slashes are trimmed so the path appended below never produces a double
            // slash; "base/" and "base" give the same URL.
            _apiBaseUrl = string.IsNullOrWhiteSpace(apiBaseUrl)
                ? throw new ArgumentException("API base URL cannot be empty.", nameof(apiBaseUrl))
                : apiBaseUrl.TrimEnd('/');
        }

        public async Task<EmbeddedSubProductEntitlementsApiResponse> GetAsync(
            string accessToken,
            int mainPid,
            int brandId,
            CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                throw new ArgumentException("Access token cannot be empty.", nameof(accessToken));
            }

            // Both ids must be positive; zero or a negative value throws before any request is
            // made.
            if (mainPid <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(mainPid));
            }

            if (brandId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(brandId));
            }

            var headers = new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + accessToken }
            };

            // For example, mainPid 12 and brandId 3 give base +
            // /api/v1/account/embedded-sub-product-entitlements?main_pid=12&brand_id=3.
            var url = _apiBaseUrl
                + "/api/v1/account/embedded-sub-product-entitlements?main_pid="
                + mainPid.ToString()
                + "&brand_id="
                + brandId.ToString();

            return await _apiClient.GetAsync<EmbeddedSubProductEntitlementsApiResponse>(url, headers, cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
