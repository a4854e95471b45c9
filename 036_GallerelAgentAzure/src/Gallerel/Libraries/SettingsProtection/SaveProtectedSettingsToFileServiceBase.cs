/*
 * Turns the agent's whole settings tree into one JSON string with its secrets encrypted, and hands
 * that string to a subclass-defined store. Each single-section SaveAsync resolves a SettingsRoot
 * from a fresh DI scope, replaces one section, and funnels into SaveAsync(SettingsRoot). That
 * overload splits the root into nine section models for the nine-parameter SaveAsync, which calls
 * Serialize and then PersistAsync. Serialize passes every section through its Protect overload,
 * builds a new SettingsRoot and serializes it. The Protect overloads that encrypt write the new
 * values into the objects they receive, so the caller's models hold the encrypted values
 * afterwards, even when Serialize is called on its own.
 */
using System.Text.Json;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Abstract base class for persisting protected settings.
/// Subclasses implement <see cref="PersistAsync"/> and only differ in where the protected
/// settings are saved.
/// </summary>
public abstract class SaveProtectedSettingsToFileServiceBase : ISaveProtectedSettingsService {
    /// <summary>
    /// Encrypts each secret value; only the AI diagnostics, connection string and agent Protect
    /// overloads use it.
    /// </summary>
    private readonly SecretManager _secretManager;
    private readonly ILogger _logger;
    /// <summary>
    /// Creates the short-lived scope from which each single-section SaveAsync resolves the current
    /// SettingsRoot before saving it.
    /// </summary>
    private readonly Microsoft.Extensions.DependencyInjection.IServiceScopeFactory _serviceScopeFactory;

    /// <summary>
    /// Protected, so only a subclass can build one, supplying the three dependencies this base
    /// keeps for Protect and the save methods.
    /// </summary>
    protected SaveProtectedSettingsToFileServiceBase(
        SecretManager secretManager,
        ILogger logger,
        Microsoft.Extensions.DependencyInjection.IServiceScopeFactory serviceScopeFactory) {
        _secretManager = secretManager;
        _logger = logger;
        _serviceScopeFactory = serviceScopeFactory;
    }

    /// <summary>
    /// Persists the given pre-serialized JSON string to the concrete storage backend.
    /// </summary>
    /// <param name="protectedSettings">The JSON string to persist.</param>
    protected abstract Task PersistAsync(string protectedSettings);

    /// <inheritdoc/>
    public abstract Task<string?> ReadPersistedAsync();

    /// <inheritdoc/>
    public string Serialize(SettingsRoot settingsRoot) =>
        Serialize(
            new EnvironmentSettingsModel { Environment = settingsRoot.Environment },
            new VersionSettingsModel { Version = settingsRoot.Version },
            settingsRoot.SecretManagement,
            settingsRoot.AiDiagnostics,
            settingsRoot.Serilog,
            new ConnectionStringsSettingsModel { ConnectionStrings = settingsRoot.ConnectionStrings },
            settingsRoot.Settings,
            settingsRoot.Relay,
            new AllowedHostsSettingsModel { AllowedHosts = settingsRoot.AllowedHosts });

    #region Protect methods

    /// <inheritdoc/>
    public SecretManagementModel Protect(SecretManagementModel secretManagementModel) {
        // Returned as is, like the Environment, Version, Serilog, Relay and AllowedHosts
        // overloads; only the AI diagnostics, connection string and agent sections have values
        // encrypted.
        return secretManagementModel;
    }

    /// <inheritdoc/>
    public EnvironmentSettingsModel Protect(EnvironmentSettingsModel environmentSettingsModel) {
        return environmentSettingsModel;
    }

    /// <inheritdoc/>
    public VersionSettingsModel Protect(VersionSettingsModel versionSettingsModel) {
        return versionSettingsModel;
    }

    /// <inheritdoc/>
    public AiDiagnosticsSettingsModel Protect(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel) {
        _logger.LogTrace("Protecting aiDiagnosticsSettingsModel.ApiKey");

        try {
            // A value that already starts with "PROTECTED_" is not encrypted again, so saving the
            // same model twice keeps one layer of encryption. A null model or ApiKey makes the comparison
            // null rather than false, so it is skipped and stays null.
            if (aiDiagnosticsSettingsModel?.ApiKey?.StartsWith("PROTECTED_") == false) {
                // Protect returns a plain model, so the encryption task is waited on here; the
                // result replaces ApiKey on the same object, so SettingsRoot.AiDiagnostics holds
                // the encrypted key afterwards.
                aiDiagnosticsSettingsModel.ApiKey = _secretManager.EncryptAsync(aiDiagnosticsSettingsModel.ApiKey).GetAwaiter().GetResult();
                _logger.LogTrace("Protected aiDiagnosticsSettingsModel.ApiKey");
            } else {
                _logger.LogTrace("Skipping protection of aiDiagnosticsSettingsModel.ApiKey as it is already protected.");
            }
        } catch (Exception ex) {
            // A failure is logged and rethrown, so the save stops before anything is written.
            _logger.LogError(ex, "Failed to protect aiDiagnosticsSettingsModel.ApiKey");
            throw;
        }

        // A null model passed in is handed back as null.
        return aiDiagnosticsSettingsModel;
    }

    /// <inheritdoc/>
    public SerilogSettingsModel Protect(SerilogSettingsModel serilogSettingsModel) {
        return serilogSettingsModel;
    }

    /// <inheritdoc/>
    public Gallerel.Libraries.Agent.Settings.RelaySettings Protect(Gallerel.Libraries.Agent.Settings.RelaySettings relaySettings) {
        return relaySettings;
    }

    /// <inheritdoc/>
    public AllowedHostsSettingsModel Protect(AllowedHostsSettingsModel allowedHostsSettingsModel) {
        return allowedHostsSettingsModel;
    }

    /// <inheritdoc/>
    public ConnectionStringsSettingsModel Protect(ConnectionStringsSettingsModel connectionStringsSettingsModel) {
        // Each value is replaced in the same dictionary instance that
        // SettingsRoot.ConnectionStrings refers to. A single try covers the whole loop, so the
        // first failure stops the remaining entries and is passed on, which stops the save.
        try {
            // A null dictionary is left null, and an empty one runs the loop zero times.
            if (connectionStringsSettingsModel.ConnectionStrings != null) {
                foreach (var key in connectionStringsSettingsModel.ConnectionStrings) {
                    // Null values give null rather than false and are skipped, e.g. {"Db": null}
                    // stays null while {"Db": "Server=x"} has its value replaced by the result of
                    // EncryptAsync under the same key.
                    if (connectionStringsSettingsModel.ConnectionStrings[key.Key]?.StartsWith("PROTECTED_") == false) {
                        connectionStringsSettingsModel.ConnectionStrings[key.Key] = _secretManager.EncryptAsync(key.Value).GetAwaiter().GetResult();
                    }
                }
            }
        } catch (Exception ex) {
            _logger.LogError(ex, "Failed to protect connectionStringsSettingsModel.ConnectionStrings");
            throw;
        }

        return connectionStringsSettingsModel;
    }

    /// <inheritdoc/>
    public AgentSettingsModel Protect(AgentSettingsModel agentSettingsModel) {
        // Without Monitoring or Subscriptions the model comes back unchanged; otherwise each
        // subscription object is changed in place, so the list in SettingsRoot.Settings ends up
        // holding the encrypted secrets.
        if (agentSettingsModel.Monitoring != null && agentSettingsModel.Monitoring.Subscriptions != null) {
            foreach (var subscription in agentSettingsModel.Monitoring.Subscriptions) {
                _logger.LogTrace("Protecting subscriptions.ClientSecret");

                // Each subscription has its own try, so a failed secret is logged and then the
                // error is passed on, which stops the save.
                try {
                    // A null ClientSecret gives null rather than false, so it takes the else
                    // branch and stays null.
                    if (subscription.ClientSecret?.StartsWith("PROTECTED_") == false) {
                        subscription.ClientSecret = _secretManager.EncryptAsync(subscription.ClientSecret).GetAwaiter().GetResult();
                        _logger.LogTrace("Protected subscriptions.ClientSecret");
                    } else {
                        _logger.LogTrace("Skipping protection of subscriptions.ClientSecret as it is already protected.");
                    }
                } catch (Exception ex) {
                    _logger.LogError(ex, "Failed to protect subscriptions.ClientSecret");
                    throw;
                }
            }
        }

        return agentSettingsModel;
    }

    #endregion

    #region Save methods

    /// <inheritdoc/>
    public async Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel) {
        // The scope and what it resolved are disposed only after the awaited save finishes,
        // because a using declaration lasts to the end of the method.
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        settingsRoot.Environment = environmentSettingsModel.Environment;
        // Going through SaveAsync(SettingsRoot) writes every section, not just Environment, so the
        // persisted string holds the whole tree.
        await SaveAsync(settingsRoot: settingsRoot);
    }

    /// <inheritdoc/>
    public async Task SaveAsync(VersionSettingsModel versionSettingsModel) {
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        settingsRoot.Version = versionSettingsModel.Version;
        await SaveAsync(settingsRoot: settingsRoot);
    }

    /// <inheritdoc/>
    public async Task SaveAsync(SecretManagementModel secretManagementModel) {
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        // The whole SecretManagement object is swapped in, whereas the Environment and Version
        // overloads copy only a string out of their models.
        settingsRoot.SecretManagement = secretManagementModel;
        await SaveAsync(settingsRoot: settingsRoot);
    }

    /// <inheritdoc/>
    public async Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel) {
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        settingsRoot.AiDiagnostics = aiDiagnosticsSettingsModel;
        await SaveAsync(settingsRoot);
    }

    /// <inheritdoc/>
    public async Task SaveAsync(SerilogSettingsModel serilogSettingsModel) {
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        settingsRoot.Serilog = serilogSettingsModel; // Update Serilog properties of the settings
        await SaveAsync(settingsRoot: settingsRoot);
    }

    /// <inheritdoc/>
    public async Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel) {
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        // Only the dictionary reference is taken from the model, and Protect later encrypts that
        // same instance in place.
        settingsRoot.ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;

        await SaveAsync(settingsRoot: settingsRoot);
    }

    /// <inheritdoc/>
    public async Task SaveAsync(AgentSettingsModel agentSettingsModel) {
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        settingsRoot.Settings = agentSettingsModel; // Update Settings properties
        await SaveAsync(settingsRoot: settingsRoot);
    }

    /// <inheritdoc/>
    public async Task SaveAsync(Gallerel.Libraries.Agent.Settings.RelaySettings relaySettings) {
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        settingsRoot.Relay = relaySettings;
        await SaveAsync(settingsRoot: settingsRoot);
    }

    /// <inheritdoc/>
    public async Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel) {
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        settingsRoot.AllowedHosts = allowedHostsSettingsModel.AllowedHosts; // Update AllowedHosts properties
        await SaveAsync(settingsRoot: settingsRoot);
    }

    /// <inheritdoc/>
    public async Task SaveAsync(SettingsRoot settingsRoot) {
        // Scalar sections are wrapped in fresh section models so all nine fit the nine-parameter
        // SaveAsync; object sections are passed as the same instances the root holds.
        var environmentSettingsModel = new EnvironmentSettingsModel { Environment = settingsRoot.Environment };
        var versionSettingsModel = new VersionSettingsModel { Version = settingsRoot.Version };
        var connectionStringsSettingsModel = new ConnectionStringsSettingsModel { ConnectionStrings = settingsRoot.ConnectionStrings };
        var allowedHostsSettingsModel = new AllowedHostsSettingsModel { AllowedHosts = settingsRoot.AllowedHosts };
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

    /// <inheritdoc/>
    public async Task SaveAsync(
        EnvironmentSettingsModel environmentSettingsModel,
        VersionSettingsModel versionSettingsModel,
        SecretManagementModel secretManagementModel,
        AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
        SerilogSettingsModel serilogSettingsModel,
        ConnectionStringsSettingsModel connectionStringsSettingsModel,
        AgentSettingsModel agentSettingsModel,
        Gallerel.Libraries.Agent.Settings.RelaySettings relaySettings,
        AllowedHostsSettingsModel allowedHostsSettingsModel) {

        // Serialize runs every Protect overload first, so encryption is complete before anything
        // reaches the store.
        string protectedSettings = Serialize(
            environmentSettingsModel,
            versionSettingsModel,
            secretManagementModel,
            aiDiagnosticsSettingsModel,
            serilogSettingsModel,
            connectionStringsSettingsModel,
            agentSettingsModel,
            relaySettings,
            allowedHostsSettingsModel);

        // The subclass receives only the finished JSON text, so a store never deals with the
        // section models.
        await PersistAsync(protectedSettings);
    }

    /// <inheritdoc/>
    public string Serialize(
        EnvironmentSettingsModel environmentSettingsModel,
        VersionSettingsModel versionSettingsModel,
        SecretManagementModel secretManagementModel,
        AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
        SerilogSettingsModel serilogSettingsModel,
        ConnectionStringsSettingsModel connectionStringsSettingsModel,
        AgentSettingsModel agentSettingsModel,
        Gallerel.Libraries.Agent.Settings.RelaySettings relaySettings,
        AllowedHostsSettingsModel allowedHostsSettingsModel) {

        // Apply protection to every model
        environmentSettingsModel = Protect(environmentSettingsModel);
        versionSettingsModel = Protect(versionSettingsModel);
        secretManagementModel = Protect(secretManagementModel);
        aiDiagnosticsSettingsModel = Protect(aiDiagnosticsSettingsModel);
        serilogSettingsModel = Protect(serilogSettingsModel);
        connectionStringsSettingsModel = Protect(connectionStringsSettingsModel);
        agentSettingsModel = Protect(agentSettingsModel);
        relaySettings = Protect(relaySettings);
        allowedHostsSettingsModel = Protect(allowedHostsSettingsModel);

        // A new root is built rather than reusing the caller's; its constructor reads Environment,
        // Version, ConnectionStrings and AllowedHosts out of the wrapper models, so the JSON keeps
        // the same flat shape as SettingsRoot.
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

        // Uses the shared SettingsJsonSerializerOptions instead of the defaults, so every subclass
        // receives JSON written with the same options.
        return JsonSerializer.Serialize(settingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions);
    }

    #endregion
}
