/*
 * Fetches a user's orders from an external cart service. The constructor fixes the API client and
 * a token. GetGoodsAuthAsync posts the trimmed email to an order-list endpoint whose host depends
 * on the active environment, sends the token in a header, and flattens the grouped response into
 * one list of order items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AccountCenterV3.Services.Clients;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Services.Models;
using AccountCenterV3.Utils.Config;

namespace AccountCenterV3.Services.Services
{
    /// <summary>
    /// Order service.
    /// </summary>
    public class OrderService
    {
        /// <summary>
        /// Default for the constructor's token argument. It is non-blank, so it passes the
        /// constructor check and callers that omit the token still get an instance.
        /// </summary>
        private const string DefaultOrderApiToken = "YOUR_ORDER_API_TOKEN";

        private readonly IApiClient _apiClient;
        private readonly string     _apiToken;

        public OrderService(IApiClient apiClient, string apiToken = DefaultOrderApiToken)
        {
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _apiToken  = string.IsNullOrWhiteSpace(apiToken)
                ? throw new ArgumentException("Order API token cannot be empty.", nameof(apiToken))
                : apiToken;
        }

        /// <summary>
        /// Gets user order list from the Cart/Order external API.
        /// </summary>
        public async Task<List<ApiOrderItem>> GetGoodsAuthAsync(
            string            userEmail,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(userEmail))
                throw new ArgumentException("User email cannot be empty.", nameof(userEmail));

            // Production selects the live cart host; every other environment value falls to the
            // test host.
            var cartDomain = ConfigManager.Instance.ActiveEnvironment == EnvironmentType.Production
                ? "https://cart.checkout-hub.example"
                : "https://cart-test.checkout-hub.example";
            var url = cartDomain + "/api/v1/external/order/list";

            var request = new ApiOrderListRequest
            {
                Email = userEmail.Trim()
            };

            var headers = new Dictionary<string, string>
            {
                { "Content-Type", "application/json" },
                { "token", _apiToken }
            };

            var response = await _apiClient
                .PostAsync<ApiOrderListResponse>(url, request, headers, cancellationToken)
                .ConfigureAwait(false);

            // A null at any of response, Data or List yields an empty list rather than null.
            // Groups whose Items is null are skipped, as are null items, so groups holding 2 and 3
            // valid items give one list of 5 in group order.
            return response?.Data?.List?
                .Where(group => group?.Items != null)
                .SelectMany(group => group.Items)
                .Where(item => item != null)
                .ToList() ?? new List<ApiOrderItem>();
        }
    }
}
