namespace BrariZo.Models.AgentRPCTypes
{
    /// <summary>
    /// The extension asks for pairing data; it names the browser it runs in.
    /// </summary>
    public class GetPairingDataRequest : AgentRPC
    {
        public GetPairingDataRequest() : base(nameof(GetPairingDataRequest))
        {
        }

        public string Browser { get; set; }
    }
}
