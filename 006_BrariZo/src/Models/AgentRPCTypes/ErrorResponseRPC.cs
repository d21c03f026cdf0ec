namespace BrariZo.Models.AgentRPCTypes
{
    /// <summary>
    /// The agent's answer to a call it does not know.
    /// </summary>
    public class ErrorResponseRPC : AgentRPC
    {
        public ErrorResponseRPC() : base(nameof(ErrorResponseRPC))
        {
        }
    }
}
