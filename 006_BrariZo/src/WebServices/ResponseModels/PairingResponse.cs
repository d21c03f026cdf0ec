/*
 * Holds a pairing payload and an authentication token as two settable strings.
 */
namespace BrariZo.WebServices.ResponseModels
{
    public class PairingResponse
    {
        public string PairingPayload { get; set; }
        public string AuthenticationToken { get; set; }
    }
}
