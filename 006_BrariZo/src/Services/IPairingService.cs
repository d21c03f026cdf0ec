/*
 * Pairing contract: InitPairing returns a session that FinalizePairing completes with a response,
 * and two checks report pairing state.
 */
using BrariZo.Models;
using BrariZo.WebServices.ResponseModels;

namespace BrariZo.Services
{
    public interface IPairingService
    {
        PairingSession InitPairing();
        void FinalizePairing(PairingResponse response);
        void Logout();
        bool CheckIfPaired();
        bool CheckIfPairedWithInstaller();
    }
}
