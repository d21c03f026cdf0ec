/*
 * Provides P-256 key exchange, ECDSA signing and AES-GCM sealing of messages and files. For
 * messages, a caller creates an ECDH pair with GenerateKeyPair, imports the peer's
 * SubjectPublicKeyInfo with ImportPublicKey, and passes both plus a salt from GenerateSalt to
 * DeriveKey. DeriveKey returns an AesGcm that Encrypt and Decrypt use, with a layout of nonce,
 * ciphertext, tag. Files take a separate path: CompressAndEncryptFile deflates the input and seals
 * it under a raw key from the caller in chunks of at most 4096 compressed bytes, each written as
 * ciphertext, tag, nonce. Random bytes come from one shared static generator.
 */
using BrariZo.Handlers;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BrariZo.Crypto
{
    public static class KeyShare
    {
        /// <summary>
        /// Keys generated here use NIST P-256, and a peer's key must be on the same curve for the
        /// ECDH secret to be derived.
        /// </summary>
        public static readonly ECCurve Curve = ECCurve.NamedCurves.nistP256;

        /// <summary>
        /// 32 bytes gives an AES-256 key for the AesGcm returned by DeriveKey.
        /// </summary>
        public const int DERIVED_KEY_LENGTH_BYTES = 32;
        /// <summary>
        /// A 12-byte nonce is the size AesGcm is built for, and Decrypt relies on this length to
        /// find where the ciphertext starts.
        /// </summary>
        public const int IV_LENGTH_BYTES = 12;
        public const int IV_LENGTH_FOR_FILES = 16;
        /// <summary>
        /// The full 16-byte GCM tag; Decrypt uses this length to split the tag off the end of its
        /// input.
        /// </summary>
        public const int TAG_LENGTH_BYTES = 16;
        public const int SALT_LENGTH_BYTES = 32;
        /// <summary>
        /// Serves as both the read block size and the maximum plaintext length of each encrypted
        /// file chunk.
        /// </summary>
        public const int BUFFER_SIZE = 4096;

        /// <summary>
        /// Used as the HKDF info label; both sides must use the same bytes, or DeriveKey yields
        /// different keys.
        /// </summary>
        private const string HKDF_SHARED_INFO = "PELDAZO-HKDF-SHA-256-AES-GCM-256";
        private const string AES_GCM_AUTH = "3415b5d6-6130-464b-b7bf-be5ee31bbe0b";

        /// <summary>
        /// A single instance shared by every call, supplying all nonces and salts.
        /// </summary>
        private static readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();

        private static byte[] _sharedInfo = null;
        /// <summary>
        /// Lazily caches the UTF-8 bytes of the info label, so they are encoded on first use only.
        /// </summary>
        private static byte[] SharedInfo
        {
            get
            {
                if (_sharedInfo == null)
                {
                    _sharedInfo = Encoding.UTF8.GetBytes(HKDF_SHARED_INFO);
                }

                return _sharedInfo;
            }
        }

        private static byte[] _auth = null;
        private static byte[] Auth
        {
            get
            {
                if (_auth == null)
                {
                    _auth = Encoding.UTF8.GetBytes(AES_GCM_AUTH);
                }

                return _auth;
            }
        }

        /// <summary>
        /// Imports a key in the CNG EccPrivateBlob form that GenerateECDSAKeyPair exports, signs
        /// the given bytes and returns the signature as Base64. For P-256, ECDsaCng gives a 64-byte
        /// r||s value, which is 88 Base64 characters.
        /// </summary>
        public static string SignSignature(byte[] cipherText, byte[] key)
        {
            using (ECDsaCng ecdsa = new ECDsaCng(CngKey.Import(key, CngKeyBlobFormat.EccPrivateBlob)))
            {
                byte[] signature = ecdsa.SignData(cipherText);

                return Convert.ToBase64String(signature);
            }
        }

        /// <summary>
        /// ECDiffieHellman.Create(Curve) already holds a key, and GenerateKey replaces it with a
        /// fresh P-256 pair. The caller owns the result and must dispose it.
        /// </summary>
        public static ECDiffieHellman GenerateKeyPair()
        {
            ECDiffieHellman ecdh = ECDiffieHellman.Create(Curve);
            ecdh.GenerateKey(Curve);

            return ecdh;
        }

        /// <summary>
        /// Exports the private key as a CNG blob for SignSignature. Only the public point Q is
        /// taken from the parameters, because they were exported without private data.
        /// </summary>
        public static ECDsaKeyPair GenerateECDSAKeyPair()
        {
            using (var ecdsa = new ECDsaCng(Curve))
            {
                ECParameters parameters = ecdsa.ExportParameters(includePrivateParameters: false);

                var keyPair = new ECDsaKeyPair
                {
                    Private = ecdsa.Key.Export(CngKeyBlobFormat.EccPrivateBlob),
                    Public = parameters.Q
                };

                return keyPair;
            }
        }

        /// <summary>
        /// Aes.Create defaults to a 256-bit key, so this returns 32 random bytes that fit the
        /// AesGcm used by the file methods.
        /// </summary>
        public static byte[] GenerateSymmetricKey()
        {
            using (var aes = Aes.Create())
            {
                aes.GenerateKey();
                return aes.Key;
            }
        }

        /// <summary>
        /// Parses DER SubjectPublicKeyInfo into a temporary ECDH object and returns its public key
        /// for DeriveKey; the count of bytes read is discarded.
        /// </summary>
        public static ECDiffieHellmanPublicKey ImportPublicKey(byte[] bytes)
        {
            using (ECDiffieHellman ecdh = ECDiffieHellman.Create(Curve))
            {
                ecdh.ImportSubjectPublicKeyInfo(bytes, out _);
                return ecdh.PublicKey;
            }
        }

        /// <summary>
        /// Converts a DER SubjectPublicKeyInfo into the CNG EccPublicBlob form.
        /// </summary>
        public static byte[] ImportEcdsaPublicKey(byte[] bytes)
        {
            using (var ecdsa = new ECDsaCng(Curve))
            {
                ecdsa.ImportSubjectPublicKeyInfo(bytes, out _);
                return ecdsa.Key.Export(CngKeyBlobFormat.EccPublicBlob);
            }
        }

        public static byte[] GenerateSalt()
        {
            return GenerateRandomBytes(SALT_LENGTH_BYTES);
        }

        /// <summary>
        /// Works in two steps. DeriveKeyFromHmac computes HMAC-SHA256, keyed by salt, over the raw
        /// ECDH secret, and HKDF.Expand then stretches that value with the fixed info to 32 bytes.
        /// Both parties must pass the same salt, and the caller must dispose the returned AesGcm.
        /// </summary>
        public static AesGcm DeriveKey(ECDiffieHellman ecdh, ECDiffieHellmanPublicKey otherPublicKey, byte[] salt)
        {
            byte[] secret = ecdh.DeriveKeyFromHmac(
                otherPublicKey,
                HashAlgorithmName.SHA256,
                salt
            );

            return new AesGcm(
                HKDF.Expand(HashAlgorithmName.SHA256, secret, DERIVED_KEY_LENGTH_BYTES, SharedInfo)
            );
        }

        /// <summary>
        /// The output layout is nonce (12) | ciphertext (same length as plaintext) | tag (16), so a
        /// 100-byte plaintext gives 128 bytes. A fresh random nonce per call lets one AesGcm seal
        /// many messages. auth is additional authenticated data and must be passed identically to
        /// Decrypt.
        /// </summary>
        public static byte[] Encrypt(AesGcm aes, byte[] plaintext, byte[] auth = null)
        {
            byte[] iv = GenerateRandomBytes(IV_LENGTH_BYTES);
            byte[] encrypted = new byte[plaintext.Length];
            byte[] tag = new byte[TAG_LENGTH_BYTES];

            aes.Encrypt(iv, plaintext, encrypted, tag, auth);

            byte[] combined = new byte[iv.Length + encrypted.Length + tag.Length];
            iv.CopyTo(combined, 0);
            encrypted.CopyTo(combined, iv.Length);
            tag.CopyTo(combined, iv.Length + encrypted.Length);

            return combined;
        }

        public static byte[] Decrypt(AesGcm aes, byte[] combined, byte[] auth = null)
        {
            // Splits the input by Encrypt's layout. For 128 bytes, the nonce is 0..11, the
            // ciphertext is 12..111 (100 bytes) and the tag is 112..127. An input shorter than 28
            // bytes makes AsSpan throw.
            var iv = combined.AsSpan(0, IV_LENGTH_BYTES);
            var encrypted = combined.AsSpan(IV_LENGTH_BYTES, combined.Length - IV_LENGTH_BYTES - TAG_LENGTH_BYTES);
            var tag = combined.AsSpan(IV_LENGTH_BYTES + encrypted.Length);
            var plaintext = new byte[encrypted.Length];

            // Throws a CryptographicException when the tag does not verify, for example with a
            // wrong key, altered bytes or a different auth value.
            aes.Decrypt(iv, encrypted, tag, plaintext, auth);

            return plaintext;
        }

        /// <summary>
        /// Stream overload of the file sealer, with no progress reporting.
        /// </summary>
        public static void CompressAndEncryptFile(Stream inStream, string outputPath, byte[] key)
        {
            // The compressor writes into data, which is drained after every block so that
            // compressed bytes can be chunked as they appear.
            using (var data = new MemoryStream())
            using (var output = new FileStream(outputPath, FileMode.Create))
            using (var compressedStream = new DeflateStream(data, CompressionMode.Compress))
            {
                using (var aesGcm = new AesGcm(key))
                {
                    byte[] buffer = new byte[BUFFER_SIZE];
                    int bytesRead;
                    var bufferDeflated = new System.Collections.Generic.List<byte>();

                    // Each block is compressed and then flushed so the compressor's pending output
                    // lands in data, and those bytes are queued in bufferDeflated.
                    while ((bytesRead = inStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        compressedStream.Write(buffer, 0, bytesRead);
                        compressedStream.Flush();

                        bufferDeflated.AddRange(data.ToArray());

                        // Emptying data keeps the next ToArray from returning bytes that are
                        // already queued.
                        data.SetLength(0);

                        // At most one 4096-byte chunk is sealed per read; any surplus waits for a
                        // later pass or for the loops below.
                        if (bufferDeflated.Count >= BUFFER_SIZE)
                        {
                            var plainText = bufferDeflated.Take(BUFFER_SIZE).ToArray();

                            bufferDeflated = bufferDeflated.Skip(BUFFER_SIZE).Take(bufferDeflated.Count - BUFFER_SIZE).ToList();

                            EncryptChunk(aesGcm, output, plainText, key);
                        }
                    }

                    // Seals whole chunks while more than 4096 bytes remain, leaving 1 to 4096
                    // bytes for the final chunk. For example, 10000 queued bytes are sealed as
                    // 4096, 4096 and 1808.
                    while (bufferDeflated.Count > BUFFER_SIZE)
                    {
                        var plainText = bufferDeflated.Take(BUFFER_SIZE).ToArray();

                        bufferDeflated = bufferDeflated.Skip(BUFFER_SIZE).ToList();

                        EncryptChunk(aesGcm, output, plainText, key);
                    }

                    var lastPlaintext = bufferDeflated.ToArray();

                    // When no compressed bytes are queued, no final chunk is written.
                    if (lastPlaintext.Length > 0)
                    {
                        EncryptChunk(aesGcm, output, lastPlaintext, key);
                    }
                }

                output.Flush();
            }
        }

        /// <summary>
        /// File overload that also reports progress and deletes the partial output on cancellation;
        /// progress must not be null.
        /// </summary>
        public static void CompressAndEncryptFile(string inPath, string outputPath, IProgressHandler progress, byte[] key)
        {
            try
            {
                // The input file must already exist (FileMode.Open), and an existing output file
                // is overwritten (FileMode.Create).
                using (var data = new MemoryStream())
                using (var inStream = new FileStream(inPath, FileMode.Open))
                using (var output = new FileStream(outputPath, FileMode.Create))
                using (var compressedStream = new DeflateStream(data, CompressionMode.Compress))
                {
                    using (var aesGcm = new AesGcm(key))
                    {
                        byte[] buffer = new byte[BUFFER_SIZE];
                        int bytesRead;
                        long totalRead = 0;
                        var bufferDeflated = new System.Collections.Generic.List<byte>();

                        while ((bytesRead = inStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // totalRead counts raw input bytes, so the reported progress follows
                            // the source file, not the smaller compressed output.
                            totalRead += bytesRead;
                            compressedStream.Write(buffer, 0, bytesRead);
                            compressedStream.Flush();

                            bufferDeflated.AddRange(data.ToArray());

                            data.SetLength(0);

                            if (bufferDeflated.Count >= BUFFER_SIZE)
                            {
                                var plainText = bufferDeflated.Take(BUFFER_SIZE).ToArray();

                                bufferDeflated = bufferDeflated.Skip(BUFFER_SIZE).Take(bufferDeflated.Count - BUFFER_SIZE).ToList();

                                EncryptChunk(aesGcm, output, plainText, key);
                            }

                            progress.ProgressChanged(totalRead);
                        }

                        // Gives the same chunking as the stream overload: full 4096-byte chunks
                        // first, then one remainder. When the queue is an exact multiple of 4096,
                        // the loop ends without writing an empty chunk.
                        while (bufferDeflated.Count > 0)
                        {
                            if (bufferDeflated.Count >= BUFFER_SIZE)
                            {
                                var plainText = bufferDeflated.Take(BUFFER_SIZE).ToArray();

                                bufferDeflated = bufferDeflated.Skip(BUFFER_SIZE).Take(bufferDeflated.Count - BUFFER_SIZE).ToList();

                                EncryptChunk(aesGcm, output, plainText, key);
                            }
                            else
                            {
                                EncryptChunk(aesGcm, output, bufferDeflated.ToArray(), key);
                                break;
                            }
                        }
                    }

                    output.Flush();
                }
            }
            catch (OperationCanceledException)
            {
                // By the time this runs, the usings have already closed the output file, so the
                // partial file can be deleted before the exception is rethrown.
                if (File.Exists(outputPath))
                {
                    File.Delete(outputPath);
                }

                throw;
            }
        }

        /// <summary>
        /// Seals one chunk under a fresh random nonce and appends ciphertext (same length as the
        /// plaintext), the 16-byte tag and the 12-byte nonce, so a full 4096-byte chunk takes 4124
        /// bytes on disk. A reader must split on these sizes and this order, which differs from
        /// Encrypt's nonce-first layout.
        /// </summary>
        private static void EncryptChunk(AesGcm aesGcm, Stream output, Span<byte> plainText, byte[] key)
        {
            // Encrypt each chunk with the AES-GCM
            byte[] tag = new byte[TAG_LENGTH_BYTES];
            byte[] nonce = GenerateRandomBytes(IV_LENGTH_BYTES);
            byte[] cipherText = new byte[plainText.Length];

            aesGcm.Encrypt(nonce, plainText, cipherText, tag);

            // Write the cipher text, the authentication tag and the random nonce to the output stream
            output.Write(cipherText);
            output.Write(tag);
            output.Write(nonce);
        }

        /// <summary>
        /// Copies in 4096-byte blocks until Read returns 0, then flushes streamOut once.
        /// </summary>
        public static void CopyStream(Stream streamIn, Stream streamOut)
        {
            byte[] buffer = new byte[BUFFER_SIZE];
            int dataRead;

            while ((dataRead = streamIn.Read(buffer, 0, buffer.Length)) > 0)
            {
                streamOut.Write(buffer, 0, dataRead);
            }

            streamOut.Flush();
        }

        /// <summary>
        /// Length is read once up front, so streamIn must support it. Each block reports cumulative
        /// bytes over that length as a truncated percentage: for 10000 bytes, 4096 gives 40, 8192
        /// gives 81 and 10000 gives 100.
        /// </summary>
        public static void CopyStream(Stream streamIn, Stream streamOut, Action<byte> progressChanged)
        {
            var totalLength = (double)streamIn.Length;
            long totalBytesRead = 0;

            byte[] buffer = new byte[BUFFER_SIZE];
            int dataRead;

            while ((dataRead = streamIn.Read(buffer, 0, buffer.Length)) > 0)
            {
                totalBytesRead += dataRead;
                byte progressPercentage = (byte)((totalBytesRead / totalLength) * 100);
                // Notify progress
                progressChanged.Invoke(progressPercentage);

                // Progress for a block is reported before that block is written out.
                streamOut.Write(buffer, 0, dataRead);
            }

            streamOut.Flush();
        }

        /// <summary>
        /// Fills a new array of count bytes from the shared cryptographic generator.
        /// </summary>
        private static byte[] GenerateRandomBytes(int count)
        {
            var bytes = new byte[count];
            _random.GetBytes(bytes);

            return bytes;
        }
    }
}
