/*
 * Decompresses files, optionally decrypting them first with a given key, and compresses or
 * decompresses strings.
 */
namespace BrariZo.Services
{
    public interface ICompressionService
    {
        void DecompressFile(string inFile, string outFile);
        void DecryptAndDecompressFile(string inFile, string outFile, byte[] key);

        string CompressData(string data);
        string DecompressData(string compressedData);
    }
}
