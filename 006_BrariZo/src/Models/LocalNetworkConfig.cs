namespace BrariZo.Models
{
    /// <summary>
    /// Where the local server listens for the phone, as the phone sends it at pairing.
    /// </summary>
    public class LocalNetworkConfig
    {
        public int Port { get; set; }

        /// <summary>
        /// The address to listen on; when empty, the machine's first IPv4 address
        /// (ILocalServer.GetLocalIPAddress) is used.
        /// </summary>
        public string? Address { get; set; }
    }
}
