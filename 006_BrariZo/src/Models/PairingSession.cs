using BrariZo.Crypto;
using BrariZo.Extensions;

namespace BrariZo.Models
{
    /// <summary>
    /// A pairing in progress: what the phone reads from the QR link to answer through the backend.
    /// </summary>
    public class PairingSession
    {
        public string Nonce { get; }
        public string DeviceId { get; }
        public string DeviceModel { get; }
        public ECDsaKeyPair EcdsaKey { get; }
        public byte[] SessionKey { get; }

        public PairingSession(string loginGuid, string deviceId, string deviceModel, ECDsaKeyPair ecdsaKey, byte[] sessionKey)
        {
            Nonce = loginGuid;
            DeviceId = deviceId;
            DeviceModel = deviceModel;
            EcdsaKey = ecdsaKey;
            SessionKey = sessionKey;
        }

        /// <summary>
        /// The QR content. The device model is already URL-encoded; the keys are base64url.
        /// </summary>
        public string GenerateLink()
        {
            return $"mysafe://pair?nonce={Nonce}&deviceId={DeviceId}&deviceModel={DeviceModel}" +
                $"&sessionKey={Base64Url(SessionKey)}&ecdsaPublicKey={Base64Url(EcdsaKey.Public.ToX963())}";
        }

        private static string Base64Url(byte[] data)
            => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
