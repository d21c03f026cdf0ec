namespace BrariZo.Models.AgentRPCTypes
{
    /// <summary>
    /// The call carried by an AgentMessage. Type names it and decides how the agent handles it:
    /// SetBrowserRequest, GetPairingDataRequest, ConnectedEvent, DisconnectedEvent or
    /// ActivateWindowEvent. The events carry nothing else, so they are sent as a plain AgentRPC.
    /// </summary>
    public class AgentRPC
    {
        public AgentRPC()
        {
        }

        public AgentRPC(string type)
        {
            Type = type;
        }

        public string Type { get; set; }
    }
}
