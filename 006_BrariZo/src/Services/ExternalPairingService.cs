/*
 * Keeps the list of paired external clients in an encrypted vault file and picks out the one of
 * type "mySafe". The AES key is kept as Base64 text in a stored credential, and the file holds the
 * AES-GCM-encrypted JSON array. GetRequiredClientOrDefault loads and caches both the list and the
 * chosen client. RemoveClientIfExists drops that client and writes the rest back through
 * StorePairingClients, and ClearGarbage deletes both the file and the key once nothing useful is
 * left.
 */
using BrariZo.Crypto;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace BrariZo.Services
{
    public class ExternalPairingService : IExternalPairingService
    {
        /// <summary>
        /// Cache of the chosen client and the full list. The cache counts as loaded only when both
        /// fields are non-null.
        /// </summary>
        private Models.PairingClient? _pairingClient = null;
        private Models.PairingClient[]? _pairingClients = null;
        private readonly ICredentialService _credentialService;

        public ExternalPairingService(ICredentialService credentialService)
        {
            _credentialService = credentialService;
        }

        /// <summary>
        /// Gets the secure safe (mySafe) client if one is paired.
        /// </summary>
        /// <returns>The client information if one exists; Otherwise null.</returns>
        public Models.PairingClient? GetRequiredClientOrDefault()
        {
            // A list with no "mySafe" client leaves _pairingClient null, so in that state the
            // vault is reread from disk on every call.
            if (_pairingClients != null && _pairingClient != null)
            {
                return _pairingClient;
            }
            // Without the stored key the vault cannot be decrypted, so null is returned before the
            // file is touched.
            string vkey = _credentialService.GetCredential("PELDAZO/KeyVault");
            if (string.IsNullOrEmpty(vkey))
            {
                return null;
            }
            // Any exception from here on, such as a malformed Base64 key, a throwing decryption or
            // malformed JSON, is swallowed and gives null.
            try
            {
                byte[] ekey = Convert.FromBase64String(vkey);
                string svault = GetVaultPath();

                if (!File.Exists(svault))
                {
                    return null;
                }
                byte[] fdata = File.ReadAllBytes(svault);
                byte[]? data = null;
                using (AesGcm cry = new AesGcm(ekey))
                {
                    data = KeyShare.Decrypt(cry, fdata);
                }
                if (data is not null)
                {
                    string jsonData = Encoding.UTF8.GetString(data);
                    _pairingClients = JsonConvert.DeserializeObject<Models.PairingClient[]>(jsonData);
                    // A null or empty list is treated as leftover data: the file and key are
                    // deleted and null is returned.
                    if (_pairingClients != null && _pairingClients.Length > 0)
                    {
                        _pairingClient = _pairingClients.FirstOrDefault(c => c.Type == "mySafe");
                        return _pairingClient;
                    }
                    else
                    {
                        ClearGarbage();
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        public async Task<bool> RemoveClientIfExists()
        {
            if (_pairingClient == null || _pairingClients == null)
            {
                GetRequiredClientOrDefault();
            }
            if (_pairingClient != null && _pairingClients != null)
            {
                // The cached client is an element of the cached array, so removing it from this
                // copy keeps every other client.
                var clist = _pairingClients.ToList();
                clist.Remove(_pairingClient);
                // Storing comes before ClearGarbage because StorePairingClients needs the key that
                // ClearGarbage deletes. For an empty list, the file just written is then removed
                // along with the key.
                await StorePairingClients(clist);
                if (clist.Count == 0)
                {
                    ClearGarbage();
                }
                _pairingClient = null;
                _pairingClients = null;
                return true;
            }
            return false;
        }

        private void ClearGarbage()
        {
            File.Delete(GetVaultPath());
            _credentialService.RemoveCredential("PELDAZO/KeyVault");
        }

        private string GetVaultPath()
        {
            string fileName = $"svlt.peldazo";
            return Path.Combine(Constants.INSTALLER_LOCAL_APP_DATA_PATH, fileName);
        }

        /// <summary>
        /// Stores the pairing clients to the users local directory.
        /// </summary>
        /// <param name="clients">The client information to be serialized and stored.</param>
        private async Task StorePairingClients(System.Collections.Generic.IEnumerable<Models.PairingClient> clients)
        {
            string vkey = _credentialService.GetCredential("PELDAZO/KeyVault");
            // Without a key nothing is written, and the method returns without an error.
            if (string.IsNullOrEmpty(vkey))
            {
                return;
            }
            byte[] ekey = Convert.FromBase64String(vkey);
            string jsonData = System.Text.Json.JsonSerializer.Serialize(clients);
            string fileName = $"svlt.peldazo";

            if (!Directory.Exists(Constants.INSTALLER_LOCAL_APP_DATA_PATH))
            {
                Directory.CreateDirectory(Constants.INSTALLER_LOCAL_APP_DATA_PATH);
            }
            string svault = Path.Combine(Constants.INSTALLER_LOCAL_APP_DATA_PATH, fileName);
            // File.Create truncates any existing vault, so the whole list is rewritten as one
            // encrypted block.
            using (FileStream file = File.Create(svault))
            using (AesGcm aes = new(ekey))
            {
                byte[] jsonDataBytes = Encoding.UTF8.GetBytes(jsonData);
                byte[] enc = KeyShare.Encrypt(aes, jsonDataBytes);
                await file.WriteAsync(enc, 0, enc.Length);
            }
        }
    }
}
