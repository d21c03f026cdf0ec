/*
 * The phone's answer carrying the secure-folder key; GetKey decodes the base64 string and throws
 * FormatException when it is malformed.
 */
namespace BrariZo.Models.ResponseModels
{
    public class GetSecureFolderKeyResponse : ResponseModel
    {
        public KeyData Data { get; set; }

        public class KeyData
        {
            /// <summary>Base64 secure-folder AES key.</summary>
            public string Key { get; set; }

            public byte[] GetKey() => Convert.FromBase64String(Key);
        }
    }
}
