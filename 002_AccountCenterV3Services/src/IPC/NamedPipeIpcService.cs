/*
 * Exchanges single-line text messages between local processes over named pipes, each named from a
 * fixed prefix and a product PID taken from the shared config. The listener loops on a background
 * task and accepts one client at a time. For each client it reads a JSON handshake line and checks
 * it against this process's own product config. It answers ACK or REJECT, and after ACK it reads
 * one message line and raises it as an event. The sender connects to the target's pipe, writes a
 * handshake built from the same config, and writes the message only if the reply is ACK.
 */
using AccountCenterV3.Utils.Config;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AccountCenterV3.Services.IPC
{
    /// <summary>
    /// SenderProductId carries the handshake PID as a decimal string, the same form
    /// SendMessageAsync accepts as its target.
    /// </summary>
    public class IpcMessageReceivedEventArgs : EventArgs
    {
        public string SenderProductId { get; set; }
        public string Message { get; set; }
    }

    public class NamedPipeIpcService : IIpcService, IDisposable
    {
        private const string PipePrefix = "AccountCenter_IPC_";
        /// <summary>
        /// A new source is created on each start; cancelling it disposes the waiting pipe server,
        /// which ends ListenAsync.
        /// </summary>
        private CancellationTokenSource _cts;
        private bool _isListening;

        public event EventHandler<IpcMessageReceivedEventArgs> OnMessageReceived;

        public void StartListening()
        {
            // A second call while already listening returns without starting another loop.
            if (_isListening) return;
            
            // Only start listening if we have a valid PID configured
            if (ConfigManager.Instance.ProductPid <= 0) return;

            // The token goes both to the loop and to Task.Run, so a loop cancelled before it is
            // scheduled never runs.
            _cts = new CancellationTokenSource();
            _isListening = true;
            Task.Run(() => ListenAsync(_cts.Token), _cts.Token);
        }

        public void StopListening()
        {
            if (!_isListening) return;
            // Cancel fires the registration in ListenAsync that disposes the pipe server, which
            // unblocks a pending connection wait.
            _cts?.Cancel();
            _isListening = false;
        }

        private async Task ListenAsync(CancellationToken token)
        {
            // The PID is read once per loop, so a config change renames the pipe only after
            // listening is restarted.
            string pipeName = $"{PipePrefix}{ConfigManager.Instance.ProductPid}";

            while (!token.IsCancellationRequested)
            {
                try
                {
                    // A new server stream is created for each client and disposed after that
                    // exchange.
                    using (var pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    using (token.Register(pipeServer.Dispose))
                    {
                        // If the token fires here, the registered Dispose makes this wait throw;
                        // the catch blocks then see the cancelled token and the loop condition
                        // ends the loop.
                        await Task.Factory.FromAsync(pipeServer.BeginWaitForConnection, pipeServer.EndWaitForConnection, null);
                        
                        // Covers a connection that completes at the same moment cancellation is
                        // requested.
                        if (token.IsCancellationRequested) break;

                        // leaveOpen is true on both reader and writer so disposing one does not
                        // close the stream the other still uses; the pipe's own using block closes
                        // it.
                        using (var reader = new StreamReader(pipeServer, Encoding.UTF8, false, 1024, true))
                        using (var writer = new StreamWriter(pipeServer, Encoding.UTF8, 1024, true) { AutoFlush = true })
                        {
                            var incomingHandshakeJson = await reader.ReadLineAsync();
                            if (string.IsNullOrEmpty(incomingHandshakeJson))
                            {
                                // An empty line, or null from a client that closed early, gets no
                                // reply; continue disposes this pipe and waits for the next
                                // client.
                                continue;
                            }

                            // Malformed JSON throws here and reaches the general catch, which
                            // pauses one second before listening again.
                            IpcHandshake handshake = JsonConvert.DeserializeObject<IpcHandshake>(incomingHandshakeJson);
                            if (IsAuthorized(handshake))
                            {
                                // First handshake Ack (Server -> Client)
                                await writer.WriteLineAsync("ACK");

                                // Client -> Server Message
                                var message = await reader.ReadLineAsync();
                                
                                if (!string.IsNullOrEmpty(message))
                                {
                                    // Handlers run synchronously on the listener task, so the next
                                    // client is not accepted until they return.
                                    OnMessageReceived?.Invoke(this, new IpcMessageReceivedEventArgs 
                                    { 
                                        SenderProductId = handshake.Pid.ToString(),
                                        Message = message 
                                    });
                                }
                            }
                            else
                            {
                                // A rejected client gets REJECT and no message line is read from
                                // it.
                                await writer.WriteLineAsync("REJECT");
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception)
                {
                    // Suppress and restart loop to keep pipe server alive
                    if (!token.IsCancellationRequested)
                    {
                        // The one-second pause prevents a tight loop when the same error repeats;
                        // a cancellation during the pause is thrown from inside this catch, so it
                        // leaves ListenAsync instead of reaching the handler above.
                        await Task.Delay(1000, token);
                    }
                }
            }
        }

        /// <summary>
        /// Requires equal BrandId on both sides, then applies role rules; in either role, a
        /// positive LegacyParentPid equal to this product's Pid also passes. Example: self is Combo
        /// Primary with Pid 10 and the sender is Single with SubPids [10], so the result is true;
        /// with SubPids [11] and LegacyParentPid 0 it is false.
        /// </summary>
        private bool IsAuthorized(IpcHandshake sender)
        {
            // A JSON line holding the literal null deserializes to null and is rejected here.
            if (sender == null) return false;

            var selfConfig = ConfigManager.Instance.Product;
            if (selfConfig == null) return false;

            if (sender.BrandId != selfConfig.BrandId)
            {
                return false;
            }

            // 场景 1：我是主容器，正在接收应用的连接
            // 接受来自单品应用的连接 (rule: 0, 2) 且 子 PID 包含我
            if (selfConfig.ProductType == ProductType.Combo && selfConfig.ComboRole == ComboProductRole.Primary)
            {
                // A missing SubPids list is treated as empty so Contains cannot throw.
                var senderSubPids = sender.SubPids ?? new List<int>();
                if ((sender.ProductType == ProductType.Single || sender.ProductType == ProductType.Combo) && 
                    senderSubPids.Contains(selfConfig.Pid)) 
                {
                    return true;
                }
                // Fallback for senders that name this product through LegacyParentPid; zero or
                // negative values never match.
                return sender.LegacyParentPid > 0 && sender.LegacyParentPid == selfConfig.Pid;
            }
            // 场景 2：我是单品应用，正在接收主容器的连接
            // 接受来自主容器 (rule: 2) 且 主 PID 在我的子 PID 列表中
            else
            {
                var selfSubPids = selfConfig.SubPids ?? new List<int>();
                if (sender.ProductType == ProductType.Combo && 
                    sender.ComboRole == ComboProductRole.Primary &&
                    selfSubPids.Contains(sender.Pid)) 
                {
                    return true;
                }
                return sender.LegacyParentPid > 0 && sender.LegacyParentPid == selfConfig.Pid;
            }
        }

        public async Task<bool> SendMessageAsync(string targetProductId, string message, CancellationToken cancellationToken = default)
        {
            // The target must parse as a positive integer: "42" maps to pipe AccountCenter_IPC_42,
            // while "", "abc" or "0" return false without connecting.
            if (string.IsNullOrEmpty(targetProductId) || !int.TryParse(targetProductId, out int targetPid) || targetPid <= 0)
            {
                return false;
            }

            string pipeName = $"{PipePrefix}{targetPid}";

            try
            {
                // The Connect call below is synchronous and blocks the caller for up to three
                // seconds before throwing TimeoutException.
                using (var pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous))
                {
                    // Attempt connection with timeout
                    pipeClient.Connect(3000);
                    
                    using (var writer = new StreamWriter(pipeClient, Encoding.UTF8, 1024, true) { AutoFlush = true })
                    using (var reader = new StreamReader(pipeClient, Encoding.UTF8, false, 1024, true))
                    {
                        // Config is checked after connecting, so a null config still opens and
                        // closes a connection; the listener then reads a null handshake and moves
                        // on.
                        var selfConfig = ConfigManager.Instance.Product;
                        if (selfConfig == null)
                        {
                            return false;
                        }

                        // First step: handshake
                        var senderHandshake = new IpcHandshake
                        {
                            Pid = selfConfig.Pid,
                            ProductType = selfConfig.ProductType,
                            ComboRole = selfConfig.ComboRole,
                            BrandId = selfConfig.BrandId,
                            SubPids = selfConfig.SubPids ?? new List<int>()
                        };

                        // LegacyParentPid is not set here, so it serializes as 0.
                        await writer.WriteLineAsync(JsonConvert.SerializeObject(senderHandshake));
                        
                        // Wait for authorization from receiver
                        var response = await reader.ReadLineAsync();
                        
                        // Any other reply, including REJECT or null from a closed pipe, falls
                        // through to return false.
                        if (response == "ACK")
                        {
                            await writer.WriteLineAsync(message);
                            // True means the line was written after ACK, not that the listener
                            // processed it; the listener sends no reply to the message.
                            return true;
                        }
                    }
                }
            }
            catch (TimeoutException)
            {
                // Timeouts, pipe errors and I/O failures all become false; nothing is rethrown to
                // the caller.
                return false;
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        public void Dispose()
        {
            // The listen loop is cancelled before its token source is disposed.
            StopListening();
            _cts?.Dispose();
        }
    }

    /// <summary>
    /// Wire form of the handshake line, with Newtonsoft.Json property names as declared.
    /// </summary>
    internal class IpcHandshake
    {
        public int Pid { get; set; }
        public ProductType ProductType { get; set; }
        public ComboProductRole ComboRole { get; set; }
        public int BrandId { get; set; }
        /// <summary>
        /// Null when the sender omits it; IsAuthorized substitutes an empty list.
        /// </summary>
        public List<int> SubPids { get; set; }
        public int LegacyParentPid { get; set; }
    }
}
