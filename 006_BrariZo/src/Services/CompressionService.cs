/*
 * Converts data between plain and Deflate-compressed form, and for files also undoes AES-GCM
 * encryption. DecryptAndDecompressFile decrypts the input record by record into a temporary file,
 * then hands that file to DecompressFile, which inflates it into the final output. CompressData
 * and DecompressData do the same Deflate work in memory, on UTF-8 text carried as Base64. Both
 * inflating paths copy through CopyStream.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using BrariZo.Crypto;

namespace BrariZo.Services
{
    public sealed class CompressionService : ICompressionService
    {
        public void DecryptAndDecompressFile(string inFile, string outFile, byte[] key)
        {
            // Decrypted but still compressed bytes go to this side file next to the output, and it
            // is deleted once inflation has finished.
            string tempFile = outFile + ".temp";

            using (var outStream = new FileStream(tempFile, FileMode.Create))
            {
                using (FileStream inStream = new FileStream(inFile, FileMode.Open))
                {
                    using (AesGcm gcm = new AesGcm(key))
                    {
                        // Each read takes at most one record: up to BUFFER_SIZE bytes of
                        // ciphertext, then the tag, then the nonce at the end.
                        var buffer = new byte[KeyShare.BUFFER_SIZE + KeyShare.IV_LENGTH_BYTES + KeyShare.TAG_LENGTH_BYTES];
                        int read;
                        while ((read = inStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // For a read of r bytes, the record is split from its end: the nonce
                            // is the last IV_LENGTH_BYTES, the tag is the TAG_LENGTH_BYTES before
                            // those, and the ciphertext is the first r minus both lengths. The
                            // plaintext is the same length as the ciphertext, because GCM adds no
                            // padding.
                            var nonce = buffer.AsSpan(read - KeyShare.IV_LENGTH_BYTES, KeyShare.IV_LENGTH_BYTES);
                            var tag = buffer.AsSpan(read - KeyShare.IV_LENGTH_BYTES - KeyShare.TAG_LENGTH_BYTES, KeyShare.TAG_LENGTH_BYTES);
                            var ciphertext = buffer.AsSpan(0, read - KeyShare.IV_LENGTH_BYTES - KeyShare.TAG_LENGTH_BYTES);
                            var plaintext = new byte[ciphertext.Length];
                            // A wrong key or an altered record makes Decrypt throw, which ends the
                            // method before anything is inflated.
                            gcm.Decrypt(nonce, ciphertext, tag, plaintext);
                            outStream.Write(plaintext);
                        }
                    }
                }
                // Flushing and closing the temporary file first puts all its bytes on disk and
                // releases the handle, so DecompressFile can open it.
                outStream.Flush();
                outStream.Close();
                DecompressFile(tempFile, outFile);
                File.Delete(tempFile);
            }
        }

        public void DecompressFile(string inFile, string outFile)
        {
            using (FileStream fileToDecompress = new FileStream(inFile, FileMode.Open))
            using (FileStream outputFile = new FileStream(outFile, FileMode.Create))
            using (DeflateStream decompressionStream = new DeflateStream(fileToDecompress, CompressionMode.Decompress))
            {
                CopyStream(decompressionStream, outputFile);
            }
        }

        /// <summary>
        /// The Deflate stream must be disposed before ToArray, because disposal writes its final
        /// block; the MemoryStream still yields its bytes after the Deflate stream has closed it.
        /// </summary>
        public string CompressData(string data)
        {
            byte[] dataArr = Encoding.UTF8.GetBytes(data);
            using (MemoryStream outputStream = new MemoryStream())
            {
                using (DeflateStream compressionStream = new DeflateStream(outputStream, CompressionMode.Compress, false))
                {
                    compressionStream.Write(dataArr, 0, dataArr.Length);
                }
                return Convert.ToBase64String(outputStream.ToArray());
            }
        }

        public string DecompressData(string compressedData)
        {
            // Input that is not Base64 throws FormatException here, before any inflating.
            byte[] compressedDataBytes = Convert.FromBase64String(compressedData);
            using (MemoryStream inputStream = new MemoryStream(compressedDataBytes))
            {
                using (MemoryStream outputStream = new MemoryStream())
                {
                    using (DeflateStream decompressionStream = new DeflateStream(inputStream, CompressionMode.Decompress))
                    {
                        CopyStream(decompressionStream, outputStream);
                    }
                    return Encoding.UTF8.GetString(outputStream.ToArray());
                }
            }
        }

        private void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[4096];
            int numRead;
            while ((numRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, numRead);
            }
            output.Flush();
        }
    }
}
