/*
 * Holds a CNG private key blob together with its matching public curve point.
 */
using System.Security.Cryptography;

namespace BrariZo.Crypto
{
    public class ECDsaKeyPair
    {
        public byte[] Private { get; set; }
        public ECPoint Public { get; set; }
    }
}
