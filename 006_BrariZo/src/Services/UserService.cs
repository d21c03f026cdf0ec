/*
 * Resolves the current user's id, preferring the copy in the credential store and falling back to
 * the API, and caches it as a UserModel. InitializeUser must run before GetUser, GetUserId or
 * GetPrefixedUserId, because they read that cached object.
 */
using CloudStoragePlugin;
using BrariZo.Models;
using BrariZo.WebServices;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace BrariZo.Services
{
    public class UserService : IUserService
    {
        private readonly HttpClient _httpClient;
        private UserModel _user;
        private ICredentialService _credentialService;

        public UserService(HttpClient httpClient, ICredentialService credentialService)
        {
            _httpClient = httpClient;
            _credentialService = credentialService;
        }

        public async Task InitializeUser(bool refresh = false)
        {
            string userId = GetLocalUserId();

            // Passing refresh forces the API call even when a local id exists, and the fetched id
            // overwrites the stored one.
            if (userId == null || refresh)
            {
                // Get it from the API
                userId = await GetUserIdAsync();
                _credentialService.SetCredential("PELDAZO/userId", userId);
            }

            CredentialManager.UserId = userId; // Set in static
            // Guid.Parse throws FormatException if the id, whether local or fetched, is not a
            // GUID.
            _user = new UserModel { Id = Guid.Parse(userId) };
        }

        public Task<string> GetUserIdAsync()
        {
            return _httpClient.GetRequest<string>(RestAPIConstants.accountUserId);
        }

        public string GetLocalUserId() // Get from local storage if available
        {
            return _credentialService.GetCredential("PELDAZO/userId");
        }

        public UserModel GetUser() // Always use the fetched user object
        {
            return _user;
        }

        public Guid GetUserId()
        {
            return GetUser().Id;
        }

        public void Logout()
        {
        }

        public string GetPrefixedUserId()
        {
            var userId = GetUserId().ToString();
            // The GUID's default ToString gives its 32 hex digits in hyphenated groups, placed
            // after the fixed prefix.
            return "MySafe-" + userId;
        }
    }
}
