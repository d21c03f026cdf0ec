/*
 * Encodes an ECPoint as 0x04 followed by X and Y, and decodes the fixed 65-byte layout back into a
 * point. Each coordinate goes through ToUnsignedByteArray first, so a 33-byte value with a leading
 * zero is written as 32 bytes.
 */
using System.Security.Cryptography;
using BrariZo.Crypto;
using System.Runtime.CompilerServices;

namespace BrariZo.Extensions
{
    public static class ECPointExtensions
    {
        public static byte[] ToX963(this ECPoint point)
        {
            var xBytes = point.X!.ToUnsignedByteArray();
            var yBytes = point.Y!.ToUnsignedByteArray();

            // The length follows the trimmed coordinates: two 32-byte values give 1 + 32 + 32 = 65
            // bytes, which is the layout FromX963 slices.
            byte[] data = new byte[xBytes.Count() + yBytes.Count() + 1];

            data[0] = 0x4; // uncompressed point
            Array.Copy(xBytes, 0, data, 1, xBytes.Count());
            Array.Copy(yBytes, 0, data, xBytes.Count() + 1, yBytes.Count());

            return data;
        }

        public static ECPoint FromX963(this byte[] data)
        {
            var x = RuntimeHelpers.GetSubArray(data, new Range(1, 33));
            var y = RuntimeHelpers.GetSubArray(data, new Range(33, 65));

            return new ECPoint
            {
                X = x,
                Y = y,
            };
        }
    }
}
