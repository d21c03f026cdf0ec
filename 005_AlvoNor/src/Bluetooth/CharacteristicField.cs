/*
 * Enumerates four Bluetooth characteristic fields, numbered 0 to 3 by declaration order.
 */
namespace AlvoNor.Bluetooth;
internal enum CharacteristicField
{
    Device,
    Transaction,
    Signature,
    Processed
}
