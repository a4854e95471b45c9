using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Gallerel.Agent.Boomi.Settings;
using Gallerel.Agent.Boomi.Settings.Models;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Configuration;

using System;
using System.Threading.Tasks;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Encrypts the secret fields that are still plain text, builds a SettingsRoot, serializes it and
/// hands the JSON to PersistAsync.
/// </summary>
public abstract class SaveProtectedSettingsToFileServiceBase : ISaveProtectedSettingsService
{
    private readonly SecretManager _secretManager;
    private readonly ILogger _logger;
    private readonly IServiceScopeFactory _serviceScopeFactory;

    /// <summary>
    /// Models that hold no secrets pass through unchanged, so they are serialized as given.
    /// </summary>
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

    /// <summary>
    /// Encrypts ApiKey in place when it lacks the protected prefix; a null key stays null.
    /// </summary>
    public AiDiagnosticsSettingsModel Protect(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
    {
        _logger.LogTrace("Protecting aiDiagnosticsSettingsModel.ApiKey");

        try
        {
            // The comparison is false only for a non-null key without the prefix, so a null model
            // or key and protected keys all go to the else branch.
            if (aiDiagnosticsSettingsModel?.ApiKey?.StartsWith("PROTECTED_") == false)
            {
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
            // A failed encryption is logged and rethrown, so the key is not saved in plain text.
            _logger.LogError(ex, "Failed to protect aiDiagnosticsSettingsModel.ApiKey");
            throw;
        }

        return aiDiagnosticsSettingsModel;
    }

    public SerilogSettingsModel Protect(SerilogSettingsModel serilogSettingsModel)
    {
        return serilogSettingsModel;
    }

    /// <summary>
    /// Encrypts each connection string that lacks the prefix, changing the dictionary in place.
    /// </summary>
    public ConnectionStringsSettingsModel Protect(ConnectionStringsSettingsModel connectionStringsSettingsModel)
    {
        try
        {
            if (connectionStringsSettingsModel.ConnectionStrings != null)
            {
                foreach (var item in connectionStringsSettingsModel.ConnectionStrings)
                {
                    // A null value is left as it is.
                    if (connectionStringsSettingsModel.ConnectionStrings[item.Key]?.StartsWith("PROTECTED_") == false)
                    {
                        connectionStringsSettingsModel.ConnectionStrings[item.Key] = _secretManager.EncryptAsync(item.Value).GetAwaiter().GetResult();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The error is rethrown, so nothing is saved; entries already encrypted keep their
            // new values.
            _logger.LogError(ex, "Failed to protect connectionStringsSettingsModel.ConnectionStrings");
            throw;
        }

        return connectionStringsSettingsModel;
    }

    public RelaySettings Protect(RelaySettings relaySettings)
    {
        return relaySettings;
    }

    public AllowedHostsSettingsModel Protect(AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        return allowedHostsSettingsModel;
    }

    /// <summary>
    /// Encrypts each account's PasswordToken that lacks the prefix; a failure is logged and
    /// rethrown, so nothing is saved.
    /// </summary>
    public AgentSettingsModel Protect(AgentSettingsModel agentSettingsModel)
    {

        if (agentSettingsModel.Monitoring != null && agentSettingsModel.Monitoring.Accounts != null)
        {
            foreach (var account in agentSettingsModel.Monitoring.Accounts)
            {
                _logger.LogTrace("Protecting accounts.PasswordToken");

                try
                {
                    if (account.PasswordToken?.StartsWith("PROTECTED_") == false)
                    {
                        account.PasswordToken = _secretManager.EncryptAsync(account.PasswordToken).GetAwaiter().GetResult();
                        _logger.LogTrace("Protected accounts.PasswordToken");
                    }
                    else
                    {
                        _logger.LogTrace("Skipping protection of accounts.PasswordToken as it is already protected.");
                    }
                }
                catch (Exception ex)
                {
                    // The failure is rethrown, so the plain token is not saved.
                    _logger.LogError(ex, "Failed to protect accounts.PasswordToken");
                    throw;
                }
            }
        }

        return agentSettingsModel;
    }

    protected SaveProtectedSettingsToFileServiceBase(SecretManager secretManager, ILogger logger, IServiceScopeFactory serviceScopeFactory)
    {
        _secretManager = secretManager;
        _logger = logger;
        _serviceScopeFactory = serviceScopeFactory;
    }

    // ISaveProtectedSettingsService interface methods implementation

    public async Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel)
    {
        // Create a scope to force read the settings file from disk first
        using var scope = _serviceScopeFactory.CreateScope();

        // Each section save loads the current full settings and replaces one section, so saving
        // writes every other section as well.
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        settingsRoot.Environment = environmentSettingsModel.Environment;

        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(VersionSettingsModel versionSettingsModel)
    {
        // Create a scope to force read the settings file from disk first
        using var scope = _serviceScopeFactory.CreateScope();

        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        settingsRoot.Version = versionSettingsModel.Version;

        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(SecretManagementModel secretManagementModel)
    {
        // Create a scope to force read the settings file from disk first
        using var scope = _serviceScopeFactory.CreateScope();

        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        settingsRoot.SecretManagement = secretManagementModel;

        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
    {
        // Create a scope to force read the settings file from disk first
        using var scope = _serviceScopeFactory.CreateScope();

        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        settingsRoot.AiDiagnostics = aiDiagnosticsSettingsModel;

        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(SerilogSettingsModel serilogSettingsModel)
    {
        // Create a scope to force read the settings file from disk first
        using var scope = _serviceScopeFactory.CreateScope();

        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        settingsRoot.Serilog = serilogSettingsModel;

        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel)
    {
        // Create a scope to force read the settings file from disk first
        using var scope = _serviceScopeFactory.CreateScope();

        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        // Only the dictionary is copied over; it is encrypted in place later, during Serialize.
        settingsRoot.ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;

        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(AgentSettingsModel agentSettingsModel)
    {
        // Create a scope to force read the settings file from disk first
        using var scope = _serviceScopeFactory.CreateScope();

        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        settingsRoot.Settings = agentSettingsModel;

        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(RelaySettings relaySettings)
    {
        // Create a scope to force read the settings file from disk first
        using var scope = _serviceScopeFactory.CreateScope();

        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        settingsRoot.Relay = relaySettings;

        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        // Create a scope to force read the settings file from disk first
        using var scope = _serviceScopeFactory.CreateScope();

        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        settingsRoot.AllowedHosts = allowedHostsSettingsModel.AllowedHosts;

        await SaveAsync(settingsRoot);
    }

    /// <summary>
    /// Splits the root into its section models; bare values are wrapped in new models, and object
    /// sections pass by reference.
    /// </summary>
    public async Task SaveAsync(SettingsRoot settingsRoot)
    {
        // Build component models from SettingsRoot
        var environmentSettingsModel = new EnvironmentSettingsModel
        {
            Environment = settingsRoot.Environment
        };

        var versionSettingsModel = new VersionSettingsModel
        {
            Version = settingsRoot.Version
        };

        var connectionStringsSettingsModel = new ConnectionStringsSettingsModel
        {
            ConnectionStrings = settingsRoot.ConnectionStrings
        };

        var allowedHostsSettingsModel = new AllowedHostsSettingsModel
        {
            AllowedHosts = settingsRoot.AllowedHosts
        };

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
    /// Protection runs during serialization, before anything is written, so plain secrets never
    /// reach the file; a failed encryption throws and nothing is written.
    /// </summary>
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
        var serializedSettings = Serialize(environmentSettingsModel, versionSettingsModel, secretManagementModel, aiDiagnosticsSettingsModel, serilogSettingsModel, connectionStringsSettingsModel, agentSettingsModel, relaySettings, allowedHostsSettingsModel);

        await PersistAsync(serializedSettings);
    }

    /// <summary>
    /// Persists the supplied settings JSON to the settings store.
    /// </summary>
    protected abstract Task PersistAsync(string protectedSettings);

    /// <summary>
    /// Reads the persisted settings document back; null when the store keeps none of its own.
    /// </summary>
    public virtual Task<string?> ReadPersistedAsync() => Task.FromResult<string?>(null);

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
        // The Protect methods change the models in place, so after this call the caller's objects
        // hold the encrypted values too.
        environmentSettingsModel = Protect(environmentSettingsModel);
        versionSettingsModel = Protect(versionSettingsModel);
        secretManagementModel = Protect(secretManagementModel);
        aiDiagnosticsSettingsModel = Protect(aiDiagnosticsSettingsModel);
        serilogSettingsModel = Protect(serilogSettingsModel);
        connectionStringsSettingsModel = Protect(connectionStringsSettingsModel);
        agentSettingsModel = Protect(agentSettingsModel);
        relaySettings = Protect(relaySettings);
        allowedHostsSettingsModel = Protect(allowedHostsSettingsModel);

        var settingsRoot = new SettingsRoot(environmentSettingsModel, versionSettingsModel, secretManagementModel, aiDiagnosticsSettingsModel, serilogSettingsModel, connectionStringsSettingsModel, agentSettingsModel, relaySettings, allowedHostsSettingsModel);

        // Null properties are left out of the JSON because of WhenWritingNull.
        var jsonString = System.Text.Json.JsonSerializer.Serialize(settingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions);

        return jsonString;
    }

}
