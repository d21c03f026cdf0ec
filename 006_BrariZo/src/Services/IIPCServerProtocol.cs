/*
 * Queues a BLE request for the IPC server and returns a boolean result asynchronously.
 */
using BrariZo.Models;
using System.Threading.Tasks;

namespace BrariZo.Services
{
    public interface IIPCServerProtocol
    {
        Task<bool> EnqueueBleRequest(BleRequest request);
    }
}
