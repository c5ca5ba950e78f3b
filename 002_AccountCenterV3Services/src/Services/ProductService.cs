/*
 * Calls the storefront's cart pre-init endpoints to look up goods, picking the host for the active
 * environment through GetCartDomain. GetGoodsInfoAsync validates the request and normalizes it in
 * place before posting. Every item needs a positive Id and Pid, and each currency is trimmed,
 * upper-cased and checked to be three letters, with an empty value meaning none was given. The
 * obsolete by-PID lookup posts its request unchanged.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AccountCenterV3.Services.Clients;
using AccountCenterV3.Services.Models;
using AccountCenterV3.Utils;
using AccountCenterV3.Utils.Config;

namespace AccountCenterV3.Services.Services
{
    /// <summary>
    /// Product service.
    /// </summary>
    public class ProductService
    {
        private readonly ApiClient _apiClient;
        private readonly string _apiBaseUrl;

        public ProductService(ApiClient apiClient)
        {
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _apiBaseUrl = ConfigManager.Instance.ApiBaseUrl?.TrimEnd('/');
        }

        private string GetCartDomain()
        {
            // Production uses the storefront order host; any other environment uses the test
            // checkout host.
            return ConfigManager.Instance.ActiveEnvironment == EnvironmentType.Production
                ? "https://order.storefront.example"
                : "https://order-test.checkout-hub.example";
            }
            
        /// <summary>
        /// Gets list by PID (API: /api/v1/external/cart/pre-init/goods-list-by-pid).
        /// </summary>
        [Obsolete("Use GetGoodsInfoAsync with explicit goods ids from ProductInfoMapping instead.")]
        public async Task<ApiGoodsListResponse> GetGoodsListByPidAsync(
            ApiGoodsListRequest request,
            CancellationToken cancellationToken = default)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            var url = GetCartDomain() + "/api/v1/external/cart/pre-init/goods-list-by-pid";
            return await _apiClient.PostAsync<ApiGoodsListResponse>(url, request, null, cancellationToken).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Gets the commodity information (API: /api/v1/external/cart/pre-init/goods-info).
        /// </summary>
        public async Task<ApiGoodsInfoResponse> GetGoodsInfoAsync(
            ApiGoodsInfoRequest request,
            CancellationToken cancellationToken = default)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // An empty goods list is rejected before anything is sent.
            if (request.G == null || request.G.Count == 0)
                throw new ArgumentException("Goods info request requires at least one goods item.", nameof(request));

            // Normalization changes the caller's request object. After the call, its Currency and
            // each item's Currency hold the trimmed upper-case form.
            request.Currency = NormalizeCurrency(request.Currency);
            // Any Ip the caller set is replaced with an empty string before sending.
            request.Ip = "";

            // The first invalid item throws, and any items before it have already had their
            // currency normalized.
            foreach (var item in request.G)
            {
                if (item == null)
                    throw new ArgumentException("Goods info request item cannot be null.", nameof(request));

                if (item.Id <= 0)
                    throw new ArgumentException("Goods info request item id must be greater than 0.", nameof(request));

                if (item.Pid <= 0)
                    throw new ArgumentException("Goods info request item pid must be greater than 0.", nameof(request));

                item.Currency = NormalizeCurrency(item.Currency);
                // An empty currency after normalization is allowed. For example, ' usd ' becomes
                // 'USD' and passes, while 'US' or 'EU1' throws.
                if (!string.IsNullOrEmpty(item.Currency) && !IsValidCurrencyCode(item.Currency))
                    throw new ArgumentException("Goods info request item currency must be a valid ISO currency code.", nameof(request));
            }

            // The request-level currency is checked only after every item passes, so an item error
            // is reported first.
            if (!string.IsNullOrEmpty(request.Currency) && !IsValidCurrencyCode(request.Currency))
                throw new ArgumentException("Goods info request currency must be a valid ISO currency code.", nameof(request));

            var url = GetCartDomain() + "/api/v1/external/cart/pre-init/goods-info";
            return await _apiClient.PostAsync<ApiGoodsInfoResponse>(url, request, null, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Null or whitespace-only input becomes an empty string, never null.
        /// </summary>
        private static string NormalizeCurrency(string currency)
        {
            return string.IsNullOrWhiteSpace(currency) ? "" : currency.Trim().ToUpperInvariant();
        }

        private static bool IsValidCurrencyCode(string currency)
        {
            // char.IsLetter accepts any Unicode letter, so three letters of any script pass. This
            // checks the shape of the code only, not whether it appears in the ISO list.
            return !string.IsNullOrEmpty(currency)
                && currency.Length == 3
                && currency.All(char.IsLetter);
            }
        }
    }
