using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Utils.Config;
using Newtonsoft.Json;

namespace AccountCenterV3.Services.Clients
{
    /// <summary>
    /// HTTP 传输：相对地址拼接 ConfigManager.Instance.ApiBaseUrl，绝对地址原样使用；JSON 由 Newtonsoft 读写。
    /// 超时抛出 TimeoutException，网络失败抛出 HttpRequestException。
    /// </summary>
    public class ApiClient : IApiClient
    {
        /// <summary>
        /// The client's own timeout is infinite, so only the per-request `_timeout` applies.
        /// Because that timer lives in a linked token source, the catch below can tell a timeout
        /// apart from cancellation by the caller.
        /// </summary>
        private static readonly HttpClient SharedHttpClient = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        private readonly TimeSpan _timeout = TimeSpan.FromSeconds(30);

        public async Task<T> GetAsync<T>(string url, IDictionary<string, string> headers = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var result = await GetWithResponseAsync<T>(url, headers, cancellationToken).ConfigureAwait(false);
            // Only the data is wanted here, so the response is disposed at once.
            // `GetWithResponseAsync` instead hands the response to its caller, who must dispose
            // it.
            result.Response.Dispose();
            return result.Data;
        }

        public async Task<T> PostAsync<T>(string url, object content, IDictionary<string, string> headers = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var result = await SendAsync<T>(HttpMethod.Post, url, content, headers, cancellationToken).ConfigureAwait(false);
            result.Response.Dispose();
            return result.Data;
        }

        public async Task<T> PutAsync<T>(string url, object content, IDictionary<string, string> headers = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var result = await SendAsync<T>(HttpMethod.Put, url, content, headers, cancellationToken).ConfigureAwait(false);
            result.Response.Dispose();
            return result.Data;
        }

        public Task<GetWithResponseResult<T>> GetWithResponseAsync<T>(string url, IDictionary<string, string> headers = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync<T>(HttpMethod.Get, url, null, headers, cancellationToken);
        }

        private async Task<GetWithResponseResult<T>> SendAsync<T>(HttpMethod method, string url, object content, IDictionary<string, string> headers, CancellationToken cancellationToken)
        {
            using (var request = new HttpRequestMessage(method, ResolveUrl(url)))
            using (var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                if (content != null)
                {
                    // Newtonsoft keeps anonymous-object property names as written, so callers
                    // spell the JSON keys themselves.
                    request.Content = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
                }

                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        // Content-Type belongs to the content headers; HttpRequestMessage refuses it on the request.
                        if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            // On a request with no body, a Content-Type header is dropped.
                            if (request.Content != null)
                            {
                                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(header.Value);
                            }
                            continue;
                        }

                        // A header that the request headers refuse, such as a content header, is
                        // skipped without an error.
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }

                // The default completion option buffers the body inside `SendAsync`, so the 30 s
                // covers both the headers and the download.
                timeoutSource.CancelAfter(_timeout);
                HttpResponseMessage response;
                string body;
                try
                {
                    response = await SharedHttpClient.SendAsync(request, timeoutSource.Token).ConfigureAwait(false);
                    body = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    throw new TimeoutException("Request to " + request.RequestUri + " timed out after " + _timeout.TotalSeconds + " s.");
                }

                T data;
                try
                {
                    // A blank body gives `default(T)`, which is null for reference types.
                    data = string.IsNullOrWhiteSpace(body) ? default(T) : JsonConvert.DeserializeObject<T>(body);
                }
                catch (JsonException) when (!response.IsSuccessStatusCode)
                {
                    response.Dispose();
                    throw new HttpRequestException("HTTP " + (int)response.StatusCode + " from " + request.RequestUri);
                }

                // An error status whose body parsed is returned as data, so callers can read the
                // server's own code. Only an error status with no data throws.
                if (data == null && !response.IsSuccessStatusCode)
                {
                    response.Dispose();
                    throw new HttpRequestException("HTTP " + (int)response.StatusCode + " from " + request.RequestUri);
                }

                return new GetWithResponseResult<T> { Data = data, Response = response };
            }
        }

        private static Uri ResolveUrl(string url)
        {
            // Only http(s) counts as absolute: on Mono a path such as "/api/v1/x" parses as an absolute file URI.
            if (Uri.TryCreate(url, UriKind.Absolute, out var absolute)
                && (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps))
            {
                return absolute;
            }

            var baseUrl = (ConfigManager.Instance.ApiBaseUrl ?? string.Empty).TrimEnd('/');
            return new Uri(baseUrl + "/" + (url ?? string.Empty).TrimStart('/'));
        }
    }
}
