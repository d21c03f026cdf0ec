/*
 * Exposes a lookup of the pairing client and an asynchronous removal that returns a boolean.
 */
using BrariZo.Models;
using System.Threading.Tasks;

namespace BrariZo.Services
{
    public interface IExternalPairingService
    {
        Task<bool> RemoveClientIfExists();
        PairingClient GetRequiredClientOrDefault();
    }
}
