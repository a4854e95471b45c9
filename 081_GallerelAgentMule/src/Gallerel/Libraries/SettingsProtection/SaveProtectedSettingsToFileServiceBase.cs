using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Mule.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Base class for services that save protected settings to a file, providing common functionality for protecting and serializing settings models.
/// </summary>
/// <remarks>This class encapsulates the logic for protecting sensitive settings (such as secrets and connection
/// strings) and serializing them to JSON format prior to persistence. Derived classes are responsible for implementing
/// the actual persistence mechanism by overriding the <see cref="PersistAsync(string)"/> method. All other save methods
/// delegate to this logic, ensuring consistent protection and serialization across all settings types.</remarks>
/// <param name="secretManager">
/// The secret manager responsible for encrypting sensitive settings
/// before persistence.
/// </param>
/// <param name="logger">The logger used to record protection and persistence operations.</param>
/// <param name="serviceScopeFactory">The factory used to create scopes for resolving the current settings.</param>
public abstract class SaveProtectedSettingsToFileServiceBase(SecretManager secretManager, ILogger logger, IServiceScopeFactory serviceScopeFactory) : ISaveProtectedSettingsService
{
    private readonly SecretManager _secretManager = secretManager;
    private readonly ILogger _logger = logger;
    private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;

    /// <summary>
    /// Asynchronously persists the specified protected settings to a file.
    /// </summary>
    /// <param name="protectedSettings">The settings to be saved. Must be protected and valid for file persistence.</param>
    /// <returns>A task that represents the asynchronous save operation.</returns>
    protected abstract Task PersistAsync(string protectedSettings);

    /// <summary>
    /// Returns the specified secret management settings unchanged; they hold no values that need protection.
    /// </summary>
    /// <param name="secretManagementModel">The secret management settings. Cannot be null.</param>
    /// <returns>The same <see cref="SecretManagementModel"/> instance.</returns>
    public SecretManagementModel Protect(SecretManagementModel secretManagementModel)
    {


        return secretManagementModel;
    }

    /// <summary>
    /// Returns the specified environment settings unchanged; they hold no values that need protection.
    /// </summary>
    /// <param name="environmentSettingsModel">The environment settings. Cannot be null.</param>
    /// <returns>The same <see cref="EnvironmentSettingsModel"/> instance.</returns>
    public EnvironmentSettingsModel Protect(EnvironmentSettingsModel environmentSettingsModel)
    {


        return environmentSettingsModel;
    }
    /// <summary>
    /// Returns the specified version settings unchanged; they hold no values that need protection.
    /// </summary>
    /// <param name="versionSettingsModel">The version settings. Cannot be null.</param>
    /// <returns>The same <see cref="VersionSettingsModel"/> instance.
    /// </returns>
    public VersionSettingsModel Protect(VersionSettingsModel versionSettingsModel)
    {
        return versionSettingsModel;
    }

    /// <summary>
    /// Protects the specified AI diagnostics settings by encrypting the API key unless it is already protected.
    /// </summary>
    /// <remarks>Failures during encryption are logged and rethrown.</remarks>
    /// <param name="aiDiagnosticsSettingsModel">The AI diagnostics settings to protect. Cannot be null.</param>
    /// <returns>The same <see cref="AiDiagnosticsSettingsModel"/> instance with its API key encrypted.</returns>
    public AiDiagnosticsSettingsModel Protect(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
    {
        _logger.LogTrace("Protecting aiDiagnosticsSettingsModel.ApiKey");

        try
        {
            // A null model or ApiKey makes the null-conditional yield null rather than false, so it skips
            // encryption and is logged as already protected. A value starting with "PROTECTED_"
            // counts as already encrypted, which keeps repeated saves from encrypting it a second
            // time.
            if (aiDiagnosticsSettingsModel?.ApiKey?.StartsWith("PROTECTED_") == false)
            {
                // Protect is synchronous, so the async encryption is blocked on here. The
                // ciphertext replaces the key on the caller's own instance.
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
            // The error is logged and rethrown, so the section is not serialized with an
            // unencrypted ApiKey.
            _logger.LogError(ex, "Failed to protect aiDiagnosticsSettingsModel.ApiKey");
            throw;
        }

        return aiDiagnosticsSettingsModel;
    }

    /// <summary>
    /// Returns the specified Serilog settings unchanged; they hold no values that need protection.
    /// </summary>
    /// <param name="serilogSettingsModel">The settings model containing Serilog configuration values. Cannot be null.</param>
    /// <returns>The same <see cref="SerilogSettingsModel"/> instance.</returns>
    public SerilogSettingsModel Protect(SerilogSettingsModel serilogSettingsModel)
    {
        return serilogSettingsModel;
    }

    /// <summary>
    /// Returns the specified relay settings unchanged; they hold no values that need protection.
    /// </summary>
    /// <param name="relaySettings">The relay settings. Cannot be null.</param>
    /// <returns>The same <see cref="RelaySettings"/> instance.</returns>
    public RelaySettings Protect(RelaySettings relaySettings)
    {
        return relaySettings;
    }

    /// <summary>
    /// Returns the specified allowed hosts settings unchanged; they hold no values that need protection.
    /// </summary>
    /// <param name="allowedHostsSettingsModel">The allowed hosts settings. Cannot be null.</param>
    /// <returns>The same <see cref="AllowedHostsSettingsModel"/> instance.
    /// </returns>
    public AllowedHostsSettingsModel Protect(AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        return allowedHostsSettingsModel;
    }

    /// <summary>
    /// Protects the specified connection strings settings by encrypting each connection string that is not already protected.
    /// </summary>
    /// <param name="connectionStringsSettingsModel">The connection strings settings to be protected. Cannot be null.</param>
    /// <returns>The same <see cref="ConnectionStringsSettingsModel"/> instance containing the protected connection strings.</returns>
    public ConnectionStringsSettingsModel Protect(ConnectionStringsSettingsModel connectionStringsSettingsModel)
    {
        // One try wraps the whole loop, so an exception on any entry stops it and is rethrown, and
        // nothing is saved. Entries handled before the failure stay encrypted.
        try
        {
            // A null dictionary is left as it is. An empty one simply writes nothing.
            if (connectionStringsSettingsModel.ConnectionStrings != null)
            {
                foreach (var key in connectionStringsSettingsModel.ConnectionStrings)
                {
                    // Entries already carrying the "PROTECTED_" prefix are kept as they are, so
                    // saving the same settings again never encrypts them twice. A null value is
                    // left as it is.
                    if (connectionStringsSettingsModel.ConnectionStrings[key.Key]?.StartsWith("PROTECTED_") == false)
                        connectionStringsSettingsModel.ConnectionStrings[key.Key] = _secretManager.EncryptAsync(key.Value).GetAwaiter().GetResult();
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
    /// Protects the specified agent settings by encrypting the passwords and proxy passwords of the monitored runtimes.
    /// </summary>
    /// <param name="agentSettingsModel">The agent settings to be protected. Cannot be null.</param>
    /// <returns>The same <see cref="AgentSettingsModel"/> instance with encrypted sensitive values.</returns>
    public AgentSettingsModel Protect(AgentSettingsModel agentSettingsModel)
    {
        // If Monitoring or Mules4 is null, the model is returned untouched.
        if (agentSettingsModel.Monitoring != null && agentSettingsModel.Monitoring.Mules4 != null)
        {
            foreach (var mule in agentSettingsModel.Monitoring.Mules4)
            {
                _logger.LogTrace("Protecting mules4.Password");

                // Password and ProxyPassword each get their own try, and a failure on either is
                // logged and rethrown, so nothing is saved.
                try
                {
                    // As with the API key, a null password yields null here and is left
                    // unencrypted under the "already protected" log line.
                    if (mule.Password?.StartsWith("PROTECTED_") == false)
                    {
                        mule.Password = _secretManager.EncryptAsync(mule.Password).GetAwaiter().GetResult();
                        _logger.LogTrace("Protected mules4.Password");
                    }
                    else
                    {
                        _logger.LogTrace("Skipping protection of mules4.Password as it is already protected.");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to protect mules4.Password");
                    throw;
                }

                _logger.LogTrace("Protecting mules4.ProxyPassword");

                try
                {
                    if (mule.ProxyPassword?.StartsWith("PROTECTED_") == false)
                    {
                        mule.ProxyPassword = _secretManager.EncryptAsync(mule.ProxyPassword).GetAwaiter().GetResult();
                        _logger.LogTrace("Protected mules4.ProxyPassword");
                    }
                    else
                    {
                        _logger.LogTrace("Skipping protection of mules4.ProxyPassword as it is already protected.");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to protect mules4.ProxyPassword");
                    throw;
                }
           }
        }

        return agentSettingsModel;
    }
    public async Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel)
    {
        // Every partial save follows the same pattern. It resolves the current SettingsRoot from a
        // fresh scope, replaces one section, and then writes the whole root, so all other sections
        // are saved as currently held. The scope stays alive until the save completes, because of
        // the using declaration.
        using var scope = _serviceScopeFactory.CreateScope();

        var current = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        // Only the Environment value is copied into the root, not the model instance.
        current.Environment = environmentSettingsModel.Environment;

        await SaveAsync(current);
    }
    public async Task SaveAsync(VersionSettingsModel versionSettingsModel)
    {
        using var scope = _serviceScopeFactory.CreateScope();

        var current = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        // Only the Version value is copied into the root.
        current.Version = versionSettingsModel.Version;

        await SaveAsync(current);
    }

    public async Task SaveAsync(SecretManagementModel secretManagementModel)
    {
        using var scope = _serviceScopeFactory.CreateScope();

        var current = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        current.SecretManagement = secretManagementModel;

        await SaveAsync(current);
    }

    public async Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
    {
        using var scope = _serviceScopeFactory.CreateScope();

        var current = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        current.AiDiagnostics = aiDiagnosticsSettingsModel;

        await SaveAsync(current);
    }

    public async Task SaveAsync(SerilogSettingsModel serilogSettingsModel)
    {
        using var scope = _serviceScopeFactory.CreateScope();

        var current = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        current.Serilog = serilogSettingsModel;

        await SaveAsync(current);
    }

    public async Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel)
    {
        using var scope = _serviceScopeFactory.CreateScope();

        var current = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        // Only the dictionary reference is copied. Encryption later rewrites the entries of this
        // same dictionary, which the current SettingsRoot also holds.
        current.ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;

        await SaveAsync(current);
    }

    public async Task SaveAsync(AgentSettingsModel agentSettingsModel)
    {
        using var scope = _serviceScopeFactory.CreateScope();

        var current = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        current.Settings = agentSettingsModel;

        await SaveAsync(current);
    }

    public async Task SaveAsync(RelaySettings relaySettings)
    {
        using var scope = _serviceScopeFactory.CreateScope();

        var current = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        current.Relay = relaySettings;

        await SaveAsync(current);
    }

    public async Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        using var scope = _serviceScopeFactory.CreateScope();

        var current = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        // Only the AllowedHosts value is copied into the root.
        current.AllowedHosts = allowedHostsSettingsModel.AllowedHosts;

        await SaveAsync(current);
    }
    /// <summary>
    /// The root keeps some sections as plain values, so they are wrapped into models here. The
    /// nine-section overload then handles every section in one uniform way.
    /// </summary>
    public async Task SaveAsync(SettingsRoot settingsRoot)
    {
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

        await SaveAsync(environmentSettingsModel,
            versionSettingsModel,
            settingsRoot.SecretManagement,
            settingsRoot.AiDiagnostics,
            settingsRoot.Serilog,
            connectionStringsSettingsModel,
            settingsRoot.Settings,
            settingsRoot.Relay,
            allowedHostsSettingsModel);
    }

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
        // Serialize encrypts the given models in place, so after this call the callers' instances
        // hold encrypted values even if PersistAsync fails.
        string json = Serialize(
            environmentSettingsModel,
            versionSettingsModel,
            secretManagementModel,
            aiDiagnosticsSettingsModel,
            serilogSettingsModel,
            connectionStringsSettingsModel,
            agentSettingsModel,
            relaySettings,
            allowedHostsSettingsModel);

        // The derived class receives the complete protected JSON document and decides where and
        // how to store it.
        await PersistAsync(json);
    }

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
        // Protect all models before serialization to ensure sensitive data are encrypted for persistence
        environmentSettingsModel = Protect(environmentSettingsModel);
        // Only the AI diagnostics, connection strings and agent sections change here. The other
        // Protect calls return their input unchanged.
        versionSettingsModel = Protect(versionSettingsModel);
        secretManagementModel = Protect(secretManagementModel);
        // Encryption failures inside these calls are logged and rethrown, so serialization stops.
        aiDiagnosticsSettingsModel = Protect(aiDiagnosticsSettingsModel);
        serilogSettingsModel = Protect(serilogSettingsModel);
        connectionStringsSettingsModel = Protect(connectionStringsSettingsModel);
        agentSettingsModel = Protect(agentSettingsModel);
        relaySettings = Protect(relaySettings);
        allowedHostsSettingsModel = Protect(allowedHostsSettingsModel);

        // Create a new SettingsRoot instance with the protected settings to ensure that the serialized output contains all protected sections together
        var settingsRoot = new SettingsRoot(
            environmentSettingsModel,
            versionSettingsModel,
            secretManagementModel,
            aiDiagnosticsSettingsModel,
            serilogSettingsModel,
            connectionStringsSettingsModel,
            agentSettingsModel,
            relaySettings,
            allowedHostsSettingsModel);

        // Serialize the entire SettingsRoot using the SettingsJsonSerializerOptions to ensure consistent formatting and inclusion of all sections
        var protectedSettings = System.Text.Json.JsonSerializer.Serialize(settingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions);

        return protectedSettings;
    }
}
