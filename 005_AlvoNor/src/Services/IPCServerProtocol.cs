/*
 * Hands a Bluetooth LE request to the GATT server. It returns false without queuing when the
 * support check fails, and true once the request is enqueued.
 */
using AlvoNor.Bluetooth;
using BrariZo.Models;
using BrariZo.Services;
using System.Threading.Tasks;

namespace AlvoNor.Services
{
    public class IPCServerProtocol : IIPCServerProtocol
    {
        public async Task<bool> EnqueueBleRequest(BleRequest request)
        {
            var supportResult = await GattServer.CheckSupportAsync();

            if (supportResult.Success == false)
                return false;

            await GattServer.EnqueueRequestAsync(request);

            return true;
        }
    }
}
