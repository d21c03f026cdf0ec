/*
 * A message to the phone; SocketServer sends it as JSON and matches the reply by its Transaction.
 */
namespace BrariZo.Models
{
    public class PhoneMessage
    {
        public string DeviceId { get; set; }
        public bool BLE { get; set; }
        public string PublickKey { get; set; }
        public string Payload { get; set; }
        public string Signature { get; set; }
        public string Transaction { get; set; }
        public string Version { get; set; }
    }
}
