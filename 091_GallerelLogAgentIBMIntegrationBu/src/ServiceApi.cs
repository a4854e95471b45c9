using System;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.LogAgent.IBMIntegrationBus.Models;
using Gallerel.LogAgent.IBMIntegrationBus.Models.Settings;

namespace Gallerel.LogAgent.IBMIntegrationBus
{
    /// <summary>
    ///     This class is used for the service API.
    /// </summary>
    public class ServiceApi : ServiceApiBase
    {
        #region Private Fields

        /// <summary>
        ///     The configuration cache key
        /// </summary>
        private readonly string _configurationCacheKey;

        /// <summary>
        ///     The source cache key
        /// </summary>
        private readonly string _sourceCacheKey;

        /// <summary>
        ///     The _settings
        /// </summary>
        private readonly IServiceSettings _settings;

        #endregion

        #region Public Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ServiceApi" /> class.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="apiConnection">The API connection.</param>
        /// <param name="currentUser">The current user.</param>
        /// <param name="settings">The settings.</param>
        public ServiceApi(string version, ref ApiConnection apiConnection, string currentUser,
            ref IServiceSettings settings)
            : base(version, ref apiConnection, currentUser, ref settings, typeof(ServiceApi))
        {
            _settings = settings;
            // Each instance gets its own new random cache keys, so entries cached by one instance
            // are never found by another instance or after a restart.
            _configurationCacheKey = Guid.NewGuid().ToString();
            _sourceCacheKey = Guid.NewGuid().ToString();
        }

        #endregion

        // The log agent starts no web host (its Core runs work items only), so nothing calls these.
        public override ApiCollection Actions(string filter = "") => Response_NotImplemented();

        public override ApiCollection Configuration() => Response_NotImplemented();

        public override ApiCollection SaveConfiguration(string configuration) => Response_NotImplemented();

        /// <summary>
        ///     Updates the service settings from model.
        /// </summary>
        /// <param name="_settings">The _settings.</param>
        /// <param name="settingsModel">The settings model.</param>
        public static void UpdateServiceSettingsFromModel(ref IServiceSettings _settings, SettingsModel settingsModel)
        {
            // Extended Settings
            ((ExtendedServiceSettings)_settings).WmqSources = settingsModel.WmqSources;

            ((ExtendedServiceSettings)_settings).Environment = settingsModel.Environment;

            ((ExtendedServiceSettings)_settings).EnableDebugOutput = settingsModel.Debug;
        }
    }
}
