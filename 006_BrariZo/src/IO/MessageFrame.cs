using System.Buffers.Binary;

namespace BrariZo.IO
{
    /// <summary>
    /// A message framed as a 4-byte little-endian length and then that many bytes, as both the
    /// browser's native messaging and the local-network channel to the phone carry them.
    /// </summary>
    public static class MessageFrame
    {
        /// <summary>
        /// Reads one message; null when the stream ends before a frame starts.
        /// </summary>
        public static async Task<byte[]?> ReadAsync(Stream stream, CancellationToken token)
        {
            var header = new byte[4];
            if (await stream.ReadAtLeastAsync(header, header.Length, false, token) < header.Length)
            {
                return null;
            }
            var message = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
            await stream.ReadExactlyAsync(message, token);
            return message;
        }

        /// <summary>
        /// The message with its length in front, to be written in one piece.
        /// </summary>
        public static byte[] Create(byte[] message)
        {
            var frame = new byte[4 + message.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, message.Length);
            message.CopyTo(frame, 4);
            return frame;
        }
    }
}
