/*
 * The phone's reply; SocketServer sets IsLocalNetworkResponse when it came over the local socket.
 */
namespace BrariZo.Models
{
    public class PhoneResponse
    {
        public string? Payload { get; set; }
        public string Signature { get; set; }
        public bool IsLocalNetworkResponse { get; set; }
    }
}
