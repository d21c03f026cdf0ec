/*
 * Computes the standard CRC-32 of a stream's remaining bytes, reading 4096-byte blocks and using a
 * 256-entry table built once when the class is first used.
 */
namespace BrariZo.Utils
{
    /// <summary>
    /// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320) of a stream's contents.
    /// </summary>
    public class CRC32
    {
        private static readonly uint[] Table = Enumerable.Range(0, 256).Select(n =>
        {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++)
                c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        public uint GetCrc32(Stream stream)
        {
            uint crc = 0xFFFFFFFF;
            var buffer = new byte[4096];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                for (int i = 0; i < read; i++)
                    crc = Table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
            // The final inversion means an empty stream gives 0, and "123456789" gives 0xCBF43926.
            return ~crc;
        }
    }
}
