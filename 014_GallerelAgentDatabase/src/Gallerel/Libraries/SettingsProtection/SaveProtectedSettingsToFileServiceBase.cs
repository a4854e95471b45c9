/*
 * Turns the application's settings into JSON with their secrets encrypted, and hands that JSON to
 * a storage step that subclasses supply through PersistAsync. Each single-section SaveAsync
 * overload opens a dependency-injection scope, takes the SettingsRoot the container provides
 * there, replaces one section and calls SaveAsync(SettingsRoot). That overload splits the root
 * into section models and calls the nine-model SaveAsync. The nine-model SaveAsync calls
 * Serialize, which runs a Protect overload on every section, rebuilds a SettingsRoot and writes it
 * with System.Text.Json. Protect uses SecretManager to encrypt, in place, the AI diagnostics key,
 * connection strings and SQL statement passwords that do not yet start with "PROTECTED_", and
 * passes the other sections through unchanged. Because both public Serialize overloads run
 * Protect, serializing without saving also changes the models passed in.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Agent.Settings;
using AgentConfiguration = Gallerel.Agent.Database.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Agent.Database.Settings;
using Gallerel.Agent.Database.Settings.Database.SqlServer;
using Gallerel.Agent.Database.Settings.Database.AzureSqlDatabase;
using Gallerel.Agent.Database.Settings.Database.PostgreSql;
using Gallerel.Libraries.SecretManagement;
using static Gallerel.Agent.Database.Settings.AgentSettingsModel;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Base implementation for persisting protected settings to file.
/// </summary>
public abstract class SaveProtectedSettingsToFileServiceBase : ISaveProtectedSettingsService
{
    /// <summary>
    /// Performs the encryption. Every Protect that changes a value calls EncryptAsync on it and
    /// waits for the result synchronously.
    /// </summary>
    private readonly SecretManager _secretManager;
    /// <summary>
    /// Receives a trace message for each field checked and an error entry for each failed
    /// encryption before that failure is rethrown.
    /// </summary>
    private readonly ILogger _logger;
    /// <summary>
    /// Lets each single-section SaveAsync overload open a scope, resolve SettingsRoot from it, and
    /// dispose the scope once the save has finished.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;

    /// <summary>
    /// Persists the serialized protected settings to the underlying store.
    /// </summary>
    /// <param name="protectedSettings">The serialized settings to persist.</param>
    protected abstract Task PersistAsync(string protectedSettings);

    /// <inheritdoc />
    public abstract Task<string?> ReadPersistedAsync();

    /// <inheritdoc />
    public string Serialize(SettingsRoot settingsRoot) => Serialize(
        new EnvironmentSettingsModel { Environment = settingsRoot.Environment },
        new VersionSettingsModel { Version = settingsRoot.Version },
        settingsRoot.SecretManagement,
        settingsRoot.AiDiagnostics,
        settingsRoot.Serilog,
        new ConnectionStringsSettingsModel { ConnectionStrings = settingsRoot.ConnectionStrings },
        settingsRoot.Settings,
        settingsRoot.Relay,
        new AllowedHostsSettingsModel { AllowedHosts = settingsRoot.AllowedHosts });

    /// <summary>
    /// Protects sensitive configuration data before saving.
    /// </summary>
    /// <param name="secretManagementModel">The <see cref="SecretManagementModel"/> to protect.</param>
    /// <returns>The protected <see cref="SecretManagementModel"/> with encrypted secrets.</returns>
    public SecretManagementModel Protect(SecretManagementModel secretManagementModel)
    {
        // No sensitive data in secret management configuration
        return secretManagementModel;
    }

    /// <summary>
    /// Protects sensitive configuration data before saving.
    /// </summary>
    /// <param name="environmentSettingsModel">The <see cref="EnvironmentSettingsModel"/> to protect.</param>
    /// <returns>The protected <see cref="EnvironmentSettingsModel"/> with encrypted secrets.</returns>
    public EnvironmentSettingsModel Protect(EnvironmentSettingsModel environmentSettingsModel)
    {
        // No sensitive data in environment configuration
        return environmentSettingsModel;
    }

    /// <summary>
    /// Protects sensitive configuration data before saving.
    /// </summary>
    /// <param name="versionSettingsModel">The <see cref="VersionSettingsModel"/> to protect.</param>
    /// <returns>The protected <see cref="VersionSettingsModel"/> with encrypted secrets.</returns>
    public VersionSettingsModel Protect(VersionSettingsModel versionSettingsModel)
    {
        // No sensitive data in version configuration
        return versionSettingsModel;
    }

    /// <summary>
    /// Protects sensitive configuration data before saving.
    /// </summary>
    /// <param name="aiDiagnosticsSettingsModel">The <see cref="AiDiagnosticsSettingsModel"/> to protect.</param>
    /// <returns>The protected <see cref="AiDiagnosticsSettingsModel"/> with encrypted secrets.</returns>
    public AiDiagnosticsSettingsModel Protect(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
    {
        _logger.LogTrace("Protecting aiDiagnosticsSettingsModel.ApiKey");

        try
        {
            // A null model or key gives null rather than false here, so it is left as it is and
            // takes the skip branch. Only a non-null key without the "PROTECTED_" prefix gets encrypted.
            if (aiDiagnosticsSettingsModel?.ApiKey?.StartsWith("PROTECTED_") == false)
            {
                // Protect is synchronous, so the encryption task is waited on here.
                // GetAwaiter().GetResult() rethrows the task's own exception rather than an
                // AggregateException, and the catch below logs that exception. An empty key has no
                // prefix, so it is encrypted too.
                aiDiagnosticsSettingsModel.ApiKey = _secretManager.EncryptAsync(aiDiagnosticsSettingsModel.ApiKey).GetAwaiter().GetResult();
                _logger.LogTrace("Protected aiDiagnosticsSettingsModel.ApiKey");
            }
            else
            {
                // Reached for a null model and for a null key as well as for a prefixed key, so
                // this message is logged in all three cases.
                _logger.LogTrace("Skipping protection of aiDiagnosticsSettingsModel.ApiKey as it is already protected.");
            }
        }
        catch (Exception ex)
        {
            // A failure is logged and rethrown, so the save does not go ahead with the key
            // unencrypted.
            _logger.LogError(ex, "Failed to protect aiDiagnosticsSettingsModel.ApiKey");
            // A bare throw keeps the original stack trace for the caller.
            throw;
        }

        // Returns the same instance that was passed in, with ApiKey replaced when it was
        // encrypted.
        return aiDiagnosticsSettingsModel;
    }

    /// <summary>
    /// Protects sensitive configuration data before saving.
    /// </summary>
    /// <param name="serilogSettingsModel">The <see cref="SerilogSettingsModel"/> to protect.</param>
    /// <returns>The protected <see cref="SerilogSettingsModel"/> with encrypted secrets.</returns>
    public SerilogSettingsModel Protect(SerilogSettingsModel serilogSettingsModel)
    {
        // No sensitive data in Serilog configuration
        return serilogSettingsModel;
    }

    /// <summary>
    /// Protects sensitive configuration data before saving.
    /// </summary>
    /// <param name="relaySettings">The <see cref="RelaySettings"/> to protect.</param>
    /// <returns>The protected <see cref="RelaySettings"/> with encrypted secrets.</returns>
    public Libraries.Agent.Settings.RelaySettings Protect(Libraries.Agent.Settings.RelaySettings relaySettings)
    {
        // No sensitive data in relay configuration
        return relaySettings;
    }

    /// <summary>
    /// Protects sensitive configuration data before saving.
    /// </summary>
    /// <param name="allowedHostsSettingsModel">The <see cref="AllowedHostsSettingsModel"/> to protect.</param>
    /// <returns>The protected <see cref="AllowedHostsSettingsModel"/> with encrypted secrets.</returns>
    public AllowedHostsSettingsModel Protect(AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        // No sensitive data in allowed hosts configuration
        return allowedHostsSettingsModel;
    }

    /// <summary>
    /// Protects sensitive configuration data before saving.
    /// </summary>
    /// <param name="connectionStringsSettingsModel">The <see cref="ConnectionStringsSettingsModel"/> to protect.</param>
    /// <returns>The protected <see cref="ConnectionStringsSettingsModel"/> with encrypted secrets.</returns>
    public ConnectionStringsSettingsModel Protect(ConnectionStringsSettingsModel connectionStringsSettingsModel)
    {
        // One try covers the whole loop, so a failure on any entry stops it and is rethrown, and
        // nothing is saved.
        try
        {
            // A null map is left as null and the model is returned unchanged. A null model throws
            // on this access, and the catch logs and rethrows that.
            if (connectionStringsSettingsModel.ConnectionStrings != null)
            {
                foreach (var item in connectionStringsSettingsModel.ConnectionStrings)
                {
                    // Entries whose value is null or already starts with "PROTECTED_" are kept.
                    // For example, with "Main" = "Server=db1" and "Old" = "PROTECTED_x", only
                    // "Main" is passed to EncryptAsync, and its value is replaced by the result.
                    if (connectionStringsSettingsModel.ConnectionStrings[item.Key]?.StartsWith("PROTECTED_") == false)
                    {
                        connectionStringsSettingsModel.ConnectionStrings[item.Key] = _secretManager.EncryptAsync(item.Value).GetAwaiter().GetResult();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to protect connectionStringsSettingsModel.ConnectionStrings");
            throw;
        }

        // Returns the same instance, with the encrypted values written into its map.
        return connectionStringsSettingsModel;
    }

    /// <summary>
    /// Protects sensitive configuration data before saving.
    /// </summary>
    /// <param name="agentSettingsModel">The <see cref="AgentSettingsModel"/> to protect.</param>
    /// <returns>The protected <see cref="AgentSettingsModel"/> with encrypted secrets.</returns>
    public AgentSettingsModel Protect(AgentSettingsModel agentSettingsModel)
    {
        // The model is read without a null check, so a null agentSettingsModel throws here,
        // outside any try. A null Monitoring section leaves the model unchanged.
        if (agentSettingsModel.Monitoring is not null)
        {
            if (agentSettingsModel.Monitoring.Connections is not null)
            {
                // SQL Server connections come first, then Azure SQL databases, then PostgreSQL
                // databases. Within each entry, the entry's connection string is handled before
                // its statements. Because each field is replaced in place, a rethrow part way
                // through leaves the fields handled before it already encrypted in the model.
                foreach (AgentConfiguration.Database.SqlServer.SqlServerSettings item in agentSettingsModel.Monitoring.Connections)
                {
                    _logger.LogTrace("Protecting connections.ConnectionString");

                    // Each field has its own try, and a failure is logged and rethrown, so
                    // nothing is saved with that field unencrypted.
                    try
                    {
                        // A null connection string is skipped along with prefixed ones. An empty
                        // string has no prefix and is sent to EncryptAsync.
                        if (item.ConnectionString?.StartsWith("PROTECTED_") == false)
                        {
                            item.ConnectionString = _secretManager.EncryptAsync(item.ConnectionString).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected connections.ConnectionString");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of connections.ConnectionString as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect connections.ConnectionString");
                        throw;
                    }

                    // Statements are visited only when the list is present. With a null list, the
                    // entry has just its own connection string to protect.
                    if (item.SqlStatements is not null)
                    {
                        // Each statement can carry its own connection string and password. They
                        // are checked separately, so one can be encrypted while the other is
                        // skipped.
                        foreach (AgentConfiguration.Database.SqlStatement item2 in item.SqlStatements)
                        {
                            _logger.LogTrace("Protecting sqlStatements.ConnectionString");

                            try
                            {
                                if (item2.ConnectionString?.StartsWith("PROTECTED_") == false)
                                {
                                    item2.ConnectionString = _secretManager.EncryptAsync(item2.ConnectionString).GetAwaiter().GetResult();
                                    _logger.LogTrace("Protected sqlStatements.ConnectionString");
                                }
                                else
                                {
                                    _logger.LogTrace("Skipping protection of sqlStatements.ConnectionString as it is already protected.");
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "Failed to protect sqlStatements.ConnectionString");
                                throw;
                            }

                            // The password is handled after the statement's connection string, so
                            // a failure here leaves that connection string already encrypted in
                            // the model.
                            _logger.LogTrace("Protecting sqlStatements.Password");

                            try
                            {
                                // Follows the same prefix rule as the connection string. Null or
                                // "PROTECTED_"-prefixed passwords are kept, and every other value,
                                // including an empty one, is encrypted.
                                if (item2.Password?.StartsWith("PROTECTED_") == false)
                                {
                                    item2.Password = _secretManager.EncryptAsync(item2.Password).GetAwaiter().GetResult();
                                    _logger.LogTrace("Protected sqlStatements.Password");
                                }
                                else
                                {
                                    _logger.LogTrace("Skipping protection of sqlStatements.Password as it is already protected.");
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "Failed to protect sqlStatements.Password");
                                throw;
                            }
                        }
                    }
                }
            }

            // Azure SQL database entries get the same steps as the SQL Server connections above:
            // their own connection string first, then each statement's connection string and
            // password.
            if (agentSettingsModel.Monitoring.AzureSqlDatabases is not null)
            {
                foreach (AzureSqlDatabaseSettings item in agentSettingsModel.Monitoring.AzureSqlDatabases)
                {
                    _logger.LogTrace("Protecting azureSqlDatabases.ConnectionString");

                    try
                    {
                        if (item.ConnectionString?.StartsWith("PROTECTED_") == false)
                        {
                            item.ConnectionString = _secretManager.EncryptAsync(item.ConnectionString).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected azureSqlDatabases.ConnectionString");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of azureSqlDatabases.ConnectionString as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect azureSqlDatabases.ConnectionString");
                        throw;
                    }

                    if (item.SqlStatements is not null)
                    {
                        foreach (AgentConfiguration.Database.SqlStatement item2 in item.SqlStatements)
                        {
                            _logger.LogTrace("Protecting sqlStatements.ConnectionString");

                            try
                            {
                                if (item2.ConnectionString?.StartsWith("PROTECTED_") == false)
                                {
                                    item2.ConnectionString = _secretManager.EncryptAsync(item2.ConnectionString).GetAwaiter().GetResult();
                                    _logger.LogTrace("Protected sqlStatements.ConnectionString");
                                }
                                else
                                {
                                    _logger.LogTrace("Skipping protection of sqlStatements.ConnectionString as it is already protected.");
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "Failed to protect sqlStatements.ConnectionString");
                                throw;
                            }

                            _logger.LogTrace("Protecting sqlStatements.Password");

                            try
                            {
                                if (item2.Password?.StartsWith("PROTECTED_") == false)
                                {
                                    item2.Password = _secretManager.EncryptAsync(item2.Password).GetAwaiter().GetResult();
                                    _logger.LogTrace("Protected sqlStatements.Password");
                                }
                                else
                                {
                                    _logger.LogTrace("Skipping protection of sqlStatements.Password as it is already protected.");
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "Failed to protect sqlStatements.Password");
                                throw;
                            }
                        }
                    }
                }
            }

            // PostgreSQL entries follow the same steps and the same prefix rule as the two lists
            // above.
            if (agentSettingsModel.Monitoring.PostgreSqlDatabases is not null)
            {
                foreach (PostgreSqlSettings item in agentSettingsModel.Monitoring.PostgreSqlDatabases)
                {
                    _logger.LogTrace("Protecting postgreSqlDatabases.ConnectionString");

                    try
                    {
                        if (item.ConnectionString?.StartsWith("PROTECTED_") == false)
                        {
                            item.ConnectionString = _secretManager.EncryptAsync(item.ConnectionString).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected postgreSqlDatabases.ConnectionString");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of postgreSqlDatabases.ConnectionString as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect postgreSqlDatabases.ConnectionString");
                        throw;
                    }

                    if (item.SqlStatements is not null)
                    {
                        foreach (AgentConfiguration.Database.SqlStatement item2 in item.SqlStatements)
                        {
                            _logger.LogTrace("Protecting sqlStatements.ConnectionString");

                            try
                            {
                                if (item2.ConnectionString?.StartsWith("PROTECTED_") == false)
                                {
                                    item2.ConnectionString = _secretManager.EncryptAsync(item2.ConnectionString).GetAwaiter().GetResult();
                                    _logger.LogTrace("Protected sqlStatements.ConnectionString");
                                }
                                else
                                {
                                    _logger.LogTrace("Skipping protection of sqlStatements.ConnectionString as it is already protected.");
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "Failed to protect sqlStatements.ConnectionString");
                                throw;
                            }

                            _logger.LogTrace("Protecting sqlStatements.Password");

                            try
                            {
                                if (item2.Password?.StartsWith("PROTECTED_") == false)
                                {
                                    item2.Password = _secretManager.EncryptAsync(item2.Password).GetAwaiter().GetResult();
                                    _logger.LogTrace("Protected sqlStatements.Password");
                                }
                                else
                                {
                                    _logger.LogTrace("Skipping protection of sqlStatements.Password as it is already protected.");
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "Failed to protect sqlStatements.Password");
                                throw;
                            }
                        }
                    }
                }
            }
        }

        // Returns the same instance that was passed in, now holding encrypted values for each
        // non-null field that lacked the prefix.
        return agentSettingsModel;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SaveProtectedSettingsToFileServiceBase"/> class.
    /// </summary>
    /// <param name="secretManager">The <see cref="SecretManager"/> instance for encryption.</param>
    /// <param name="logger">The <see cref="ILogger"/> instance for logging.</param>
    /// <param name="serviceScopeFactory">The <see cref="IServiceScopeFactory"/> instance.</param>
    protected SaveProtectedSettingsToFileServiceBase(
        SecretManager secretManager,
        ILogger logger,
        IServiceScopeFactory serviceScopeFactory)
    {
        _secretManager = secretManager;
        _logger = logger;
        // Stored so that each single-section save can create its own short-lived scope.
        _serviceScopeFactory = serviceScopeFactory;
    }

    /// <inheritdoc />
    public async Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel)
    {
        // The scope is disposed only after the awaited save completes, so the resolved
        // SettingsRoot stays in scope through serialization and persistence.
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            // GetRequiredService throws InvalidOperationException when no SettingsRoot is
            // registered, so the save stops before anything is serialized or persisted.
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            // Only the environment value changes. Every other section of the resolved root is
            // saved as it is, and its secret fields also go through Protect.
            settingsRoot.Environment = environmentSettingsModel.Environment;

            await SaveAsync(settingsRoot);
        }
    }

    /// <inheritdoc />
    public async Task SaveAsync(VersionSettingsModel versionSettingsModel)
    {
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            // Follows the same pattern as the environment save: only the version changes before
            // the whole root is saved.
            settingsRoot.Version = versionSettingsModel.Version;

            await SaveAsync(settingsRoot);
        }
    }

    /// <inheritdoc />
    public async Task SaveAsync(SecretManagementModel secretManagementModel)
    {
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            // The whole SecretManagement section is replaced by the given model, which Protect
            // then passes through unchanged.
            settingsRoot.SecretManagement = secretManagementModel;

            await SaveAsync(settingsRoot);
        }
    }

    /// <inheritdoc />
    public async Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
    {
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            // The given model becomes the AI diagnostics section, and its ApiKey goes through
            // Protect during the save.
            settingsRoot.AiDiagnostics = aiDiagnosticsSettingsModel;

            await SaveAsync(settingsRoot);
        }
    }

    /// <inheritdoc />
    public async Task SaveAsync(SerilogSettingsModel serilogSettingsModel)
    {
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            // Serilog settings have no field that Protect changes, so this section is written as
            // given.
            settingsRoot.Serilog = serilogSettingsModel;

            await SaveAsync(settingsRoot);
        }
    }

    /// <inheritdoc />
    public async Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel)
    {
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
            // Only the map is taken from the wrapper. SaveAsync(SettingsRoot) wraps it again in a
            // new ConnectionStringsSettingsModel before Protect runs.
            settingsRoot.ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;

            await SaveAsync(settingsRoot);
        }
    }

    /// <inheritdoc />
    public async Task SaveAsync(AgentSettingsModel agentSettingsModel)
    {
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            // The agent section is replaced whole, so during this save Protect checks every
            // monitored database list and statement in the new section.
            settingsRoot.Settings = agentSettingsModel;

            await SaveAsync(settingsRoot);
        }
    }

    /// <inheritdoc />
    public async Task SaveAsync(Libraries.Agent.Settings.RelaySettings relaySettings)
    {
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            // Relay settings pass through Protect unchanged.
            settingsRoot.Relay = relaySettings;

            await SaveAsync(settingsRoot);
        }
    }

    /// <inheritdoc />
    public async Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            // Only the allowed hosts value is copied from the wrapper into the root.
            settingsRoot.AllowedHosts = allowedHostsSettingsModel.AllowedHosts;

            await SaveAsync(settingsRoot);
        }
    }

    /// <inheritdoc />
    public async Task SaveAsync(SettingsRoot settingsRoot)
    {
        // The root stores environment, version, connection strings and allowed hosts as bare
        // values. Each is wrapped in its own model here to match the nine-model overload, while
        // the other sections are already models and are passed as they are.
        EnvironmentSettingsModel environmentSettingsModel = new()
        {
            Environment = settingsRoot.Environment
        };

        VersionSettingsModel versionSettingsModel = new()
        {
            Version = settingsRoot.Version
        };

        ConnectionStringsSettingsModel connectionStringsSettingsModel = new()
        {
            ConnectionStrings = settingsRoot.ConnectionStrings
        };

        AllowedHostsSettingsModel allowedHostsSettingsModel = new()
        {
            AllowedHosts = settingsRoot.AllowedHosts
        };

        // Every section is passed on together, so PersistAsync always receives the complete
        // settings and not only the section that changed.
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

    /// <inheritdoc />
    public async Task SaveAsync(
        EnvironmentSettingsModel environmentSettingsModel,
        VersionSettingsModel versionSettingsModel,
        SecretManagementModel secretManagementModel,
        AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
        SerilogSettingsModel serilogSettingsModel,
        ConnectionStringsSettingsModel connectionStringsSettingsModel,
        AgentSettingsModel agentSettingsModel,
        Libraries.Agent.Settings.RelaySettings relaySettings,
        AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        // Serialize runs Protect first, so PersistAsync receives the encrypted form. A failed
        // encryption is rethrown there.
        var json = Serialize(environmentSettingsModel, versionSettingsModel, secretManagementModel, aiDiagnosticsSettingsModel, serilogSettingsModel, connectionStringsSettingsModel, agentSettingsModel, relaySettings, allowedHostsSettingsModel);

        // The subclass decides where and how the JSON is stored. This base awaits the result and
        // passes on any exception it raises.
        await PersistAsync(json);
    }

    /// <inheritdoc />
    public string Serialize(
        EnvironmentSettingsModel environmentSettingsModel,
        VersionSettingsModel versionSettingsModel,
        SecretManagementModel secretManagementModel,
        AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
        SerilogSettingsModel serilogSettingsModel,
        ConnectionStringsSettingsModel connectionStringsSettingsModel,
        AgentSettingsModel agentSettingsModel,
        Libraries.Agent.Settings.RelaySettings relaySettings,
        AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        // Run Protect on all settings models
        environmentSettingsModel = Protect(environmentSettingsModel);
        // Each Protect returns the instance it was given, after changing its secret fields in
        // place. Only the AI diagnostics, connection strings and agent sections have fields to
        // encrypt, and the rest pass through.
        versionSettingsModel = Protect(versionSettingsModel);
        secretManagementModel = Protect(secretManagementModel);
        aiDiagnosticsSettingsModel = Protect(aiDiagnosticsSettingsModel);
        serilogSettingsModel = Protect(serilogSettingsModel);
        connectionStringsSettingsModel = Protect(connectionStringsSettingsModel);
        // A null agent section throws here, because that Protect reads Monitoring without checking
        // the model.
        agentSettingsModel = Protect(agentSettingsModel);
        relaySettings = Protect(relaySettings);
        allowedHostsSettingsModel = Protect(allowedHostsSettingsModel);

        // A new root is built from the protected models, so the JSON carries the values as they
        // stand after Protect has run.
        SettingsRoot settingsRoot = new(
            environmentSettingsModel,
            versionSettingsModel,
            secretManagementModel,
            aiDiagnosticsSettingsModel,
            serilogSettingsModel,
            connectionStringsSettingsModel,
            agentSettingsModel,
            relaySettings,
            allowedHostsSettingsModel);

        // Uses the shared options object from SettingsJsonSerializerOptions instead of the
        // serializer's defaults.
        var json = System.Text.Json.JsonSerializer.Serialize(settingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions);

        return json;
    }
}
