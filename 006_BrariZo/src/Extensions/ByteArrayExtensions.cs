/*
 * Converts elliptic-curve public key bytes between forms. A 65-byte uncompressed point becomes a
 * DER SubjectPublicKeyInfo through a .NET ECDiffieHellman or ECDsa key on KeyShare.Curve.
 * Coordinate arrays are trimmed from 33 to 32 bytes, or padded from 32 to 33, around a single
 * leading zero byte.
 */
using System.Security.Cryptography;
using BrariZo.Crypto;
using System.Runtime.CompilerServices;

namespace BrariZo.Extensions
{
    public static class ByteArrayExtensions
    {
        public static byte[] FromX963ToX509(this byte[] data)
        {
            // Byte 0, the point-format prefix, is skipped. X is bytes 1–32 and Y is bytes 33–64,
            // so input shorter than 65 bytes makes GetSubArray throw, and anything after byte 64
            // is ignored.
            var x = RuntimeHelpers.GetSubArray(data, new Range(1, 33));
            var y = RuntimeHelpers.GetSubArray(data, new Range(33, 65));

            var ecPoint = new ECPoint
            {
                X = x,
                Y = y,
            };

            using var ecDiffieHellman = ECDiffieHellman.Create(new ECParameters
            {
                Curve = KeyShare.Curve,
                Q = ecPoint,
            });

            return ecDiffieHellman.ExportSubjectPublicKeyInfo();
        }

        public static byte[] FromX963ToX509Ecdsa(this byte[] data)
        {
            var x = RuntimeHelpers.GetSubArray(data, new Range(1, 33));
            var y = RuntimeHelpers.GetSubArray(data, new Range(33, 65));

            var ecPoint = new ECPoint
            {
                X = x,
                Y = y,
            };

            using var ecdsa = ECDsa.Create(new ECParameters
            {
                Curve = KeyShare.Curve,
                Q = ecPoint,
            });

            return ecdsa.ExportSubjectPublicKeyInfo();
        }

        public static byte[] ToUnsignedByteArray(this byte[] bytes)
        {
            // Only a 33-byte array whose first byte is zero is trimmed: 00 A1 … (33 bytes) becomes
            // A1 … (32 bytes). Other lengths, and 33-byte arrays starting non-zero, come back
            // unchanged, and an empty array throws on bytes[0].
            if (bytes[0] == 0 && bytes.Count() == 33)
            {
                byte[] unsignedByteArray = new byte[32];
                Array.Copy(bytes, 1, unsignedByteArray, 0, 32);
                bytes = unsignedByteArray;
            }

            return bytes;
        }

        public static byte[] FromUnsignedByteArray(this byte[] bytes)
        {
            // This reverses ToUnsignedByteArray: a 32-byte array gains a zero at index 0, and
            // every other length passes through as is.
            if (bytes.Length == 32)
            {
                byte[] unsignedByteArray = new byte[33];
                Array.Copy(bytes, 0, unsignedByteArray, 1, 32);
                return unsignedByteArray;
            }

            return bytes;
        }
    }
}
