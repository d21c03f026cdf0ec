using System.Security.Cryptography;

namespace BrariZo.Utils
{
    public static class HexId
    {
        /// <summary>
        /// A random 128-bit id as 32 lowercase hex characters.
        /// </summary>
        public static string GenerateHexId() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
    }
}
