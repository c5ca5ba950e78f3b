/*
 * Contract for messaging between processes: it starts and stops listening, sends text to a product
 * id, and raises an event for each received message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AccountCenterV3.Services.IPC
{
    public interface IIpcService
    {
        void StartListening();
        void StopListening();
        Task<bool> SendMessageAsync(string targetProductId, string message, CancellationToken cancellationToken = default);
        event EventHandler<IpcMessageReceivedEventArgs> OnMessageReceived;
    }
}
