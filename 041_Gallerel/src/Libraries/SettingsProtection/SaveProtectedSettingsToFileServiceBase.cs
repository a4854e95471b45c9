using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Service.LoggingServiceCore.SettingModels;

using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace Gallerel.Libraries.SettingsProtection
{
    /// <summary>
    /// Abstract base for services that protect sensitive settings using SecretManager and save ProtectedSettings to a configured storage.
    /// Concrete implementations must implement the persistence of the created ProtectedSettings file: <see cref="PersistAsync"/>.
    /// </summary>
    public abstract class SaveProtectedSettingsToFileServiceBase : ISaveProtectedSettingsService
    {
        private readonly SecretManager _secretManager;
        private readonly ILogger _logger;
        private readonly IServiceScopeFactory _serviceScopeFactory;

        /// <summary>
        /// Receives the whole settings document as JSON. Each call carries every section, not just
        /// the one that changed.
        /// </summary>
        protected abstract Task PersistAsync(string protectedSettings);
        public abstract Task<string> ReadPersistedAsync();

        /// <summary>
        /// Protects secrets in the provided <see cref="SecretManagementModel"/> instance.
        /// </summary>
        /// <param name="secretManagementModel">Model containing certificate/secret discovery values.</param>
        /// <returns>The (possibly) modified model instance.</returns>
        public SecretManagementModel Protect(SecretManagementModel secretManagementModel)
        {
            // Nothing in this section is encrypted. It is returned as given so Serialize can treat
            // all sections the same way.
            return secretManagementModel;
        }

        /// <summary>
        /// Protects authentication related secrets (e.g. client secrets) in the provided settings.
        /// </summary>
        /// <param name="authenticationSettingsModel">Authentication settings containing potential secrets.</param>
        /// <returns>The (possibly) modified model instance.</returns>
        public AuthenticationSettingsModel Protect(AuthenticationSettingsModel authenticationSettingsModel)
        {
            // This is logged before the null check, so it appears even when there is nothing to
            // encrypt.
            _logger.LogTrace("Protecting authenticationSettingsModel.ClientSecret");
            try
            {
                // A null model or ClientSecret makes the ?. expression null, not false, so it
                // takes the else branch and is kept as null. Only values without the PROTECTED_
                // prefix are encrypted.
                if (authenticationSettingsModel?.ClientSecret?.StartsWith("PROTECTED_") == false)
                {
                    // Protect is synchronous, so the async encryption is blocked on here.
                    // GetResult rethrows the original exception, not an AggregateException, and
                    // the catch below handles it.
                    authenticationSettingsModel.ClientSecret = _secretManager.EncryptAsync(authenticationSettingsModel.ClientSecret).GetAwaiter().GetResult();
                    _logger.LogTrace("Protected authenticationSettingsModel.ClientSecret");
                }
                else
                {
                    _logger.LogTrace("Skipping protection of authenticationSettingsModel.ClientSecret as it is already protected.");
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and rethrown, so serialization stops and nothing is saved.
                _logger.LogError(ex, "Failed to protect authenticationSettingsModel.ClientSecret");
                throw;
            }

            return authenticationSettingsModel;
        }

        /// <summary>
        /// Protects service related settings.
        /// </summary>
        /// <param name="servicesSettingsModel">Services settings.</param>
        /// <returns>The (possibly) modified model instance.</returns>
        public ServicesSettingsModel Protect(ServicesSettingsModel servicesSettingsModel)
        {
            // Returned unchanged; no service value is encrypted.
            return servicesSettingsModel;
        }

        /// <summary>
        /// Protects allowed hosts settings model.
        /// </summary>
        /// <param name="allowedHostsSettingsModel">Allowed hosts settings.</param>
        /// <returns>The (possibly) modified model instance.</returns>
        public AllowedHostsSettingsModel Protect(AllowedHostsSettingsModel allowedHostsSettingsModel)
        {
            // Returned unchanged; allowed hosts carry no secret handled here.
            return allowedHostsSettingsModel;
        }

        /// <summary>
        /// Protects connection strings by encrypting values that are not already marked as protected.
        /// </summary>
        /// <param name="connectionStringsSettingsModel">Connection strings settings.</param>
        /// <returns>The (possibly) modified model instance.</returns>
        public ConnectionStringsSettingsModel Protect(ConnectionStringsSettingsModel connectionStringsSettingsModel)
        {
            try
            {
                // A null collection is skipped. A null model throws here, is logged below and
                // rethrown.
                if (connectionStringsSettingsModel.ConnectionStrings is not null)
                {
                    foreach (var connectionString in connectionStringsSettingsModel.ConnectionStrings)
                    {
                        // A null value makes the comparison null rather than false and stays null.
                        if (connectionStringsSettingsModel.ConnectionStrings[connectionString.Key]?.StartsWith("PROTECTED_") == false)
                        {
                            // This writes into the same collection the caller passed in. After a
                            // save, the caller's SettingsRoot.ConnectionStrings holds the
                            // encrypted values.
                            connectionStringsSettingsModel.ConnectionStrings[connectionString.Key] =
                                _secretManager.EncryptAsync(connectionString.Value).GetAwaiter().GetResult();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to protect connectionStringsSettingsModel.ConnectionStrings");
                throw;
            }

            return connectionStringsSettingsModel;
        }

        /// <summary>
        /// Protects logging settings.
        /// </summary>
        /// <param name="loggingSettingsModel">Logging settings model.</param>
        /// <returns>The (possibly) modified model instance.</returns>
        public LoggingSettingsModel Protect(LoggingSettingsModel loggingSettingsModel)
        {
            // Returned unchanged; logging settings are written as they are.
            return loggingSettingsModel;
        }

        /// <summary>
        /// Protects LoggingService specific settings.
        /// </summary>
        /// <param name="loggingServiceSettingsModel">LoggingService specific settings.</param>
        /// <returns>The (possibly) modified model instance.</returns>
        public LoggingServiceSettingsModel Protect(LoggingServiceSettingsModel loggingServiceSettingsModel)
        {
            // Returned unchanged; no value in this section is encrypted.
            return loggingServiceSettingsModel;
        }

        protected SaveProtectedSettingsToFileServiceBase(
            SecretManager secretManager,
            ILogger logger,
            IServiceScopeFactory serviceScopeFactory)
        {
            _secretManager = secretManager;
            _logger = logger;
            _serviceScopeFactory = serviceScopeFactory;
        }

        /// <summary>
        /// Serialize (and persist) <see cref="LoggingServiceSettingsModel"/> by reading the existing ProtectedSettings, updates it with the provided values, then persists the updated ProtectedSettings to the configured file (via PersistAsync in derived classes).
        /// </summary>
        public async Task SaveAsync(LoggingServiceSettingsModel loggingServiceSettingsModel)
        {
            // The current settings are resolved from a fresh scope and only this section is
            // replaced. Every other section is saved with its current values. The scope lives
            // until the save has finished.
            using var scope = _serviceScopeFactory.CreateScope();
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            settingsRoot.LoggingServiceSettings = loggingServiceSettingsModel;

            await SaveAsync(settingsRoot);
        }

        /// <summary>
        /// Serialize (and persist) <see cref="SecretManagementModel"/> by reading the existing ProtectedSettings, updates it with the provided values, then persists the updated ProtectedSettings to the configured file (via PersistAsync in derived classes).
        /// </summary>
        public async Task SaveAsync(SecretManagementModel secretManagementModel)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            settingsRoot.SecretManagement = secretManagementModel;

            await SaveAsync(settingsRoot);
        }

        /// <summary>
        /// Serialize (and persist) <see cref="AuthenticationSettingsModel"/> by reading the existing ProtectedSettings, updates it with the provided values, then persists the updated ProtectedSettings to the configured file (via PersistAsync in derived classes).
        /// </summary>
        public async Task SaveAsync(AuthenticationSettingsModel authenticationSettingsModel)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            settingsRoot.Authentication = authenticationSettingsModel;

            await SaveAsync(settingsRoot);
        }

        /// <summary>
        /// Serialize (and persist) <see cref="ConnectionStringsSettingsModel"/> by reading the existing ProtectedSettings, updates it with the provided values, then persists the updated ProtectedSettings to the configured file (via PersistAsync in derived classes).
        /// </summary>
        public async Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            // SettingsRoot keeps the bare collection, not the wrapper model, so only the inner
            // member is assigned.
            settingsRoot.ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;

            await SaveAsync(settingsRoot);
        }

        /// <summary>
        /// Serialize (and persist) <see cref="ServicesSettingsModel"/> by reading the existing ProtectedSettings, updates it with the provided values, then persists the updated ProtectedSettings to the configured file (via PersistAsync in derived classes). 
        /// </summary>
        public async Task SaveAsync(ServicesSettingsModel servicesSettingsModel)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            // Only the inner Services member is stored, as SettingsRoot holds it unwrapped.
            settingsRoot.Services = servicesSettingsModel.Services;

            await SaveAsync(settingsRoot);
        }

        /// <summary>
        /// Serialize (and persist) <see cref="LoggingSettingsModel"/> by reading the existing ProtectedSettings, updates it with the provided values, then persists the updated ProtectedSettings to the configured file (via PersistAsync in derived classes).
        /// </summary>
        public async Task SaveAsync(LoggingSettingsModel loggingSettingsModel)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            settingsRoot.Logging = loggingSettingsModel;

            await SaveAsync(settingsRoot);
        }

        /// <summary>
        /// Serialize (and persist) <see cref="AllowedHostsSettingsModel"/> by reading the existing ProtectedSettings, updates it with the provided values, then persists the updated ProtectedSettings to the configured file (via PersistAsync in derived classes).
        /// </summary>
        public async Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            // Only the inner AllowedHosts member is stored, as SettingsRoot holds it unwrapped.
            settingsRoot.AllowedHosts = allowedHostsSettingsModel.AllowedHosts;

            await SaveAsync(settingsRoot);
        }

        /// <summary>
        /// Serialize (and persist) <see cref="SettingsRoot"/>
        /// </summary>
        public async Task SaveAsync(SettingsRoot settingsRoot)
        {
            // SettingsRoot holds connection strings, services and allowed hosts as bare members.
            // They are wrapped again so the section overloads of Protect and Serialize can take
            // them. The wrappers share the collections rather than copying them.
            var connectionStringsSettingsModel = new ConnectionStringsSettingsModel()
            {
                ConnectionStrings = settingsRoot.ConnectionStrings
            };

            var servicesSettingsModel = new ServicesSettingsModel()
            {
                Services = settingsRoot.Services
            };

            var allowedHostsSettingsModel = new AllowedHostsSettingsModel()
            {
                AllowedHosts = settingsRoot.AllowedHosts
            };

            // Protection changes the shared objects in place, so settingsRoot itself carries the
            // protected values once this returns.
            await SaveAsync(settingsRoot.LoggingServiceSettings, settingsRoot.SecretManagement, settingsRoot.Authentication, connectionStringsSettingsModel, servicesSettingsModel, settingsRoot.Logging, allowedHostsSettingsModel);
        }

        /// <summary>
        /// Serializes SettingsRoot to string, protecting sensitive values first.
        /// </summary>
        public string Serialize(
            SettingsRoot settingsRoot)
        {
            var connectionStringsSettingsModel = new ConnectionStringsSettingsModel()
            {
                ConnectionStrings = settingsRoot.ConnectionStrings
            };

            var servicesSettingsModel = new ServicesSettingsModel()
            {
                Services = settingsRoot.Services
            };

            var allowedHostsSettingsModel = new AllowedHostsSettingsModel()
            {
                AllowedHosts = settingsRoot.AllowedHosts
            };

            return Serialize(settingsRoot.LoggingServiceSettings, settingsRoot.SecretManagement, settingsRoot.Authentication, connectionStringsSettingsModel, servicesSettingsModel, settingsRoot.Logging, allowedHostsSettingsModel);
        }

        /// <summary>
        /// Serialize (and persist) the provided settings sections, then persists the resulting ProtectedSettings to the configured file (via PersistAsync in derived classes).
        /// </summary>
        public async Task SaveAsync(
            LoggingServiceSettingsModel loggingServiceSettingsModel,
            SecretManagementModel secretManagementModel,
            AuthenticationSettingsModel authenticationSettingsModel,
            ConnectionStringsSettingsModel connectionStringsSettingsModel,
            ServicesSettingsModel servicesSettingsModel,
            LoggingSettingsModel loggingSettingsModel,
            AllowedHostsSettingsModel allowedHostsSettingsModel)
        {
            // Persist ProtectedSettings (PROTECTED_ format)
            var json = Serialize(loggingServiceSettingsModel, secretManagementModel, authenticationSettingsModel, connectionStringsSettingsModel, servicesSettingsModel, loggingSettingsModel, allowedHostsSettingsModel);
            // This runs only after Serialize returns. An exception thrown during serialization,
            // including a protection failure, means nothing is written.
            await PersistAsync(json);
        }

        /// <summary>
        /// Serialize the provided settings sections into ProtectedSettings. Protects sensitive values before serialization.
        /// </summary>
        public string Serialize(
            LoggingServiceSettingsModel loggingServiceSettingsModel,
            SecretManagementModel secretManagementModel,
            AuthenticationSettingsModel authenticationSettingsModel,
            ConnectionStringsSettingsModel connectionStringsSettingsModel,
            ServicesSettingsModel servicesSettingsModel,
            LoggingSettingsModel loggingSettingsModel,
            AllowedHostsSettingsModel allowedHostsSettingsModel)
        {
            // Prepare ProtectedSettings object (PROTECTED_ format)
            loggingServiceSettingsModel = Protect(loggingServiceSettingsModel);
            // Every section goes through Protect before the root object is built, so the JSON is
            // written from the protected values.
            secretManagementModel = Protect(secretManagementModel);
            authenticationSettingsModel = Protect(authenticationSettingsModel);
            connectionStringsSettingsModel = Protect(connectionStringsSettingsModel);
            servicesSettingsModel = Protect(servicesSettingsModel);
            loggingSettingsModel = Protect(loggingSettingsModel);
            allowedHostsSettingsModel = Protect(allowedHostsSettingsModel);

            // The root is rebuilt from the returned sections, so a Protect overload that returned
            // a different instance would have that instance serialized.
            var protectedSettingsObject = new SettingsRoot(
                    loggingServiceSettingsModel,
                    secretManagementModel,
                    authenticationSettingsModel,
                    connectionStringsSettingsModel,
                    servicesSettingsModel,
                    loggingSettingsModel,
                    allowedHostsSettingsModel);

            // Serialize as protected settings model
            var json = System.Text.Json.JsonSerializer.Serialize(protectedSettingsObject, SettingsJsonSerializerOptions.JsonSerializerOptions);

            // The same SettingsJsonSerializerOptions are used for every save, so the stored layout
            // depends only on those options and the SettingsRoot shape.
            return json;
        }
    }
}
