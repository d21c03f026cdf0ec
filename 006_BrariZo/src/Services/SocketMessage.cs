/*
 * Wraps a raw byte payload that is set only at initialization.
 */
namespace BrariZo.Services
{
    public class SocketMessage : IClientMessage
    {
        public byte[] Message { get;  init; }
    }
}
