/*
 * Describes a local network server that exchanges PhoneMessage and PhoneResponse values with a
 * connected client. It raises events for incoming messages and for connection changes, and it
 * sends text, bytes or phone messages. Pending replies are tracked as TaskCompletionSource objects
 * keyed by transaction through AddTask and RemoveTask.
 */
using BrariZo.Models;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace BrariZo.Services
{
    public interface ILocalServer
    {
        event Action<IClientMessage> MessageReceived;

        event Action Connected;

        event Action Disconnected;

        bool IsConnected { get; }

        /// <summary>
        /// Returns the first IPv4 address in the host's DNS entry, in list order, and throws if
        /// there is none.
        /// </summary>
        static IPAddress GetLocalIPAddress()
        {
            foreach (var ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList) if (ip.AddressFamily == AddressFamily.InterNetwork) return ip;
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }

        Task StartAsync(LocalNetworkConfig config);

        Task StopAsync();

        Task<PhoneResponse?> SendMessageAsync(PhoneMessage phoneMessage);

        void AddTask(string transaction, TaskCompletionSource<PhoneResponse> task);

        void RemoveTask(string transaction);

        Task<bool> SendMessageAsync(string message);

        Task<bool> SendMessageAsync(byte[] message);

        Task<bool> SendMessageAsync(string transaction, PhoneMessage phoneMessage);
    }
}
