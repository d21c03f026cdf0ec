namespace BrariZo.Models
{
    /// <summary>
    /// A request the phone reads over Bluetooth.
    /// </summary>
    public struct BleRequest
    {
        public string Device { get; set; }
        public string Transaction { get; set; }
        public string Signature { get; set; }
    }
}
