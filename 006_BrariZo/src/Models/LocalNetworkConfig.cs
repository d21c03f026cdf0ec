namespace BrariZo.Models
{
    /// <summary>
    /// Where the local server listens for the phone, as the phone sends it at pairing.
    /// </summary>
    public class LocalNetworkConfig
    {
        public int Port { get; set; }
    }
}
