namespace Gallerel.Libraries.SettingsProtection
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Threading.Tasks;

    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;

    using Gallerel.Agent.LogFileParser.Settings;
    using Gallerel.Libraries.Agent.Settings;
    using Gallerel.Libraries.SecretManagement;
    using Gallerel.Libraries.SecretManagement.Configuration;

    /// <summary>
    /// A provider for configuration that is read-write.
    /// </summary>
    /// <seealso cref="ISaveProtectedSettingsService" />
    public abstract class SaveProtectedSettingsToFileServiceBase
        : ISaveProtectedSettingsService
    {
        /// <summary>
        /// Encrypts secret values. Only the AI diagnostics and connection strings Protect overloads
        /// use it.
        /// </summary>
        private readonly SecretManager _secretManager;
        private readonly ILogger _logger;
        /// <summary>
        /// Each single-section SaveAsync resolves SettingsRoot inside a scope it creates and
        /// disposes itself, so this service never holds a SettingsRoot.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;

        /// <summary>
        /// Persists the asynchronous.
        /// </summary>
        /// <param name="protectedSettings">The protected settings.</param>
        /// <returns>Returns a Task.</returns>
        protected abstract Task PersistAsync(string protectedSettings);

        /// <summary>
        /// Reads the persisted settings text, or null when nothing is persisted.
        /// </summary>
        public abstract Task<string?> ReadPersistedAsync();

        /// <summary>
        /// Serializes the complete settings model, encrypting sensitive values.
        /// </summary>
        public string Serialize(SettingsRoot settingsRoot)
        {
            return Serialize(
                new EnvironmentSettingsModel { Environment = settingsRoot.Environment },
                new VersionSettingsModel { Version = settingsRoot.Version },
                settingsRoot.SecretManagement,
                settingsRoot.AiDiagnostics,
                settingsRoot.Serilog,
                new ConnectionStringsSettingsModel { ConnectionStrings = settingsRoot.ConnectionStrings },
                settingsRoot.Settings,
                settingsRoot.Relay,
                new AllowedHostsSettingsModel { AllowedHosts = settingsRoot.AllowedHosts });
        }

        /// <summary>
        /// Saves all settings to the underlying storage, encrypting sensitive values.
        /// </summary>
        /// <param name="settingsRoot">The full settings model to save.</param>
        /// <returns>Returns a Task.</returns>
        public async Task SaveAsync(SettingsRoot settingsRoot)
        {
            // Environment, version, connection strings and allowed hosts are plain values on
            // SettingsRoot, so they are wrapped in models here to fit the section-based overload.
            // The other sections are passed on as they are.
            EnvironmentSettingsModel environmentSettingsModel = new EnvironmentSettingsModel()
            {
                Environment = settingsRoot.Environment
            };

            VersionSettingsModel versionSettingsModel = new VersionSettingsModel()
            {
                Version = settingsRoot.Version
            };

            // The wrapper holds the same dictionary instance as settingsRoot.ConnectionStrings, so
            // encryption in Protect also replaces the values in the caller's SettingsRoot.
            ConnectionStringsSettingsModel connectionStringsSettingsModel = new ConnectionStringsSettingsModel()
            {
                ConnectionStrings = settingsRoot.ConnectionStrings
            };

            AllowedHostsSettingsModel allowedHostsSettingsModel = new AllowedHostsSettingsModel()
            {
                AllowedHosts = settingsRoot.AllowedHosts
            };

            // Every section is written on each call, so the stored JSON is always replaced as a
            // whole.
            await SaveAsync(
                environmentSettingsModel,
                versionSettingsModel,
                settingsRoot.SecretManagement,
                settingsRoot.AiDiagnostics,
                settingsRoot.Serilog,
                connectionStringsSettingsModel,
                settingsRoot.Settings,
                settingsRoot.Relay,
                allowedHostsSettingsModel);
        }

        /// <summary>
        /// Saves an async.
        /// </summary>
        /// <param name="environmentSettingsModel">The environment settings model.</param>
        /// <param name="versionSettingsModel">The version settings model.</param>
        /// <param name="secretManagementModel">The secret management model.</param>
        /// <param name="aiDiagnosticsSettingsModel">The AI diagnostics settings model.</param>
        /// <param name="serilogSettingsModel">The serilog settings model.</param>
        /// <param name="connectionStringsSettingsModel">The connection strings settings model.</param>
        /// <param name="agentSettingsModel">The agent settings model.</param>
        /// <param name="relaySettings">The relay settings.</param>
        /// <param name="allowedHostsSettingsModel">The allowed hosts settings model.</param>
        /// <returns>The Task.</returns>
        public async Task SaveAsync(
            EnvironmentSettingsModel environmentSettingsModel,
            VersionSettingsModel versionSettingsModel,
            SecretManagementModel secretManagementModel,
            AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
            SerilogSettingsModel serilogSettingsModel,
            ConnectionStringsSettingsModel connectionStringsSettingsModel,
            AgentSettingsModel agentSettingsModel,
            RelaySettings relaySettings,
            AllowedHostsSettingsModel allowedHostsSettingsModel)
        {
            // Serialize encrypts before it returns. PersistAsync therefore receives protected
            // values; a protection failure is logged and rethrown, so nothing is persisted.
            string settingsJson = this.Serialize(
                environmentSettingsModel,
                versionSettingsModel,
                secretManagementModel,
                aiDiagnosticsSettingsModel,
                serilogSettingsModel,
                connectionStringsSettingsModel,
                agentSettingsModel,
                relaySettings,
                allowedHostsSettingsModel);

            // Where and how the JSON is stored is decided by the derived class.
            await this.PersistAsync(settingsJson);
        }

        /// <summary>
        /// Serializes the specified environment settings model.
        /// </summary>
        /// <param name="environmentSettingsModel">The environment settings model.</param>
        /// <param name="versionSettingsModel">The version settings model.</param>
        /// <param name="secretManagementModel">The secret management model.</param>
        /// <param name="aiDiagnosticsSettingsModel">The AI diagnostics settings model.</param>
        /// <param name="serilogSettingsModel">The serilog settings model.</param>
        /// <param name="connectionStringsSettingsModel">The connection strings settings model.</param>
        /// <param name="agentSettingsModel">The agent settings model.</param>
        /// <param name="relaySettings">The relay settings.</param>
        /// <param name="allowedHostsSettingsModel">The allowed hosts settings model.</param>
        /// <returns>The Serialize.</returns>
        public string Serialize(
            EnvironmentSettingsModel environmentSettingsModel,
            VersionSettingsModel versionSettingsModel,
            SecretManagementModel secretManagementModel,
            AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
            SerilogSettingsModel serilogSettingsModel,
            ConnectionStringsSettingsModel connectionStringsSettingsModel,
            AgentSettingsModel agentSettingsModel,
            RelaySettings relaySettings,
            AllowedHostsSettingsModel allowedHostsSettingsModel)
        {
            // All sections go through Protect before the root is built. Only the AI diagnostics
            // and connection strings overloads change anything; the rest return their argument
            // unchanged, so encrypting another section means changing its overload.
            environmentSettingsModel = this.Protect(environmentSettingsModel);
            versionSettingsModel = this.Protect(versionSettingsModel);
            secretManagementModel = this.Protect(secretManagementModel);
            aiDiagnosticsSettingsModel = this.Protect(aiDiagnosticsSettingsModel);
            serilogSettingsModel = this.Protect(serilogSettingsModel);
            connectionStringsSettingsModel = this.Protect(connectionStringsSettingsModel);
            agentSettingsModel = this.Protect(agentSettingsModel);
            relaySettings = this.Protect(relaySettings);
            allowedHostsSettingsModel = this.Protect(allowedHostsSettingsModel);

            // A new root is built, but it shares the same section objects and dictionary as the
            // arguments, so nothing is deep-copied.
            SettingsRoot newSettingsRootJson = new(
                environmentSettingsModel,
                versionSettingsModel,
                secretManagementModel,
                aiDiagnosticsSettingsModel,
                serilogSettingsModel,
                connectionStringsSettingsModel,
                agentSettingsModel,
                relaySettings,
                allowedHostsSettingsModel);

            // Uses the shared SettingsJsonSerializerOptions rather than the serializer defaults,
            // so property naming and formatting follow that one definition.
            string jsonString = JsonSerializer.Serialize(
                newSettingsRootJson,
                SettingsJsonSerializerOptions.JsonSerializerOptions);

            return jsonString;
        }

        public SecretManagementModel Protect(SecretManagementModel secretManagementModel)
        {
            return secretManagementModel;
        }

        public EnvironmentSettingsModel Protect(EnvironmentSettingsModel environmentSettingsModel)
        {
            return environmentSettingsModel;
        }

        public VersionSettingsModel Protect(VersionSettingsModel versionSettingsModel)
        {
            return versionSettingsModel;
        }

        public AiDiagnosticsSettingsModel Protect(
            AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
        {
            this._logger.LogTrace("Protecting aiDiagnosticsSettingsModel.ApiKey");

            try
            {
                // A key that already starts with PROTECTED_ is taken as encrypted and left
                // unchanged, so saving the same settings twice does not encrypt it again. A null
                // model or key makes the comparison null rather than false, so it also takes the
                // else branch and stays null.
                if (aiDiagnosticsSettingsModel?.ApiKey?.StartsWith("PROTECTED_") == false)
                {
                    // Protect is synchronous, so the encryption task is waited on here. An
                    // exception from it comes out through GetResult and is handled by the catch
                    // below.
                    aiDiagnosticsSettingsModel.ApiKey = this._secretManager.EncryptAsync(aiDiagnosticsSettingsModel.ApiKey).GetAwaiter().GetResult();

                    this._logger.LogTrace("Protected aiDiagnosticsSettingsModel.ApiKey");
                }
                else
                {
                    this._logger.LogTrace("Skipping protection of aiDiagnosticsSettingsModel.ApiKey as it is already protected.");
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and rethrown, so the save does not go ahead with the key
                // unencrypted.
                this._logger.LogError(ex, "Failed to protect aiDiagnosticsSettingsModel.ApiKey");
                throw;
            }

            return aiDiagnosticsSettingsModel;
        }

        public SerilogSettingsModel Protect(SerilogSettingsModel serilogSettingsModel)
        {
            return serilogSettingsModel;
        }

        public RelaySettings Protect(RelaySettings relaySettings)
        {
            return relaySettings;
        }

        public AllowedHostsSettingsModel Protect(
            AllowedHostsSettingsModel allowedHostsSettingsModel)
        {
            return allowedHostsSettingsModel;
        }

        public ConnectionStringsSettingsModel Protect(
            ConnectionStringsSettingsModel connectionStringsSettingsModel)
        {
            try
            {
                // A null dictionary stays null in the output. An empty one passes through with
                // nothing encrypted.
                if (connectionStringsSettingsModel?.ConnectionStrings is not null)
                {
                    foreach (KeyValuePair<string, string> keyValuePair in connectionStringsSettingsModel
                                 .ConnectionStrings)
                    {
                        // Entries already starting with PROTECTED_ are written unchanged. A null
                        // value makes the comparison null rather than false and stays null.
                        if (connectionStringsSettingsModel.ConnectionStrings[keyValuePair.Key]
                                ?.StartsWith("PROTECTED_") == false)
                        {
                            // Only the value of an existing key is replaced; no keys are added or
                            // removed. The wait on the encryption task works as in the AI
                            // diagnostics overload.
                            connectionStringsSettingsModel.ConnectionStrings[keyValuePair.Key] = this._secretManager.EncryptAsync(keyValuePair.Value).GetAwaiter().GetResult();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the loop partway and is rethrown, so nothing is saved.
                // Entries encrypted before it keep their new values.
                this._logger.LogError(ex, "Failed to protect connectionStringsSettingsModel.ConnectionStrings");
                throw;
            }

            return connectionStringsSettingsModel;
        }

        public AgentSettingsModel Protect(
            AgentSettingsModel agentSettingsModel)
        {
            return agentSettingsModel;
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SaveProtectedSettingsToFileServiceBase"/> class.
        /// </summary>
        /// <param name="secretManager">
        /// The secret manager.
        /// </param>
        /// <param name="logger">
        /// The logger.
        /// </param>
        /// <param name="serviceScopeFactory">
        /// The service scope factory.
        /// </param>
        protected SaveProtectedSettingsToFileServiceBase(
            SecretManager secretManager,
            ILogger logger,
            IServiceScopeFactory serviceScopeFactory)
        {
            this._secretManager = secretManager;
            this._logger = logger;
            this._serviceScopeFactory = serviceScopeFactory;
        }

        /// <summary>
        /// Saves the asynchronous.
        /// </summary>
        /// <param name="environmentSettingsModel">
        /// The environment settings model.
        /// </param>
        /// <returns>The Task.</returns>
        public async Task SaveAsync(
            EnvironmentSettingsModel environmentSettingsModel)
        {
            // The scope is disposed only after the awaited save finishes, so everything resolved
            // from it stays usable for the whole save.
            using (IServiceScope serviceScope = this._serviceScopeFactory.CreateScope())
            {
                SettingsRoot settingsRoot = serviceScope
                    .ServiceProvider.GetRequiredService<SettingsRoot>();

                // Only the Environment string is taken from the model. Every other section is
                // saved as the resolved SettingsRoot holds it.
                settingsRoot.Environment = environmentSettingsModel.Environment;

                await this.SaveAsync(settingsRoot);
            }
        }

        /// <summary>
        /// Saves the asynchronous.
        /// </summary>
        /// <param name="versionSettingsModel">
        /// The version settings model.
        /// </param>
        /// <returns>
        /// The Task.
        /// </returns>
        public async Task SaveAsync(
            VersionSettingsModel versionSettingsModel)
        {
            using (IServiceScope serviceScope = this._serviceScopeFactory.CreateScope())
            {
                SettingsRoot settingsRoot = serviceScope
                    .ServiceProvider.GetRequiredService<SettingsRoot>();

                settingsRoot.Version = versionSettingsModel.Version;

                await this.SaveAsync(settingsRoot);
            }
        }

        /// <summary>
        /// Saves the asynchronous.
        /// </summary>
        /// <param name="secretManagementModel">
        /// The secret management model.
        /// </param>
        /// <returns>The Task.</returns>
        public async Task SaveAsync(
            SecretManagementModel secretManagementModel)
        {
            using (IServiceScope serviceScope = this._serviceScopeFactory.CreateScope())
            {
                SettingsRoot settingsRoot = serviceScope
                    .ServiceProvider.GetRequiredService<SettingsRoot>();

                settingsRoot.SecretManagement = secretManagementModel;

                await this.SaveAsync(settingsRoot);
            }
        }

        /// <summary>
        /// Saves the asynchronous.
        /// </summary>
        /// <param name="aiDiagnosticsSettingsModel">
        /// The AI diagnostics settings model.
        /// </param>
        /// <returns>The Task.</returns>
        public async Task SaveAsync(
            AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
        {
            using (IServiceScope serviceScope = this._serviceScopeFactory.CreateScope())
            {
                SettingsRoot settingsRoot = serviceScope
                    .ServiceProvider.GetRequiredService<SettingsRoot>();

                settingsRoot.AiDiagnostics = aiDiagnosticsSettingsModel;

                await this.SaveAsync(settingsRoot);
            }
        }

        /// <summary>
        /// Saves the asynchronous.
        /// </summary>
        /// <param name="serilogSettingsModel">
        /// The serilog settings model.
        /// </param>
        /// <returns>The Task.</returns>
        public async Task SaveAsync(
            SerilogSettingsModel serilogSettingsModel)
        {
            using (IServiceScope serviceScope = this._serviceScopeFactory.CreateScope())
            {
                SettingsRoot settingsRoot = serviceScope
                    .ServiceProvider.GetRequiredService<SettingsRoot>();

                settingsRoot.Serilog = serilogSettingsModel;

                await this.SaveAsync(settingsRoot);
            }
        }

        /// <summary>
        /// Saves the asynchronous.
        /// </summary>
        /// <param name="connectionStringsSettingsModel">
        /// The connection strings settings model.
        /// </param>
        /// <returns>The Task.</returns>
        public async Task SaveAsync(
            ConnectionStringsSettingsModel connectionStringsSettingsModel)
        {
            using (IServiceScope serviceScope = this._serviceScopeFactory.CreateScope())
            {
                SettingsRoot settingsRoot = serviceScope
                    .ServiceProvider.GetRequiredService<SettingsRoot>();

                // The dictionary instance itself is assigned, so the protection step also encrypts
                // the values inside the caller's model.
                settingsRoot.ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;

                await this.SaveAsync(settingsRoot);
            }
        }

        /// <summary>
        /// Saves the asynchronous.
        /// </summary>
        /// <param name="agentSettingsModel">
        /// The agent settings model.
        /// </param>
        /// <returns>The Task.</returns>
        public async Task SaveAsync(
            AgentSettingsModel agentSettingsModel)
        {
            using (IServiceScope serviceScope = this._serviceScopeFactory.CreateScope())
            {
                SettingsRoot settingsRoot = serviceScope
                    .ServiceProvider.GetRequiredService<SettingsRoot>();

                settingsRoot.Settings = agentSettingsModel;

                await this.SaveAsync(settingsRoot);
            }
        }

        /// <summary>
        /// Saves the asynchronous.
        /// </summary>
        /// <param name="relaySettings">
        /// The relay settings.
        /// </param>
        /// <returns>The Task.</returns>
        public async Task SaveAsync(
            RelaySettings relaySettings)
        {
            using (IServiceScope serviceScope = this._serviceScopeFactory.CreateScope())
            {
                SettingsRoot settingsRoot = serviceScope
                    .ServiceProvider.GetRequiredService<SettingsRoot>();

                settingsRoot.Relay = relaySettings;

                await this.SaveAsync(settingsRoot);
            }
        }

        /// <summary>
        /// Saves the asynchronous.
        /// </summary>
        /// <param name="allowedHostsSettingsModel">
        /// The allowed hosts settings model.
        /// </param>
        /// <returns>
        /// The Task.
        /// </returns>
        public async Task SaveAsync(
            AllowedHostsSettingsModel allowedHostsSettingsModel)
        {
            using (IServiceScope serviceScope = this._serviceScopeFactory.CreateScope())
            {
                SettingsRoot settingsRoot = serviceScope
                    .ServiceProvider.GetRequiredService<SettingsRoot>();

                // Only the AllowedHosts string is copied, not the wrapper model.
                settingsRoot.AllowedHosts = allowedHostsSettingsModel.AllowedHosts;

                await this.SaveAsync(settingsRoot);
            }
        }
    }
}
