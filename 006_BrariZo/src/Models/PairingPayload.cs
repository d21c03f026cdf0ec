namespace BrariZo.Models
{
    /// <summary>
    /// What the phone encrypts with the pairing session key. The keys are base64 X9.63 points.
    /// </summary>
    public class PairingPayload
    {
        public string EcdhPublicKey { get; set; }
        public string EcdsaPublicKey { get; set; }
        public LocalNetworkConfig? LocalNetworkConfig { get; set; }
    }
}
