namespace BrariZo.Models.AgentRPCTypes
{
    /// <summary>
    /// Tells the agent which browser the host serves.
    /// </summary>
    public class SetBrowserRequest : AgentRPC
    {
        public SetBrowserRequest() : base(nameof(SetBrowserRequest))
        {
        }

        public string Browser { get; set; }
    }
}
