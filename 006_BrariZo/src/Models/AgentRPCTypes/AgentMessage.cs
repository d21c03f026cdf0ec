using BrariZo.Models.AgentRPCTypes;

namespace BrariZo.Models
{
    /// <summary>
    /// One message on the agent's named pipe (browser host to agent), sent as UTF-8 JSON:
    /// { "Transaction": "...", "RPC": { "Type": "...", ... } }. Read with System.Text.Json defaults,
    /// so the names are case-sensitive.
    /// </summary>
    public class AgentMessage<T> where T : AgentRPC
    {
        public AgentMessage()
        {
        }

        public AgentMessage(string transaction, T rpc)
        {
            Transaction = transaction;
            RPC = rpc;
        }

        public string Transaction { get; set; }
        public T RPC { get; set; }
    }
}
