namespace AlvoNor.Bluetooth
{
    /// <summary>
    /// Bluetooth SIG assigned numbers for the parts of a characteristic presentation format.
    /// </summary>
    internal static class PresentationFormats
    {
        /// <summary>
        /// GATT units (assigned numbers, "units" list).
        /// </summary>
        internal enum Units : ushort
        {
            Unitless = 0x2700
        }

        /// <summary>
        /// Who defines the description value of a presentation format.
        /// </summary>
        internal enum NamespaceId : byte
        {
            BluetoothSigAssignedNumber = 1
        }
    }
}
