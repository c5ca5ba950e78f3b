/*
 * Tests two parts of AccountCenterV3: the named-pipe link that AccountCenterManager starts on
 * Init, and the order and goods services. The pipe tests write a product config with WriteConfig,
 * start the manager with InitManagerAsync, and then reach its pipe, named after the product id,
 * either through a second NamedPipeIpcService or with a raw handshake line. The shop tests give
 * OrderService a CannedApiClient to see the URL, headers and body it sends and how it flattens the
 * reply, or check that ProductService refuses a bad request. Dispose stops the listener before the
 * base cleanup, so it does not outlive the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AccountCenterV3.Services;
using AccountCenterV3.Services.Clients;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Services.IPC;
using AccountCenterV3.Services.Models;
using AccountCenterV3.Services.Services;
using AccountCenterV3.Utils.Config;
using Newtonsoft.Json;
using Xunit;

namespace Security.Tests.AccountCenterV3Services
{
    /// <summary>
    /// The named pipe that Init starts between a combo product and its single products, and what
    /// ProductService and OrderService do around their calls to the fixed shop hosts.
    /// </summary>
    [Collection("ConfigManager")]
    public class PipeAndShopTests : StandInTestBase
    {
        /// <summary>
        /// The combo product set up in the first test, and the combo primary listed in the single
        /// product's SubPids in the second.
        /// </summary>
        private const int ComboPid = 7401;

        [Fact]
        public async Task A_message_sent_over_the_pipe_reaches_the_listening_product()
        {
            // Sets this process up as a combo primary listening as ComboPid, so the message below
            // is sent to itself.
            WriteConfig(ComboPid, "\"ProductType\":\"Combo\",\"ComboRole\":\"Primary\",\"SubPids\":[" + ComboPid + "]");
            await InitManagerAsync();
            var received = new TaskCompletionSource<IpcMessageReceivedEventArgs>();
            // TrySetResult keeps the first message; a later one cannot throw.
            AccountCenterManager.Instance.IpcService.OnMessageReceived += (sender, e) => received.TrySetResult(e);

            // A fresh service sends to the listener of the target product id.
            var sent = await new NamedPipeIpcService().SendMessageAsync(ComboPid.ToString(), "refresh-login");

            Assert.True(sent);
            // Waits at most 5 seconds. On timeout WhenAny returns the delay task, and Assert.Same
            // fails.
            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(5000)));
            Assert.Equal("refresh-login", received.Task.Result.Message);
            // The sender is ComboPid because this process is set up as that product.
            Assert.Equal(ComboPid.ToString(), received.Task.Result.SenderProductId);
        }

        [Fact]
        public async Task A_single_product_accepts_only_its_own_brands_combo_primary_listed_in_its_sub_pids()
        {
            const int singlePid = 7402;
            WriteConfig(singlePid, "\"ProductType\":\"Single\",\"SubPids\":[" + ComboPid + "]");
            await InitManagerAsync();
            // The one combo handshake that fits: its pid is in SubPids, its role is Primary and
            // its brand is the same.
            var combo = new IpcHandshake { Pid = ComboPid, ProductType = ProductType.Combo, ComboRole = ComboProductRole.Primary, BrandId = BrandId };

            // A single product whose LegacyParentPid names this product is accepted too.
            Assert.Equal("ACK", Handshake(singlePid, new IpcHandshake { Pid = 1, ProductType = ProductType.Single, BrandId = BrandId, LegacyParentPid = singlePid }));
            Assert.Equal("ACK", Handshake(singlePid, combo));
            // Each of these refusals changes one field of the accepted combo: the brand, the pid
            // (not in SubPids), the role.
            Assert.Equal("REJECT", Handshake(singlePid, new IpcHandshake { Pid = ComboPid, ProductType = ProductType.Combo, ComboRole = ComboProductRole.Primary, BrandId = BrandId + 1 }));
            Assert.Equal("REJECT", Handshake(singlePid, new IpcHandshake { Pid = ComboPid + 9, ProductType = ProductType.Combo, ComboRole = ComboProductRole.Primary, BrandId = BrandId }));
            Assert.Equal("REJECT", Handshake(singlePid, new IpcHandshake { Pid = ComboPid, ProductType = ProductType.Combo, ComboRole = ComboProductRole.Secondary, BrandId = BrandId }));
        }

        /// <summary>
        /// Another product's side of the handshake: one JSON line, one answer line. Under Mono a pipe
        /// is a socket that the listener closes and opens again for each client, so a client that
        /// comes in between is reset and tries again.
        /// </summary>
        private static string Handshake(int targetPid, IpcHandshake handshake)
        {
            // At most five attempts: an IOException on the first four sleeps 200 ms and retries,
            // and on the fifth it escapes and fails the test.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    using (var pipe = new NamedPipeClientStream(".", "AccountCenter_IPC_" + targetPid, PipeDirection.InOut))
                    {
                        // If no listener appears within 3 seconds, Connect throws a
                        // TimeoutException, which is not retried.
                        pipe.Connect(3000);
                        // AutoFlush sends the line at once. The writer and reader are never
                        // disposed, so neither closes the pipe before the answer is read; the
                        // using disposes the pipe.
                        new StreamWriter(pipe, Encoding.UTF8) { AutoFlush = true }.WriteLine(JsonConvert.SerializeObject(handshake));
                        return new StreamReader(pipe, Encoding.UTF8).ReadLine();
                    }
                }
                catch (IOException) when (attempt < 5)
                {
                    Thread.Sleep(200);
                }
            }
        }

        [Fact]
        public async Task Orders_are_asked_of_the_cart_host_with_the_token_and_flattened()
        {
            // The reply holds one real item, a null item, a null items list and a null list entry;
            // after flattening only the real item should remain.
            var cart = new CannedApiClient("{\"code\":200,\"data\":{\"list\":[{\"items\":[{\"pid\":5,\"expired_time\":1900000000,\"auth_unit\":\"Year\"},null]},{\"items\":null},null]}}");

            // The email has spaces around it, and the body sent must hold it trimmed.
            var orders = await new OrderService(cart, "order-token").GetGoodsAuthAsync(" user@example.com ");

            // The service posts to this fixed cart-host path, with its token in a token header.
            Assert.Equal("https://cart-test.checkout-hub.example/api/v1/external/order/list", cart.Url);
            Assert.Equal("order-token", cart.Headers["token"]);
            Assert.Equal("user@example.com", ((ApiOrderListRequest)cart.Content).Email);
            var order = Assert.Single(orders);
            Assert.Equal(5, order.Pid);
            Assert.Equal(GoodsAuthUnit.Year, order.AuthUnit);
        }

        [Fact]
        public async Task A_goods_request_is_normalised_and_refused_before_the_shop_host_is_called()
        {
            var request = new ApiGoodsInfoRequest
            {
                Currency = " usd ",
                G = new List<ApiGoodsInfoRequestItem> { new ApiGoodsInfoRequestItem { Id = 3, Pid = 5, Currency = " eur " }, new ApiGoodsInfoRequestItem { Id = 0, Pid = 5 } }
            };

            // Item Id 0 is refused with ArgumentException, and by then the currencies of the
            // request object have already been trimmed and upper-cased.
            await Assert.ThrowsAsync<ArgumentException>(() => new ProductService(new ApiClient()).GetGoodsInfoAsync(request));
            Assert.Equal("USD", request.Currency);
            Assert.Equal("EUR", request.G[0].Currency);
            // An empty goods list is refused as well.
            await Assert.ThrowsAsync<ArgumentException>(() => new ProductService(new ApiClient()).GetGoodsInfoAsync(new ApiGoodsInfoRequest { G = new List<ApiGoodsInfoRequestItem>() }));
        }

        public override void Dispose()
        {
            // IpcService may be null when this test never initialised the manager.
            AccountCenterManager.Instance.IpcService?.StopListening();
            base.Dispose();
        }

        /// <summary>Stands for the cart host: records the call and answers with the given JSON.</summary>
        private sealed class CannedApiClient : IApiClient
        {
            private readonly string _answer;

            public CannedApiClient(string answer) => _answer = answer;

            public string Url { get; private set; }
            public object Content { get; private set; }
            public IDictionary<string, string> Headers { get; private set; }

            /// <summary>
            /// Records the last call and deserialises the canned JSON into whatever T the service
            /// asks for.
            /// </summary>
            public Task<T> PostAsync<T>(string url, object content, IDictionary<string, string> headers = null, CancellationToken cancellationToken = default(CancellationToken))
            {
                Url = url;
                Content = content;
                Headers = headers;
                return Task.FromResult(JsonConvert.DeserializeObject<T>(_answer));
            }

            /// <summary>
            /// The other verbs throw NotSupportedException, so a service call through any of them
            /// fails the test.
            /// </summary>
            public Task<T> GetAsync<T>(string url, IDictionary<string, string> headers = null, CancellationToken cancellationToken = default(CancellationToken)) => throw new NotSupportedException();
            public Task<T> PutAsync<T>(string url, object content, IDictionary<string, string> headers = null, CancellationToken cancellationToken = default(CancellationToken)) => throw new NotSupportedException();
            public Task<GetWithResponseResult<T>> GetWithResponseAsync<T>(string url, IDictionary<string, string> headers = null, CancellationToken cancellationToken = default(CancellationToken)) => throw new NotSupportedException();
        }
    }
}
