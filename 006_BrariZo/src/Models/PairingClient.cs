namespace BrariZo.Models
{
    /// <summary>
    /// A client paired by the installer, kept in the installer's vault.
    /// </summary>
    public class PairingClient
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string AuthenticationToken { get; set; }
        public LocalNetworkConfig? LocalNetworkConfig { get; set; }
        public KeySet Keys { get; set; } = new();

        public class KeySet
        {
            public PartyKeys Phone { get; set; } = new();
            public PartyKeys Client { get; set; } = new();
        }

        public class PartyKeys
        {
            public KeyPair Ecdh { get; set; } = new();
            public KeyPair Ecdsa { get; set; } = new();
        }

        /// <summary>
        /// Base64: Public is an X9.63 point, Private a CNG ECC private blob.
        /// </summary>
        public class KeyPair
        {
            public string Public { get; set; }
            public string? Private { get; set; }
        }
    }
}
