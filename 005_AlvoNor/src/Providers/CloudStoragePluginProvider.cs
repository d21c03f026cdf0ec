/*
 * Manages the one cloud storage plugin proxy that the rest of the app reaches through
 * GetInitializedPlugin. AuthorizePlugin is the usual entry point: it reads the stored storage
 * choice, initializes the user, wraps a new plugin in a proxy and authorizes it. DisablePlugin
 * logs the proxy out and clears it. GetStorages queries the proxy under a user-specific prefix, so
 * a proxy must be set before it is called.
 */
using CloudStoragePlugin;
using CloudStoragePlugin.GoogleDrive;
using BrariZo.Models;
using BrariZo.Plugins;
using BrariZo.Providers;
using BrariZo.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace AlvoNor.Providers
{
    class CloudStoragePluginProvider : ICloudStoragePluginProvider
    {
        /// <summary>
        /// Null until InitializePlugin runs, and null again after DisablePlugin; every method here
        /// reads or replaces this same field.
        /// </summary>
        private ICloudStoragePluginProxy _plugin;
        private readonly ILogger _logger;
        private readonly IUserService _userService;
        private readonly string _pluginsPath = Path.Combine(System.Windows.Forms.Application.StartupPath, "Plugins");

        public CloudStoragePluginProvider(IUserService userService, ILogger logger)
        {
            _userService = userService;
            _logger = logger;

        }

        /// <summary>
        /// Each call builds a new proxy and overwrites the held one without logging the previous
        /// one out.
        /// </summary>
        public ICloudStoragePluginProxy InitializePlugin(string name = "GoogleDrive")
        {
            ICloudStoragePlugin plugin = new GoogleDrive();
            _plugin = new CloudStoragePluginProxy(plugin);

            return _plugin;
        }
        public ICloudStoragePluginProxy GetInitializedPlugin()
        {
            return _plugin;
        }
        public List<CloudStoragePluginModel> GetCloudStoragePlugins()
        {
            var plugins = new List<CloudStoragePluginModel>
            {
                new CloudStoragePluginModel
                {
                    Name = "Google Drive",
                    ImageUri = "https://fonts.gstatic.com/s/i/productlogos/drive_2020q4/v8/web-64dp/logo_drive_2020q4_color_2x_web_64dp.png",
                    PluginName = "CloudStoragePlugin.GoogleDrive"
                }
            };

            return plugins;
        }
        public async void DisablePlugin()
        {
            if (_plugin != null)
            {
                _plugin.Logout();
                _plugin = null;
            }
        }
        /// <summary>
        /// For a user id that formats as 42, this yields "MySafe-42".
        /// </summary>
        private string GetPrefixedUserId()
        {
            string userId = _userService.GetUserId().ToString();
            return $"MySafe-{userId}";
        }
        public Task<List<ICloudStoragePlugin.BackupFolder>> GetStorages()
        {
            var prefix = GetPrefixedUserId();
            // With no proxy held this throws NullReferenceException, so InitializePlugin or
            // AuthorizePlugin must have run first.
            return _plugin.GetStores(prefix);

        }
        public async Task AuthorizePlugin()
        {
            string selectedCloudStorage = Properties.Settings.Default.CloudStorage;

            // With no stored choice no plugin is created, so backup status stays false.
            if (string.IsNullOrEmpty(selectedCloudStorage))
                return;

            try
            {
                await _userService.InitializeUser();


                _plugin = InitializePlugin(selectedCloudStorage);
                _plugin.Authorize();
            }
            catch (UnauthorizedAccessException)
            {
                // Only an authorization failure is handled here: the proxy is dropped, and the
                // stored choice is cleared and saved, so later calls return early instead of
                // retrying. Other exceptions propagate.
                DisablePlugin();

                Properties.Settings.Default.CloudStorage = null;
                Properties.Settings.Default.Save();
            }
        }
    }
}
