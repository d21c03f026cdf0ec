/*
 * Holds what a paired session needs: the auth token, the device id, its own ECDSA key pair, the
 * phone's public keys in two different encodings, and local-network settings.
 */
using BrariZo.Crypto;

namespace BrariZo.Models
{
    public class Session
    {
        public string AuthToken { get; set; }
        public string DeviceId { get; set; }
        public ECDsaKeyPair EcdsaKey { get; set; }
        /// <summary>Base64 X.509 SubjectPublicKeyInfo.</summary>
        public string PhoneEcdhPublicKey { get; set; }
        /// <summary>Base64 X9.63 point.</summary>
        public string PhoneEcdsaPublicKey { get; set; }
        public LocalNetworkConfig? LocalNetworkConfig { get; set; }
    }
}
