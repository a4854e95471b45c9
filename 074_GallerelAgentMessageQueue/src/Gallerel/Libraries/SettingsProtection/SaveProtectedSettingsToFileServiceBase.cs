/*
 * Saves the application's settings as one JSON document and encrypts secret fields along the way.
 * A caller changes one section through a SaveAsync overload. That overload opens a DI scope,
 * resolves the current SettingsRoot, replaces that section and passes the whole root on. The root
 * is then split into ten section models, each run through a Protect overload, rebuilt into a new
 * SettingsRoot and serialized. Secrets are encrypted through SecretManager unless they already
 * start with "PROTECTED_", and any encryption failure is logged and rethrown before anything is
 * written. The finished text goes to the abstract PersistAsync, which a subclass implements to
 * store it.
 */
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Configuration;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Subclasses supply only PersistAsync. Everything else here decides which section changes,
/// encrypts secret fields and builds the JSON text that is handed to that method.
/// </summary>
public abstract class SaveProtectedSettingsToFileServiceBase : ISaveProtectedSettingsService
{
    /// <summary>
    /// Encrypts secret strings. Its EncryptAsync is waited on synchronously inside the Protect
    /// methods, so each Protect call blocks the calling thread until every encryption it starts has
    /// finished.
    /// </summary>
    private readonly SecretManager _secretManager;
    private readonly ILogger _logger;
    /// <summary>
    /// Each single-section SaveAsync uses this to open a short-lived scope and resolve the current
    /// SettingsRoot from it. The scope is disposed only after the whole save, including
    /// PersistAsync, has completed.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;

    /// <summary>
    /// Protected, so an instance can only come from a subclass that supplies PersistAsync. The
    /// three services are stored as given, with no null checks.
    /// </summary>
    protected SaveProtectedSettingsToFileServiceBase(SecretManager secretManager, ILogger logger, IServiceScopeFactory serviceScopeFactory)
    {
        _secretManager = secretManager;
        _logger = logger;
        _serviceScopeFactory = serviceScopeFactory;
    }

    /// <summary>
    /// Receives the JSON built by Serialize, with secret fields already encrypted. It is the only
    /// step that writes the settings anywhere, and it runs last on every save path.
    /// </summary>
    protected abstract Task PersistAsync(string protectedSettings);

    /// <summary>
    /// Pass-through overloads like this one return the model unchanged. Only the AiDiagnostics,
    /// ConnectionStrings and AgentSettings overloads encrypt anything; the others let Serialize
    /// treat all ten sections the same way.
    /// </summary>
    public SecretManagementModel Protect(SecretManagementModel secretManagementModel) => secretManagementModel;

    public EnvironmentSettingsModel Protect(EnvironmentSettingsModel environmentSettingsModel) => environmentSettingsModel;

    public VersionSettingsModel Protect(VersionSettingsModel versionSettingsModel) => versionSettingsModel;

    public AiDiagnosticsSettingsModel Protect(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
    {
        // The encrypted key is written back onto the given model and the same instance is
        // returned, so the caller's object holds the encrypted value afterwards.
        this._logger.LogTrace("Protecting aiDiagnosticsSettingsModel.ApiKey");
        try
        {
            // A null model or key gives null here, not false, so it takes the skip branch and stays null.
            // The prefix test is case-sensitive: "PROTECTED_abc" is left as is, but
            // "protected_abc" or "abc" gets encrypted. This means saving settings that were loaded
            // back does not encrypt them twice.
            if (aiDiagnosticsSettingsModel?.ApiKey?.StartsWith("PROTECTED_") == false)
            {
                // GetAwaiter().GetResult() rethrows the original exception rather than wrapping it
                // in an AggregateException, so the catch below logs the SecretManager failure
                // itself.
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
            // A failure is logged and rethrown, so Serialize does not write the key unencrypted.
            this._logger.LogError(ex, "Failed to protect aiDiagnosticsSettingsModel.ApiKey");
            throw;
        }

        return aiDiagnosticsSettingsModel;
    }
    public SerilogSettingsModel Protect(SerilogSettingsModel serilogSettingsModel) => serilogSettingsModel;
    public RelaySettings Protect(RelaySettings relaySettings) => relaySettings;

    public AllowedHostsSettingsModel Protect(AllowedHostsSettingsModel allowedHostsSettingsModel) => allowedHostsSettingsModel;

    public UseLazyLoadingSettingsModel Protect(UseLazyLoadingSettingsModel useLazyLoadingSettingsModel) => useLazyLoadingSettingsModel;

    /// <summary>
    /// One try covers the whole loop. A null value is left as it is; a failure on any entry is
    /// logged and rethrown, so the settings are not saved with that entry unencrypted.
    /// </summary>
    public ConnectionStringsSettingsModel Protect(ConnectionStringsSettingsModel connectionStringsSettingsModel)
    {
        try
        {
            // A missing dictionary means there is nothing to encrypt, and the model is returned
            // unchanged.
            if (connectionStringsSettingsModel.ConnectionStrings != null)
            {
                foreach (KeyValuePair<string, string> connectionString in connectionStringsSettingsModel.ConnectionStrings)
                {
                    // Each value is replaced under its own key, so the keys and their count stay
                    // the same. For example, given {"Db": "Server=x", "Cache": "PROTECTED_y"},
                    // only "Server=x" is passed to EncryptAsync and stored back under "Db", while
                    // "Cache" keeps its value.
                    if (connectionStringsSettingsModel.ConnectionStrings[connectionString.Key]?.StartsWith("PROTECTED_") == false)
                    {
                        connectionStringsSettingsModel.ConnectionStrings[connectionString.Key] = this._secretManager.EncryptAsync(connectionString.Value).GetAwaiter().GetResult();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "Failed to protect connectionStringsSettingsModel.ConnectionStrings");
            throw;
        }

        return connectionStringsSettingsModel;
    }

    /// <summary>
    /// Every secret field gets its own try, and a failure is logged and rethrown, so the settings
    /// are not saved with that field unencrypted. A null Monitoring or null broker list is skipped.
    /// A null secret field falls into the "already protected" branch and stays null.
    /// </summary>
    public AgentSettingsModel Protect(AgentSettingsModel agentSettingsModel)
    {
        // Three broker lists are walked in turn. Each ActiveMQ entry has two secrets, each
        // Anypoint entry has one, and each service bus entry has one plus one per SAS key.
        if (agentSettingsModel.Monitoring != null)
        {
            if (agentSettingsModel.Monitoring.ActiveMqs != null)
            {
                foreach (ActiveMqBroker broker in agentSettingsModel.Monitoring.ActiveMqs)
                {
                    this._logger.LogTrace("Protecting activeMqs.ConnectionString");
                    try
                    {
                        // The first exception stops the whole walk. Entries already processed keep
                        // their encrypted values on the model, while later entries stay as they
                        // were.
                        if (broker.ConnectionString?.StartsWith("PROTECTED_") == false)
                        {
                            broker.ConnectionString = this._secretManager.EncryptAsync(broker.ConnectionString).GetAwaiter().GetResult();
                            this._logger.LogTrace("Protected activeMqs.ConnectionString");
                        }
                        else
                        {
                            this._logger.LogTrace("Skipping protection of activeMqs.ConnectionString as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        this._logger.LogError(ex, "Failed to protect activeMqs.ConnectionString");
                        throw;
                    }
                    this._logger.LogTrace("Protecting activeMqs.Password");
                    try
                    {
                        if (broker.Password?.StartsWith("PROTECTED_") == false)
                        {
                            broker.Password = this._secretManager.EncryptAsync(broker.Password).GetAwaiter().GetResult();
                            this._logger.LogTrace("Protected activeMqs.Password");
                        }
                        else
                        {
                            this._logger.LogTrace("Skipping protection of activeMqs.Password as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        this._logger.LogError(ex, "Failed to protect activeMqs.Password");
                        throw;
                    }
                }
            }
            if (agentSettingsModel.Monitoring.AnypointMqs != null)
            {
                foreach (AnypointMqBroker broker in agentSettingsModel.Monitoring.AnypointMqs)
                {
                    this._logger.LogTrace("Protecting anypointMqs.Password");
                    try
                    {
                        if (broker.Password?.StartsWith("PROTECTED_") == false)
                        {
                            broker.Password = this._secretManager.EncryptAsync(broker.Password).GetAwaiter().GetResult();
                            this._logger.LogTrace("Protected anypointMqs.Password");
                        }
                        else
                        {
                            this._logger.LogTrace("Skipping protection of anypointMqs.Password as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        this._logger.LogError(ex, "Failed to protect anypointMqs.Password");
                        throw;
                    }
                }
            }

            if (agentSettingsModel.Monitoring.ServiceBuses != null)
            {
                foreach (ServiceBusOption serviceBus in agentSettingsModel.Monitoring.ServiceBuses)
                {
                    this._logger.LogTrace("Protecting serviceBuses.ClientSecret");
                    try
                    {
                        if (serviceBus.ClientSecret?.StartsWith("PROTECTED_") == false)
                        {
                            serviceBus.ClientSecret = this._secretManager.EncryptAsync(serviceBus.ClientSecret).GetAwaiter().GetResult();
                            this._logger.LogTrace("Protected serviceBuses.ClientSecret");
                        }
                        else
                        {
                            this._logger.LogTrace("Skipping protection of serviceBuses.ClientSecret as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        this._logger.LogError(ex, "Failed to protect serviceBuses.ClientSecret");
                        throw;
                    }
                    // SAS keys sit under each service bus. A bus with two keys therefore makes two
                    // more EncryptAsync calls after its ClientSecret.
                    if (serviceBus.SASKeys != null)
                    {
                        foreach (SASKeyInfo sasKeyInfo in serviceBus.SASKeys)
                        {
                            this._logger.LogTrace("Protecting sASKeys.ConnectionString");
                            try
                            {
                                if (sasKeyInfo.ConnectionString?.StartsWith("PROTECTED_") == false)
                                {
                                    sasKeyInfo.ConnectionString = this._secretManager.EncryptAsync(sasKeyInfo.ConnectionString).GetAwaiter().GetResult();
                                    this._logger.LogTrace("Protected sASKeys.ConnectionString");
                                }
                                else
                                {
                                    this._logger.LogTrace("Skipping protection of sASKeys.ConnectionString as it is already protected.");
                                }
                            }
                            catch (Exception ex)
                            {
                                this._logger.LogError(ex, "Failed to protect sASKeys.ConnectionString");
                                throw;
                            }
                        }
                    }
                }
            }
        }

        // The same instance is returned with its secrets replaced in place.
        return agentSettingsModel;
    }

    /// <summary>
    /// Each single-section overload follows the same steps: resolve the current SettingsRoot,
    /// overwrite one section, then save the whole root. The full document is rewritten each time.
    /// For example, saving a new Version also writes the environment, secrets and every other
    /// section again.
    /// </summary>
    public async Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel)
    {
        using (IServiceScope scope = this._serviceScopeFactory.CreateScope())
        {
            // GetRequiredService throws if no SettingsRoot is registered. In that case the save
            // fails before any section is changed or written.
            SettingsRoot? settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            // Only the Environment value is copied, not the model object. The version,
            // lazy-loading, connection-strings and allowed-hosts overloads likewise copy a single
            // member.
            settingsRoot.Environment = environmentSettingsModel.Environment;

            await this.SaveAsync(settingsRoot);
        }
    }

    public async Task SaveAsync(VersionSettingsModel versionSettingsModel)
    {
        using (IServiceScope scope = this._serviceScopeFactory.CreateScope())
        {
            SettingsRoot? settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            settingsRoot.Version = versionSettingsModel.Version;

            await this.SaveAsync(settingsRoot);
        }
    }

    public async Task SaveAsync(SecretManagementModel secretManagementModel)
    {
        using (IServiceScope scope = _serviceScopeFactory.CreateScope())
        {
            SettingsRoot? settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            // Here the whole model replaces the section. The AiDiagnostics, Serilog, agent and
            // relay overloads do the same.
            settingsRoot.SecretManagement = secretManagementModel;

            await this.SaveAsync(settingsRoot);
        }
    }
    public async Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
    {
        using (IServiceScope scope = this._serviceScopeFactory.CreateScope())
        {
            SettingsRoot? settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            settingsRoot.AiDiagnostics = aiDiagnosticsSettingsModel;

            await this.SaveAsync(settingsRoot);
        }
    }
    public async Task SaveAsync(SerilogSettingsModel serilogSettingsModel)
    {
        using (IServiceScope scope = _serviceScopeFactory.CreateScope())
        {
            SettingsRoot? settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            settingsRoot.Serilog = serilogSettingsModel;

            await this.SaveAsync(settingsRoot);
        }
    }

    public async Task SaveAsync(UseLazyLoadingSettingsModel useLazyLoadingSettingsModel)
    {
        using (IServiceScope scope = this._serviceScopeFactory.CreateScope())
        {
            SettingsRoot? settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            settingsRoot.UseLazyLoading = useLazyLoadingSettingsModel.UseLazyLoading;

            await this.SaveAsync(settingsRoot);
        }
    }

    public async Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel)
    {
        using (IServiceScope scope = this._serviceScopeFactory.CreateScope())
        {
            SettingsRoot? settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            settingsRoot.ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;

            await this.SaveAsync(settingsRoot);
        }
    }

    public async Task SaveAsync(AgentSettingsModel agentSettingsModel)
    {
        using (IServiceScope scope = this._serviceScopeFactory.CreateScope())
        {
            SettingsRoot? settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            settingsRoot.Settings = agentSettingsModel;

            await this.SaveAsync(settingsRoot);
        }
    }

    public async Task SaveAsync(RelaySettings relaySettings)
    {
        using (IServiceScope scope = this._serviceScopeFactory.CreateScope())
        {
            SettingsRoot? settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            settingsRoot.Relay = relaySettings;

            await this.SaveAsync(settingsRoot);
        }
    }

    public async Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        using (IServiceScope scope = this._serviceScopeFactory.CreateScope())
        {
            SettingsRoot? settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            settingsRoot.AllowedHosts = allowedHostsSettingsModel.AllowedHosts;

            await this.SaveAsync(settingsRoot);
        }
    }

    /// <summary>
    /// Splits the root back into the ten section models that Serialize expects. Five sections are
    /// wrapped in new models around the root's values. The secret-management, AiDiagnostics,
    /// Serilog, agent and relay sections are passed as the root's own objects, so Protect's
    /// in-place encryption lands on those objects.
    /// </summary>
    public async Task SaveAsync(SettingsRoot settingsRoot)
    {
        EnvironmentSettingsModel? environmentSettingsModel = new() { Environment = settingsRoot.Environment };
        VersionSettingsModel? versionSettingsModel = new() { Version = settingsRoot.Version };
        UseLazyLoadingSettingsModel? useLazyLoadingSettingsModel = new() { UseLazyLoading = settingsRoot.UseLazyLoading };
        ConnectionStringsSettingsModel? connectionStringsSettingsModel = new() { ConnectionStrings = settingsRoot.ConnectionStrings };
        AllowedHostsSettingsModel? allowedHostsSettingsModel = new() { AllowedHosts = settingsRoot.AllowedHosts };

        // Every section type differs, so passing arguments in the wrong order against the
        // ten-parameter overload fails to compile instead of mixing up sections.
        await this.SaveAsync(environmentSettingsModel, versionSettingsModel, settingsRoot.SecretManagement, settingsRoot.AiDiagnostics, settingsRoot.Serilog, useLazyLoadingSettingsModel, connectionStringsSettingsModel, settingsRoot.Settings, settingsRoot.Relay, allowedHostsSettingsModel);
    }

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
        // If any Protect step throws, Serialize throws before producing JSON. PersistAsync is then
        // never called and nothing is written.
        string? json = Serialize(environmentSettingsModel, versionSettingsModel, secretManagementModel, aiDiagnosticsSettingsModel, serilogSettingsModel, useLazyLoadingSettingsModel, connectionStringsSettingsModel, agentSettingsModel, relaySettings, allowedHostsSettingsModel);

        await this.PersistAsync(json);
    }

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
       AllowedHostsSettingsModel allowedHostsSettingsModel
    )
    {
        // Every section goes through Protect before it is placed in the new root. The order only
        // matters in that the first failure stops the remaining sections from being processed.
        environmentSettingsModel = this.Protect(environmentSettingsModel);
        versionSettingsModel = this.Protect(versionSettingsModel);
        secretManagementModel = this.Protect(secretManagementModel);
        aiDiagnosticsSettingsModel = this.Protect(aiDiagnosticsSettingsModel);
        serilogSettingsModel = this.Protect(serilogSettingsModel);
        useLazyLoadingSettingsModel = this.Protect(useLazyLoadingSettingsModel);
        connectionStringsSettingsModel = this.Protect(connectionStringsSettingsModel);
        agentSettingsModel = this.Protect(agentSettingsModel);
        relaySettings = this.Protect(relaySettings);
        allowedHostsSettingsModel = this.Protect(allowedHostsSettingsModel);

        // A fresh root is built from the protected sections, so the output comes from these ten
        // models and not from the root resolved in a scope.
        SettingsRoot settingsRoot = new(
            environmentSettingsModel,
            versionSettingsModel,
            secretManagementModel,
            aiDiagnosticsSettingsModel,
            serilogSettingsModel,
            useLazyLoadingSettingsModel,
            connectionStringsSettingsModel,
            agentSettingsModel,
            relaySettings,
            allowedHostsSettingsModel
        );

        // Property naming and layout of the output come from the options in
        // SettingsJsonSerializerOptions. Changing those options changes the saved document's
        // shape.
        var json = System.Text.Json.JsonSerializer.Serialize(settingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions);

        return json;
    }
}
