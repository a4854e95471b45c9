using Microsoft.Extensions.DependencyInjection;

using Gallerel.Agent.IBM.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Extensions;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Service for saving protected settings to a file.
/// </summary>
public abstract class SaveProtectedSettingsToFileServiceBase : ISaveProtectedSettingsService
{
    private readonly SecretManager _secretManager;
    private readonly ILogger _logger;
    private readonly IServiceScopeFactory _serviceScopeFactory;

    /// <summary>
    /// Persists the protected settings to a file.
    /// </summary>
    /// <param name="protectedSettings"></param>
    /// <returns>Task</returns>
    protected abstract Task PersistAsync(string protectedSettings);

    /// <summary>
    /// Protects the settings.
    /// </summary>
    /// <param name="secretManagementModel"></param>
    /// <returns><see cref="SecretManagementModel"/></returns>
    public SecretManagementModel Protect(SecretManagementModel secretManagementModel)
    {
        // Nothing to protect

        return secretManagementModel;
    }

    /// <summary>
    /// Protects the settings.
    /// </summary>
    /// <param name="environmentSettingsModel"></param>
    /// <returns><see cref="EnvironmentSettingsModel"/></returns>
    public EnvironmentSettingsModel Protect(EnvironmentSettingsModel environmentSettingsModel)
    {
        // Nothing to protect

        return environmentSettingsModel;
    }

    /// <summary>
    /// Protects the settings.
    /// </summary>
    /// <param name="versionSettingsModel"></param>
    /// <returns><see cref="VersionSettingsModel"/></returns>
    public VersionSettingsModel Protect(VersionSettingsModel versionSettingsModel)
    {
        // Nothing to protect

        return versionSettingsModel;
    }

    /// <summary>
    /// Encrypts ApiKey unless it already starts with "PROTECTED_", so calling this again on a saved
    /// model does not encrypt twice. A null ApiKey gives null from the ?. chain, which is not
    /// false, so it is left null. The model is changed in place and also returned.
    /// </summary>
    public AiDiagnosticsSettingsModel Protect(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
    {
        _logger.LogTrace("Protecting aiDiagnosticsSettingsModel.ApiKey");

        try
        {
            // Encrypt ApiKey
            if (aiDiagnosticsSettingsModel?.ApiKey?.StartsWith("PROTECTED_") == false)
            {
                // EncryptAsync is blocked on synchronously because the Protect overloads are
                // synchronous. Any exception is logged below and rethrown, so the plaintext value
                // is not written to the file.
                aiDiagnosticsSettingsModel.ApiKey = _secretManager.EncryptAsync(aiDiagnosticsSettingsModel.ApiKey).GetAwaiter().GetResult();
                _logger.LogTrace("Protected aiDiagnosticsSettingsModel.ApiKey");
            }
            else
            {
                _logger.LogTrace("Skipping protection of aiDiagnosticsSettingsModel.ApiKey as it is already protected.");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,"Failed to protect aiDiagnosticsSettingsModel.ApiKey");
            throw;
        }
        
        return aiDiagnosticsSettingsModel;
    }

    /// <summary>
    /// Serilog settings hold no secrets and are returned unchanged.
    /// </summary>
    public SerilogSettingsModel Protect(SerilogSettingsModel serilogSettingsModel)
    {
        // Nothing to protect

        return serilogSettingsModel;
    }

    /// <summary>
    /// Relay settings are returned unchanged; this method encrypts nothing in them.
    /// </summary>
    public RelaySettings Protect(RelaySettings relaySettings)
    {
        // Nothing to protect

        return relaySettings;
    }

    /// <summary>
    /// AllowedHosts is a plain string and is returned unchanged.
    /// </summary>
    public AllowedHostsSettingsModel Protect(AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        // Nothing to protect

        return allowedHostsSettingsModel;
    }

    /// <summary>
    /// Protects the settings.
    /// </summary>
    /// <param name="connectionStringsSettingsModel"></param>
    /// <returns><see cref="ConnectionStringsSettingsModel"/></returns>
    public ConnectionStringsSettingsModel Protect(ConnectionStringsSettingsModel connectionStringsSettingsModel)
    {
        // Nothing to protect

        return connectionStringsSettingsModel;
    }

    /// <summary>
    /// UseLazyLoading is a bool and has nothing to encrypt.
    /// </summary>
    public UseLazyLoadingSettingsModel Protect(UseLazyLoadingSettingsModel useLazyLoadingSettingsModel)
    {
        // Nothing to protect

        return useLazyLoadingSettingsModel;
    }

    /// <summary>
    /// Protects the settings.
    /// </summary>
    /// <param name="agentSettingsModel"></param>
    /// <returns><see cref="AgentSettingsModel"/></returns>
    public AgentSettingsModel Protect(AgentSettingsModel agentSettingsModel)
    {
        // A null Monitoring or QueueManagers list is skipped, so an agent with no queue managers
        // saves without error.
        if (agentSettingsModel.Monitoring is not null && agentSettingsModel.Monitoring.QueueManagers is not null)
        {
            foreach (var queueManagers in agentSettingsModel.Monitoring.QueueManagers)
            {
                _logger.LogTrace("Protecting queueManagers.Password");

                // Each password has its own try, so a failure on one queue manager is logged and
                // then thrown again, which stops the save.
                try
                {
                    // Encrypt Password
                    if (queueManagers.Password?.StartsWith("PROTECTED_") == false)
                    {
                        queueManagers.Password = _secretManager.EncryptAsync(queueManagers.Password).GetAwaiter().GetResult();
                        _logger.LogTrace("Protected queueManagers.Password");
                    }
                    else
                    {
                        _logger.LogTrace("Skipping protection of queueManagers.Password as it is already protected.");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to protect queueManagers.Password");
                    throw;
                }
            }
        }

        // Each log source can carry up to three secrets: Password,
        // ConfigurationDatabaseConnectionString and LogAPI.ClientSecret. Each one is protected and
        // logged on its own.
        if (agentSettingsModel.Logging is not null && agentSettingsModel.Logging.LogSources is not null)
        {
            foreach (var logSource in agentSettingsModel.Logging.LogSources)
            {
                _logger.LogTrace("Protecting logSources.Password");
                
                try
                {
                    // Encrypt
                    if (logSource.Password?.StartsWith("PROTECTED_") == false)
                    {
                        logSource.Password = _secretManager.EncryptAsync(logSource.Password).GetAwaiter().GetResult();
                        _logger.LogTrace("Protected logSources.Password");
                    }
                    else
                    {
                        _logger.LogTrace("Skipping protection of logSources.Password as it is already protected.");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to protect logSources.Password");
                    throw;
                }

                _logger.LogTrace("Protecting logSources.ConfigurationDatabaseConnectionString");

                // This has a separate try from the Password above, so its failure is logged under
                // its own name.
                try
                {
                    // Encrypt
                    if (logSource.ConfigurationDatabaseConnectionString?.StartsWith("PROTECTED_") == false)
                    {
                        logSource.ConfigurationDatabaseConnectionString = _secretManager.EncryptAsync(logSource.ConfigurationDatabaseConnectionString).GetAwaiter().GetResult();
                        _logger.LogTrace("Protected logSources.ConfigurationDatabaseConnectionString");
                    }
                    else
                    {
                        _logger.LogTrace("Skipping protection of logSources.ConfigurationDatabaseConnectionString as it is already protected.");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to protect logSources.ConfigurationDatabaseConnectionString");
                    throw;
                }
                
                // Optional LogAPI
                
                if (logSource.LogAPI is not null)
                {
                    _logger.LogTrace("Protecting logSources.LogAPI.ClientSecret");
                
                    try
                    {
                        // Encrypt
                        if (logSource.LogAPI.ClientSecret?.StartsWith("PROTECTED_") == false)
                        {
                            logSource.LogAPI.ClientSecret = _secretManager.EncryptAsync(logSource.LogAPI.ClientSecret).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected logSources.LogAPI.ClientSecret");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of logSources.LogAPI.ClientSecret as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect logSources.LogAPI.ClientSecret");
                        throw;
                    }
                }
            }
        }

        return agentSettingsModel;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SaveProtectedSettingsToFileServiceBase"/> class.
    /// </summary>
    /// <param name="secretManager"></param>
    /// <param name="logger"></param>
    /// <param name="serviceScopeFactory"></param>
    protected SaveProtectedSettingsToFileServiceBase(SecretManager secretManager, ILogger logger, IServiceScopeFactory serviceScopeFactory)
    {
        _secretManager = secretManager;
        _logger = logger;
        _serviceScopeFactory = serviceScopeFactory;
    }

    /// <summary>
    /// Protects the EnvironmentSettingsModel and saves them to a file specified in appsettings.json.
    /// </summary>
    /// <returns>Task"/></returns>
    public async Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel)
    {
        // A fresh scope is used so that SettingsRoot is resolved as the currently loaded settings.
        // Only the Environment section is replaced, and the whole root is then written back.
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            // Modify Environment
            settingsRoot.Environment = environmentSettingsModel.Environment;

            await SaveAsync(settingsRoot);
        }
    }

    /// <summary>
    /// Protects the VersionSettingsModel and saves them to a file specified in appsettings.json.
    /// </summary>
    /// <returns>Task"/></returns>
    public async Task SaveAsync(VersionSettingsModel versionSettingsModel)
    {
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            // Modify Version
            settingsRoot.Version = versionSettingsModel.Version;

            await SaveAsync(settingsRoot);
        }
    }

    /// <summary>
    /// Protects the SecretManagementModel and saves them to a file specified in appsettings.json.
    /// </summary>
    /// <returns>Task"/></returns>
    public async Task SaveAsync(SecretManagementModel secretManagementModel)
    {
        // Replaces the whole SecretManagement section by reference. Protect does nothing to it, so
        // it is written exactly as given.
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            // Modify SecretManagement
            settingsRoot.SecretManagement = secretManagementModel;

            await SaveAsync(settingsRoot);
        }
    }

    /// <summary>
    /// Protects the AiDiagnosticsSettingsModel and saves them to a file specified in appsettings.json.
    /// </summary>
    /// <returns>Task"/></returns>
    public async Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
    {
        // The AI key is encrypted later, in Serialize, and not here. Saving this section writes
        // out every other section again too.
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            // Modify AiDiagnostics
            settingsRoot.AiDiagnostics = aiDiagnosticsSettingsModel;

            await SaveAsync(settingsRoot);
        }
    }

    /// <summary>
    /// Replaces only the Serilog section and rewrites the full file, including every other section
    /// taken from the resolved SettingsRoot.
    /// </summary>
    public async Task SaveAsync(SerilogSettingsModel serilogSettingsModel)
    {
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            // Modify Serilog
            settingsRoot.Serilog = serilogSettingsModel;

            await SaveAsync(settingsRoot);
        }
    }

    /// <summary>
    /// Protects the UseLazyLoadingSettingsModel and saves them to a file specified in appsettings.json.
    /// </summary>
    /// <returns>Task"/></returns>
    public async Task SaveAsync(UseLazyLoadingSettingsModel useLazyLoadingSettingsModel)
    {
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            // Modify UseLazyLoading
            settingsRoot.UseLazyLoading = useLazyLoadingSettingsModel.UseLazyLoading;

            await SaveAsync(settingsRoot);
        }
    }

    /// <summary>
    /// Protects the ConnectionStringsSettingsModel and saves them to a file specified in appsettings.json.
    /// </summary>
    /// <returns>Task"/></returns>
    public async Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel)
    {
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            // Modify ConnectionStrings
            settingsRoot.ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;

            await SaveAsync(settingsRoot);
        }
    }
    
    /// <summary>
    /// Protects the AgentSettingsModel and saves them to a file specified in appsettings.json.
    /// </summary>
    /// <returns>Task"/></returns>
    public async Task SaveAsync(AgentSettingsModel agentSettingsModel)
    {
        // The agent section is stored by reference. Serialize then encrypts its passwords in
        // place, so the caller's model is changed too.
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            // Modify AgentSettings
            settingsRoot.Settings = agentSettingsModel;

            await SaveAsync(settingsRoot);
        }
    }

    /// <summary>
    /// Protects the relaySettingsModel and saves them to a file specified in appsettings.json.
    /// </summary>
    /// <returns>Task"/></returns>
    public async Task SaveAsync(RelaySettings relaySettings)
    {
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            // Modify Relay
            settingsRoot.Relay = relaySettings;

            await SaveAsync(settingsRoot);
        }
    }

    /// <summary>
    /// Protects the AllowedHostsSettingsModel and saves them to a file specified in appsettings.json.
    /// </summary>
    /// <returns>Task"/></returns>
    public async Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            // Modify AllowedHosts
            settingsRoot.AllowedHosts = allowedHostsSettingsModel.AllowedHosts;

            await SaveAsync(settingsRoot);
        }
    }

    /// <summary>
    /// Protects the SettingsRoot and saves them to a file specified in appsettings.json.
    /// </summary>
    /// <param name="settingsRoot"></param>
    /// <returns>Task"/></returns>
    public async Task SaveAsync(SettingsRoot settingsRoot)
    {
        var environmentSettingsModel = new EnvironmentSettingsModel
        {
            Environment = settingsRoot.Environment,
        };
        var versionSettingsModel = new VersionSettingsModel
        {
            Version = settingsRoot.Version,
        };
        var useLazyLoadingSettingsModel = new UseLazyLoadingSettingsModel
        {
            UseLazyLoading = settingsRoot.UseLazyLoading,
        };
        var connectionStringsSettingsModel = new ConnectionStringsSettingsModel
        {
            ConnectionStrings = settingsRoot.ConnectionStrings,
        };
        var allowedHostsSettingsModel = new AllowedHostsSettingsModel
        {
            AllowedHosts = settingsRoot.AllowedHosts,
        };

        await SaveAsync(
            environmentSettingsModel,
            versionSettingsModel,
            settingsRoot.SecretManagement,
            settingsRoot.AiDiagnostics,
            settingsRoot.Serilog,
            useLazyLoadingSettingsModel,
            connectionStringsSettingsModel,
            settingsRoot.Settings,
            settingsRoot.Relay,
            allowedHostsSettingsModel
         );
    }

    /// <summary>
    /// Protects the settings and saves them to a file specified in appsettings.json.
    /// </summary>
    /// <returns>Task"/></returns>
    public async Task SaveAsync(
        EnvironmentSettingsModel environmentSettingsModel,
        VersionSettingsModel versionSettingsModel,
        SecretManagementModel secretManagementModel,
        AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
        SerilogSettingsModel serilogSettingsModel,
        UseLazyLoadingSettingsModel useLazyLoadingSettingsModel,
        ConnectionStringsSettingsModel connectionStringsSettingsModel,
        AgentSettingsModel agentSettingsModel,
        RelaySettings relaySettings,
        AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        // Encryption happens inside Serialize, before PersistAsync. A derived class only ever
        // receives the JSON string, which already holds the protected values.
        string protectedSettings = Serialize(
            environmentSettingsModel,
            versionSettingsModel,
            secretManagementModel,
            aiDiagnosticsSettingsModel,
            serilogSettingsModel,
            useLazyLoadingSettingsModel, 
            connectionStringsSettingsModel,
            agentSettingsModel,
            relaySettings,
            allowedHostsSettingsModel);

        await PersistAsync(protectedSettings);
    }

    /// <summary>
    /// Runs Protect on every section before building the root, so the JSON never holds a secret
    /// that still lacks the "PROTECTED_" prefix; a failed encryption throws. The Protect calls
    /// change the input models in place.
    /// </summary>
    public string Serialize(
        EnvironmentSettingsModel environmentSettingsModel,
        VersionSettingsModel versionSettingsModel,
        SecretManagementModel secretManagementModel,
        AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
        SerilogSettingsModel serilogSettingsModel,
        UseLazyLoadingSettingsModel useLazyLoadingSettingsModel,
        ConnectionStringsSettingsModel connectionStringsSettingsModel,
        AgentSettingsModel agentSettingsModel,
        RelaySettings relaySettings,
        AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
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

        var settingsRoot = new SettingsRoot(
            environmentSettingsModel,
            versionSettingsModel,
            secretManagementModel,
            aiDiagnosticsSettingsModel,
            serilogSettingsModel,
            useLazyLoadingSettingsModel,
            connectionStringsSettingsModel,
            agentSettingsModel,
            relaySettings,
            allowedHostsSettingsModel);

        // Save modifications
        var protectedSettings = System.Text.Json.JsonSerializer.Serialize(settingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions);

        return protectedSettings;
    }
}
