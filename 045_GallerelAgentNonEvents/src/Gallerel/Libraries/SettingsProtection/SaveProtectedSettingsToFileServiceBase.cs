using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.NonEvents.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection
{
    /// <summary>
    /// Represents a service that supports protecting sensitive configuration values by encrypting them before persistence and provides persistence behavior specific to a file-based store.
    /// </summary>
    /// <remarks>
    /// Create a concrete implementation of this class that defines how the protected settings should be saved (for example, to a file on disk or another file-based persistence mechanism).
    /// Sensitive values are encrypted using the provided <see cref="SecretManager"/> before being persisted. Typical sensitive fields include passwords and connection strings.
    /// </remarks>
    public abstract class SaveProtectedSettingsToFileServiceBase(SecretManager secretManager, ILogger logger, IServiceScopeFactory serviceScopeFactory) : ISaveProtectedSettingsService
    {
        private readonly SecretManager _secretManager = secretManager;
        private readonly ILogger _logger = logger;
        private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;

        /// <summary>
        /// Persists the provided protected settings (already serialized) to the underlying storage.
        /// </summary>
        /// <param name="protectedSettings">Serialized JSON string of settings.</param>
        protected abstract Task PersistAsync(string protectedSettings);

        /// <summary>
        /// The settings file is the persisted copy, which the caller reads itself.
        /// </summary>
        public virtual Task<string?> ReadPersistedAsync() => Task.FromResult<string?>(null);

        /// <summary>
        /// Returns the provided <see cref="SecretManagementModel"/> unchanged; it holds no fields that are encrypted.
        /// </summary>
        /// <param name="secretManagementModel">The secret management settings.</param>
        /// <returns>The input model, unchanged.</returns>
        public SecretManagementModel Protect(SecretManagementModel secretManagementModel)
        {
            // Returned as is; the section is still routed through Protect so it can be extended
            // later without changing Serialize.
            return secretManagementModel;
        }

        /// <summary>
        /// Returns the provided <see cref="EnvironmentSettingsModel"/> unchanged; it holds no fields that are encrypted.
        /// </summary>
        /// <param name="environmentSettingsModel">The environment settings.</param>
        /// <returns>The input model, unchanged.</returns>
        public EnvironmentSettingsModel Protect(EnvironmentSettingsModel environmentSettingsModel)
        {
            return environmentSettingsModel;
        }

        /// <summary>
        /// Returns the provided <see cref="VersionSettingsModel"/> unchanged; it holds no fields that are encrypted.
        /// </summary>
        /// <param name="versionSettingsModel">The version settings.</param>
        /// <returns>The input model, unchanged.</returns>
        public VersionSettingsModel Protect(VersionSettingsModel versionSettingsModel)
        {
            return versionSettingsModel;
        }

        /// <summary>
        /// Encrypts relevant fields in an <see cref="AiDiagnosticsSettingsModel"/> instance and returns the resulting model.
        /// </summary>
        /// <param name="aiDiagnosticsSettingsModel">The AI diagnostics settings to protect.</param>
        /// <returns>The input model with relevant fields encrypted.</returns>
        public AiDiagnosticsSettingsModel Protect(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
        {
            _logger.LogTrace("Protecting aiDiagnosticsSettingsModel.ApiKey");

            try
            {
                // A null model or ApiKey makes the comparison null rather than false, so it falls to the
                // else branch and is logged as already protected; null is never passed to
                // EncryptAsync.
                if (aiDiagnosticsSettingsModel?.ApiKey?.StartsWith("PROTECTED_") == false)
                {
                    // The "PROTECTED_" prefix check keeps a value from being encrypted twice, so
                    // Protect can run on every save without re-wrapping a stored secret. This
                    // relies on EncryptAsync output itself starting with "PROTECTED_"; if the
                    // secret manager's output format changes, every save would re-encrypt the
                    // previous ciphertext. The call blocks on the async result because Protect is
                    // synchronous.
                    aiDiagnosticsSettingsModel.ApiKey = _secretManager.EncryptAsync(aiDiagnosticsSettingsModel.ApiKey).GetAwaiter().GetResult();
                    _logger.LogTrace("Protected aiDiagnosticsSettingsModel.ApiKey");
                }
                else
                {
                    _logger.LogTrace("Skipping protection of aiDiagnosticsSettingsModel.ApiKey as it is already protected.");
                }
            }
            catch (Exception e)
            {
                // A failed encryption is logged and rethrown, so the save does not go ahead with
                // the key unencrypted.
                _logger.LogError(e, "Failed to protect aiDiagnosticsSettingsModel.ApiKey");
                throw;
            }

            return aiDiagnosticsSettingsModel;
        }

        /// <summary>
        /// Returns the provided <see cref="SerilogSettingsModel"/> unchanged; it holds no fields that are encrypted.
        /// </summary>
        /// <param name="serilogSettingsModel">The Serilog settings.</param>
        /// <returns>The input model, unchanged.</returns>
        public SerilogSettingsModel Protect(SerilogSettingsModel serilogSettingsModel)
        {
            return serilogSettingsModel;
        }

        /// <summary>
        /// Returns the provided <see cref="RelaySettings"/> unchanged; it holds no fields that are encrypted.
        /// </summary>
        /// <param name="relaySettings">The relay settings.</param>
        /// <returns>The input model, unchanged.</returns>
        public RelaySettings Protect(RelaySettings relaySettings)
        {
            return relaySettings;
        }

        /// <summary>
        /// Returns the provided <see cref="AllowedHostsSettingsModel"/> unchanged; it holds no fields that are encrypted.
        /// </summary>
        /// <param name="allowedHostsSettingsModel">The allowed hosts settings.</param>
        /// <returns>The input model, unchanged.</returns>
        public AllowedHostsSettingsModel Protect(AllowedHostsSettingsModel allowedHostsSettingsModel)
        {
            return allowedHostsSettingsModel;
        }

        /// <summary>
        /// Returns the provided <see cref="UseLazyLoadingSettingsModel"/> unchanged; it holds no fields that are encrypted.
        /// </summary>
        /// <param name="useLazyLoadingSettingsModel">The UseLazyLoading settings.</param>
        /// <returns>The input model, unchanged.</returns>
        public UseLazyLoadingSettingsModel Protect(UseLazyLoadingSettingsModel useLazyLoadingSettingsModel)
        {
            return useLazyLoadingSettingsModel;
        }

        /// <summary>
        /// Encrypts connection strings in the specified settings model and returns the updated model.
        /// </summary>
        /// <param name="connectionStringsSettingsModel">The models containing connection strings to encrypt.</param>
        /// <returns>The same <see cref="ConnectionStringsSettingsModel"/> instance with its ConnectionStrings values encrypted.</returns>
        public ConnectionStringsSettingsModel Protect(ConnectionStringsSettingsModel connectionStringsSettingsModel)
        {
            try
            {
                if (connectionStringsSettingsModel.ConnectionStrings != null)
                {
                    // Only entries whose value lacks the "PROTECTED_" prefix are encrypted; an
                    // empty or null dictionary leaves the model untouched.
                    foreach (KeyValuePair<string, string> connectionString in connectionStringsSettingsModel.ConnectionStrings)
                    {
                        // Assigning through the indexer to an existing key replaces a value
                        // without adding or removing entries. A null connection string is left
                        // as it is.
                        if (connectionStringsSettingsModel.ConnectionStrings[connectionString.Key]?.StartsWith("PROTECTED_") == false)
                            connectionStringsSettingsModel.ConnectionStrings[connectionString.Key] = _secretManager.EncryptAsync(connectionString.Value).GetAwaiter().GetResult();
                    }
                }
            }
            catch (Exception e)
            {
                // One try surrounds the whole loop, so a single failure stops protection of every
                // remaining connection string and is rethrown, so nothing is saved.
                _logger.LogError(e, "Failed to protect connectionStringsSettingsModel.ConnectionStrings");
                throw;
            }

            return connectionStringsSettingsModel;
        }

        /// <summary>
        /// Encrypts sensitive password fields in the provided agent settings model.
        /// </summary>
        /// <param name="agentSettingsModel">The agent settings model.</param>
        /// <returns>The input <see cref="AgentSettingsModel"/> instance with <c>Password</c> values encrypted.</returns>
        public AgentSettingsModel Protect(AgentSettingsModel agentSettingsModel)
        {
            // Only passwords and OAuth client secrets under Monitoring are encrypted. Each field
            // has its own try, and a failure is logged and rethrown, so nothing is saved.
            if (agentSettingsModel.Monitoring != null)
            {
                if (agentSettingsModel.Monitoring.NonEventViews != null)
                {
                    foreach (var nonEventView in agentSettingsModel.Monitoring.NonEventViews)
                    {
                        if (nonEventView.Impersonation != null)
                        {
                            _logger.LogTrace("Protecting nonEventViews.Impersonation.Password");

                            try
                            {
                                // A null Password yields null, not false, so it is skipped and
                                // logged as already protected rather than encrypted.
                                if (nonEventView.Impersonation.Password?.StartsWith("PROTECTED_") == false)
                                {
                                    nonEventView.Impersonation.Password = _secretManager.EncryptAsync(nonEventView.Impersonation.Password).GetAwaiter().GetResult();
                                    _logger.LogTrace("Protected nonEventViews.Impersonation.Password");
                                }
                                else
                                {
                                    _logger.LogTrace("Skipping protection of nonEventViews.Impersonation.Password as it is already protected.");
                                }
                            }
                            catch (Exception e)
                            {
                                _logger.LogError(e, "Failed to protect nonEventViews.Impersonation.Password");
                                throw;
                            }
                        }

                        if (nonEventView.OAuthSettings != null)
                        {
                            _logger.LogTrace("Protecting nonEventViews.OAuthSettings.ClientSecret");

                            try
                            {
                                // Same null rule as the password check: a null ClientSecret is
                                // skipped, never encrypted.
                                if (nonEventView.OAuthSettings.ClientSecret?.StartsWith("PROTECTED_") == false)
                                {
                                    nonEventView.OAuthSettings.ClientSecret = _secretManager.EncryptAsync(nonEventView.OAuthSettings.ClientSecret).GetAwaiter().GetResult();
                                    _logger.LogTrace("Protected nonEventViews.OAuthSettings.ClientSecret");
                                }
                                else
                                {
                                    _logger.LogTrace("Skipping protection of nonEventViews.OAuthSettings.ClientSecret as it is already protected.");
                                }
                            }
                            catch (Exception e)
                            {
                                _logger.LogError(e, "Failed to protect nonEventViews.OAuthSettings.ClientSecret");
                                throw;
                            }
                        }
                    }
                }

                // AckNackViews receive the same per-field treatment as NonEventViews, and the
                // prefix and null rules must stay identical between the two loops.
                if (agentSettingsModel.Monitoring.AckNackViews != null)
                {
                    foreach (var ackNackView in agentSettingsModel.Monitoring.AckNackViews)
                    {
                        if (ackNackView.Impersonation != null)
                        {
                            _logger.LogTrace("Protecting ackNackViews.Impersonation.Password");

                            try
                            {
                                if (ackNackView.Impersonation.Password?.StartsWith("PROTECTED_") == false)
                                {
                                    ackNackView.Impersonation.Password = _secretManager.EncryptAsync(ackNackView.Impersonation.Password).GetAwaiter().GetResult();
                                    _logger.LogTrace("Protected ackNackViews.Impersonation.Password");
                                }
                                else
                                {
                                    _logger.LogTrace("Skipping protection of ackNackViews.Impersonation.Password as it is already protected.");
                                }
                            }
                            catch (Exception e)
                            {
                                _logger.LogError(e, "Failed to protect ackNackViews.Impersonation.Password");
                                throw;
                            }
                        }

                        if (ackNackView.OAuthSettings != null)
                        {
                            _logger.LogTrace("Protecting ackNackViews.OAuthSettings.ClientSecret");

                            try
                            {
                                if (ackNackView.OAuthSettings.ClientSecret?.StartsWith("PROTECTED_") == false)
                                {
                                    ackNackView.OAuthSettings.ClientSecret = _secretManager.EncryptAsync(ackNackView.OAuthSettings.ClientSecret).GetAwaiter().GetResult();
                                    _logger.LogTrace("Protected ackNackViews.OAuthSettings.ClientSecret");
                                }
                                else
                                {
                                    _logger.LogTrace("Skipping protection of ackNackViews.OAuthSettings.ClientSecret as it is already protected.");
                                }
                            }
                            catch (Exception e)
                            {
                                _logger.LogError(e, "Failed to protect ackNackViews.OAuthSettings.ClientSecret");
                                throw;
                            }
                        }
                    }
                }
            }

            return agentSettingsModel;
        }

        /// <summary>
        /// Saves the environment portion of the current settings to the configured file store.
        /// </summary>
        /// <param name="environmentSettingsModel">The environment settings to save.</param>
        public async Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel)
        {
            using IServiceScope scope = _serviceScopeFactory.CreateScope();
            // The SettingsRoot resolved from a fresh scope is the current full settings, so saving
            // one section rewrites every other section with its present values. Only Environment
            // is copied here, not the whole model.
            SettingsRoot? currentSettings = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            currentSettings.Environment = environmentSettingsModel.Environment;
            await SaveAsync(currentSettings);
        }

        /// <summary>
        /// Saves the version portion of the current settings to the configured file store.
        /// </summary>
        /// <param name="versionSettingsModel">The version settings to save.</param>
        public async Task SaveAsync(VersionSettingsModel versionSettingsModel)
        {
            using IServiceScope scope = _serviceScopeFactory.CreateScope();
            SettingsRoot? currentSettings = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            currentSettings.Version = versionSettingsModel.Version;
            await SaveAsync(currentSettings);
        }

        /// <summary>
        /// Saves the provided secret management settings.
        /// </summary>
        /// <param name="secretManagementModel">The secret management settings to save.</param>
        public async Task SaveAsync(SecretManagementModel secretManagementModel)
        {
            using IServiceScope scope = _serviceScopeFactory.CreateScope();
            SettingsRoot? currentSettings = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            // The whole section object is replaced here, unlike the Environment, Version,
            // UseLazyLoading, ConnectionStrings and AllowedHosts overloads, which copy a single
            // property.
            currentSettings.SecretManagement = secretManagementModel;
            await SaveAsync(currentSettings);
        }

        /// <summary>
        /// Saves the provided AI diagnostics settings, merging them into the current settings file.
        /// </summary>
        /// <param name="aiDiagnosticsSettingsModel">The AI diagnostics settings to save.</param>
        public async Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
        {
            using IServiceScope scope = _serviceScopeFactory.CreateScope();
            SettingsRoot? currentSettings = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            currentSettings.AiDiagnostics = aiDiagnosticsSettingsModel;
            await SaveAsync(currentSettings);
        }

        /// <summary>
        /// Saves the provided Serilog settings, merging them into the current settings file.
        /// </summary>
        /// <param name="serilogSettingsModel">The Serilog settings to save.</param>
        public async Task SaveAsync(SerilogSettingsModel serilogSettingsModel)
        {
            using IServiceScope scope = _serviceScopeFactory.CreateScope();
            SettingsRoot? currentSettings = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            currentSettings.Serilog = serilogSettingsModel;
            await SaveAsync(currentSettings);
        }

        /// <summary>
        /// Saves the specified model containing lazy-loading settings, merging them into the current settings file.
        /// </summary>
        /// <param name="useLazyLoadingSettingsModel">The model representing lazy-loading settings to save.</param>
        public async Task SaveAsync(UseLazyLoadingSettingsModel useLazyLoadingSettingsModel)
        {
            using IServiceScope scope = _serviceScopeFactory.CreateScope();
            SettingsRoot? currentSettings = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            currentSettings.UseLazyLoading = useLazyLoadingSettingsModel.UseLazyLoading;
            await SaveAsync(currentSettings);
        }

        /// <summary>
        /// Saves the specified ConnectionStringsSettingsModel to the current settings file.
        /// </summary>
        /// <param name="connectionStringsSettingsModel">The connection strings settings to save.</param>
        public async Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel)
        {
            using IServiceScope scope = _serviceScopeFactory.CreateScope();
            SettingsRoot? currentSettings = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            // Only the dictionary is taken; it is then protected in place during serialization,
            // which changes the instance held by currentSettings as well.
            currentSettings.ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;
            await SaveAsync(currentSettings);
        }

        /// <summary>
        /// Saves the specified agent settings to the current settings file.
        /// </summary>
        /// <param name="agentSettingsModel">The agent settings to save.</param>
        public async Task SaveAsync(AgentSettingsModel agentSettingsModel)
        {
            using IServiceScope scope = _serviceScopeFactory.CreateScope();
            SettingsRoot? currentSettings = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            currentSettings.Settings = agentSettingsModel;
            await SaveAsync(currentSettings);
        }

        /// <summary>
        /// Saves the specified <see cref="RelaySettings"/> to the current settings file.
        /// </summary>
        /// <param name="relaySettings">The relay settings to save.</param>
        public async Task SaveAsync(RelaySettings relaySettings)
        {
            using IServiceScope scope = _serviceScopeFactory.CreateScope();
            SettingsRoot? currentSettings = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            currentSettings.Relay = relaySettings;
            await SaveAsync(currentSettings);
        }

        /// <summary>
        /// Saves the specified <see cref="AllowedHostsSettingsModel"/> to the current settings file.
        /// </summary>
        /// <param name="allowedHostsSettingsModel">The allowed hosts settings to save.</param>
        public async Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel)
        {
            using IServiceScope scope = _serviceScopeFactory.CreateScope();
            SettingsRoot? currentSettings = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            currentSettings.AllowedHosts = allowedHostsSettingsModel.AllowedHosts;
            await SaveAsync(currentSettings);
        }

        /// <summary>
        /// Saves the specified settings root to the associated settings store, applying any necessary protection of sensitive values.
        /// </summary>
        /// <param name="settingsRoot">The settings root object containing configuration values to be saved. Cannot be null.</param>
        public async Task SaveAsync(SettingsRoot settingsRoot)
        {
            // The flat properties of SettingsRoot are wrapped back into their section models, so
            // that each one can pass through the matching Protect overload before serialization.
            EnvironmentSettingsModel environmentSettingsModel = new()
            {
                Environment = settingsRoot.Environment,
            };

            VersionSettingsModel versionSettingsModel = new()
            {
                Version = settingsRoot.Version,
            };

            UseLazyLoadingSettingsModel useLazyLoadingSettingsModel = new()
            {
                UseLazyLoading = settingsRoot.UseLazyLoading,
            };

            // The dictionary is shared, not copied, so encryption during Serialize also changes
            // settingsRoot.ConnectionStrings for the caller.
            ConnectionStringsSettingsModel connectionStringsSettingsModel = new()
            {
                ConnectionStrings = settingsRoot.ConnectionStrings,
            };

            AllowedHostsSettingsModel allowedHostsSettingsModel = new()
            {
                AllowedHosts = settingsRoot.AllowedHosts,
            };

            await SaveAsync(environmentSettingsModel, versionSettingsModel, settingsRoot.SecretManagement, settingsRoot.AiDiagnostics, settingsRoot.Serilog, useLazyLoadingSettingsModel, connectionStringsSettingsModel, settingsRoot.Settings, settingsRoot.Relay, allowedHostsSettingsModel);
        }

        /// <summary>
        /// Protects the specified settings and persists them as JSON to the configured file storage.
        /// </summary>
        /// <param name="environmentSettingsModel">
        /// The environment settings. Sensitive values within this model are encrypted before persistence.
        /// This parameter cannot be <see langword="null" />.
        /// </param>
        /// <param name="versionSettingsModel">
        /// The version settings. Sensitive values within this model are encrypted before persistence.
        /// This parameter cannot be <see langword="null" />.
        /// </param>
        /// <param name="secretManagementModel">
        /// The secret management settings. Sensitive values within this model are encrypted before persistence.
        /// This parameter cannot be <see langword="null" />.
        /// </param>
        /// <param name="aiDiagnosticsSettingsModel">
        /// The AI diagnostics settings. Sensitive values within this model are encrypted before persistence.
        /// This parameter cannot be <see langword="null" />.
        /// </param>
        /// <param name="serilogSettingsModel">
        /// The Serilog settings. Sensitive values within this model are encrypted before persistence.
        /// This parameter cannot be <see langword="null" />.
        /// </param>
        /// <param name="useLazyLoadingSettingsModel">
        /// The UseLazyLoading settings. Sensitive values within this model are encrypted before persistence.
        /// This parameter cannot be <see langword="null" />.
        /// </param>
        /// <param name="connectionStringsSettingsModel">
        /// The connection strings settings. Sensitive values within this model are encrypted before persistence.
        /// This parameter cannot be <see langword="null" />.
        /// </param>
        /// <param name="agentSettingsModel">
        /// The agent settings. Sensitive values within this model are encrypted before persistence.
        /// This parameter cannot be <see langword="null" />.
        /// </param>
        /// <param name="relaySettings">
        /// The relay settings. Sensitive values within this model are encrypted before persistence.
        /// This parameter cannot be <see langword="null" />.
        /// </param>
        /// <param name="allowedHostsSettingsModel">
        /// The allowed hosts settings. Sensitive values within this model are encrypted before persistence.
        /// This parameter cannot be <see langword="null" />.
        /// </param>
        public async Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel, VersionSettingsModel versionSettingsModel, SecretManagementModel secretManagementModel, AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, SerilogSettingsModel serilogSettingsModel, UseLazyLoadingSettingsModel useLazyLoadingSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, AgentSettingsModel agentSettingsModel, RelaySettings relaySettings, AllowedHostsSettingsModel allowedHostsSettingsModel)
        {
            // Protection happens inside Serialize, so PersistAsync only ever receives
            // already-processed JSON and never plaintext models.
            string protectedSettings = Serialize(environmentSettingsModel, versionSettingsModel, secretManagementModel, aiDiagnosticsSettingsModel, serilogSettingsModel, useLazyLoadingSettingsModel, connectionStringsSettingsModel, agentSettingsModel, relaySettings, allowedHostsSettingsModel);

            await PersistAsync(protectedSettings);
        }

        /// <summary>
        /// Serializes the provided settings models to a JSON string, applying any necessary protection to sensitive data before serialization.
        /// </summary>
        /// <param name="environmentSettingsModel">The environment settings to be serialized. Cannot be null.</param>
        /// <param name="versionSettingsModel">The version settings to be serialized. Cannot be null.</param>
        /// <param name="secretManagementModel">The secret management settings to be serialized. Cannot be null.</param>
        /// <param name="aiDiagnosticsSettingsModel">The AI diagnostics settings to be serialized. Cannot be null.</param>
        /// <param name="serilogSettingsModel">The Serilog settings to be serialized. Cannot be null.</param>
        /// <param name="useLazyLoadingSettingsModel">The lazy loading settings to be serialized. Cannot be null.</param>
        /// <param name="connectionStringsSettingsModel">The connection strings settings to be serialized. Cannot be null.</param>
        /// <param name="agentSettingsModel">The agent settings to be serialized. Cannot be null.</param>
        /// <param name="relaySettings">The relay settings to be serialized. Cannot be null.</param>
        /// <param name="allowedHostsSettingsModel">The allowed hosts settings to be serialized. Cannot be null.</param>
        /// <returns>A JSON-formatted string containing the protected and serialized settings.</returns>
        public string Serialize(EnvironmentSettingsModel environmentSettingsModel, VersionSettingsModel versionSettingsModel, SecretManagementModel secretManagementModel, AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, SerilogSettingsModel serilogSettingsModel, UseLazyLoadingSettingsModel useLazyLoadingSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, AgentSettingsModel agentSettingsModel, RelaySettings relaySettings, AllowedHostsSettingsModel allowedHostsSettingsModel)
        {
            // Every section is passed through Protect, even those returned unchanged, so a new
            // sensitive field only needs handling inside the matching overload. Protect mutates
            // and returns the same instance, so the reassignments keep references unchanged.
            environmentSettingsModel = Protect(environmentSettingsModel);
            versionSettingsModel = Protect(versionSettingsModel);
            secretManagementModel = Protect(secretManagementModel);
            aiDiagnosticsSettingsModel = Protect(aiDiagnosticsSettingsModel);
            serilogSettingsModel = Protect(serilogSettingsModel);
            useLazyLoadingSettingsModel = Protect(useLazyLoadingSettingsModel);
            connectionStringsSettingsModel = Protect(connectionStringsSettingsModel);
            agentSettingsModel = Protect(agentSettingsModel);
            relaySettings = Protect(relaySettings);
            allowedHostsSettingsModel = Protect(allowedHostsSettingsModel);

            // The root is rebuilt from the protected models so that the serialized shape matches
            // the one SettingsRoot defines for reading.
            SettingsRoot settingsRoot = new(environmentSettingsModel: environmentSettingsModel, versionSettingsModel: versionSettingsModel, secretManagementModel: secretManagementModel, aiDiagnosticsSettingsModel: aiDiagnosticsSettingsModel, serilogSettingsModel: serilogSettingsModel, useLazyLoadingSettingsModel: useLazyLoadingSettingsModel, connectionStringsSettingsModel: connectionStringsSettingsModel, agentSettingsModel: agentSettingsModel, relaySettings: relaySettings, allowedHostsSettingsModel: allowedHostsSettingsModel);

            // The shared options object is used so that the written JSON uses the same naming and
            // converters as the code that reads it.
            string protectedSettings = JsonSerializer.Serialize(settingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions);
            return protectedSettings;
        }
    }
}
