/*
 * Stores and reads credentials by key or target, with compressed and shared variants and a
 * vault-specific setter. It can remove one credential, all credentials or the auth credentials,
 * and the setters report success as a bool.
 */
namespace BrariZo.Services
{
    public interface ICredentialService
    {
        public string GetCredential(string target);

        bool SetCredential(string key, string value);

        public string GetCompressedCredential(string target);
        bool SetCompressedCredential(string key, string value);

        bool SetSharedCredential(string key, string value);

        bool RemoveCredential(string target);
        bool SetCredential(string key, string vault, string value);
        void RemoveAllCredentials();
        void RemoveAuthCredentials();
    }
}
