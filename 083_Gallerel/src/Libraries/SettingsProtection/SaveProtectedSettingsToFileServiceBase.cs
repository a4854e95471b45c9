/*
 * Builds one JSON text from all agent settings sections, with secrets encrypted, and hands that
 * text to a subclass to store. Each single-section SaveAsync resolves the current SettingsRoot in
 * a new service scope, replaces that one section, and falls through to SaveAsync(SettingsRoot).
 * That overload splits the root back into section models for the nine-argument SaveAsync. There,
 * Serialize runs every section through its Protect overload, builds a fresh SettingsRoot and
 * serializes it, and only then is PersistAsync called. Encryption calls are blocked on
 * synchronously, and a failed encryption throws before PersistAsync is reached.
 */
using LoggerExtensions = Microsoft.Extensions.Logging.LoggerExtensions;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Agent.WebServices.Settings;
using Settings = Gallerel.Agent.WebServices.Settings;

namespace Gallerel.Libraries.SettingsProtection;
/// <summary>
/// Subclasses supply only PersistAsync; section merging, encryption and serialization are all done
/// here and shared by each subclass.
/// </summary>
public abstract class SaveProtectedSettingsToFileServiceBase : ISaveProtectedSettingsService
{
    /// <summary>
    /// Performs the encryption; its async EncryptAsync is awaited synchronously inside the Protect
    /// overloads, which are not async.
    /// </summary>
    private readonly SecretManager _secretManager;
    private readonly ILogger _logger;
    /// <summary>
    /// Resolves the current SettingsRoot in a fresh scope on each single-section save, so every
    /// other section written comes from whatever the container holds at that moment.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;

    /// <summary>
    /// Persists the protected settings (serialized JSON) to the underlying storage (e.g., file system).
    /// </summary>
    protected abstract Task PersistAsync(string protectedSettings);

    /// <summary>
    /// No field of this section is encrypted, so the same instance, or null, is returned as given;
    /// the environment, version, Serilog, relay and allowed-hosts overloads behave the same way.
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
    /// Encrypts the AI service key. A null section or key is left as it is; a failure is logged and
    /// rethrown.
    /// </summary>
    public AiDiagnosticsSettingsModel Protect(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
    {
        // None of the log messages in this method include the key value itself.
        LoggerExtensions.LogTrace(_logger, "Protecting aiDiagnosticsSettingsModel.ApiKey");
        try
        {
            // A value that already starts with "PROTECTED_" counts as encrypted and is skipped, so
            // saving the same settings again does not encrypt twice. A null model or key also goes
            // to the skip branch, because null compared with false is not equal.
            if (aiDiagnosticsSettingsModel?.ApiKey?.StartsWith("PROTECTED_") == false)
            {
                // The model is changed in place and the same instance is returned, so anything
                // else holding this object, such as a SettingsRoot passed to SaveAsync, sees the
                // encrypted key afterwards. GetAwaiter().GetResult() rethrows the original
                // exception rather than wrapping it in an AggregateException.
                aiDiagnosticsSettingsModel.ApiKey = _secretManager.EncryptAsync(aiDiagnosticsSettingsModel.ApiKey).GetAwaiter().GetResult();
                LoggerExtensions.LogTrace(_logger, "Protected aiDiagnosticsSettingsModel.ApiKey");
            }
            else
            {
                LoggerExtensions.LogTrace(_logger, "Skipping protection of aiDiagnosticsSettingsModel.ApiKey as it is already protected.");
            }
        }
        catch (Exception ex)
        {
            // Failures are logged and rethrown, so the key is not saved unencrypted.
            LoggerExtensions.LogError(_logger, ex, "Failed to protect aiDiagnosticsSettingsModel.ApiKey");
            throw;
        }
        // This is the argument itself, which is null when the AI section is absent.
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

    public AllowedHostsSettingsModel Protect(AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        return allowedHostsSettingsModel;
    }

    public Settings.ConnectionStringsSettingsModel Protect(Settings.ConnectionStringsSettingsModel connectionStringsSettingsModel)
    {
        // A null model makes the ConnectionStrings access throw inside this try, so it is logged
        // and rethrown like an encryption failure.
        try
        {
            if (connectionStringsSettingsModel.ConnectionStrings != null)
            {
                // Each entry is checked and encrypted on its own; if one entry fails, the loop
                // stops and entries encrypted earlier in this pass keep their new values.
                foreach (var connectionString in connectionStringsSettingsModel.ConnectionStrings)
                {
                    // A null value is left as it is.
                    if (connectionStringsSettingsModel.ConnectionStrings[connectionString.Key]?.StartsWith("PROTECTED_") == false)
                    {
                        // Writes back under the same key, replacing the plain value in the
                        // dictionary the caller passed in; when called through
                        // SaveAsync(SettingsRoot), the root shares this same dictionary.
                        connectionStringsSettingsModel.ConnectionStrings[connectionString.Key] = _secretManager.EncryptAsync(connectionString.Value).GetAwaiter().GetResult();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LoggerExtensions.LogError(_logger, ex, "Failed to protect connectionStringsSettingsModel.ConnectionStrings");
            throw;
        }

        return connectionStringsSettingsModel;
    }

    /// <summary>
    /// Only the four credential fields on each web service request are encrypted. Every other agent
    /// setting is written as given. Each field has its own try block, and a failure is logged and
    /// rethrown, so nothing is saved.
    /// </summary>
    public Settings.AgentSettingsModel Protect(Settings.AgentSettingsModel agentSettingsModel)
    {
        // WebServices
        if (agentSettingsModel.Monitoring != null && agentSettingsModel.Monitoring.WebServices != null)
        {
            // A null Monitoring or WebServices list skips all encryption and returns the model as
            // given. Services are handled in list order, so a failure on a later entry leaves
            // earlier entries already encrypted in place.
            foreach (var webServiceDefinition in agentSettingsModel.Monitoring.WebServices)
            {
                // A definition without a Request has nothing to protect and is skipped.
                if (webServiceDefinition.Request != null)
                {
                    // The four auth sections are independent: a request may carry several, and
                    // each one present is checked on its own.
                    if (webServiceDefinition.Request.Impersonation != null)
                    {
                        LoggerExtensions.LogTrace(_logger, "Protecting webServices.Request.Impersonation.Password");
                        try
                        {
                            // A null password skips encryption, as with the AI key.
                            if (webServiceDefinition.Request.Impersonation.Password?.StartsWith("PROTECTED_") == false)
                            {
                                webServiceDefinition.Request.Impersonation.Password = _secretManager.EncryptAsync(webServiceDefinition.Request.Impersonation.Password).GetAwaiter().GetResult();
                                LoggerExtensions.LogTrace(_logger, "Protected webServices.Request.Impersonation.Password");
                            }
                            else
                            {
                                LoggerExtensions.LogTrace(_logger, "Skipping protection of webServices.Request.Impersonation.Password as it is already protected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggerExtensions.LogError(_logger, ex, "Failed to protect webServices.Request.Impersonation.Password");
                            throw;
                        }
                    }
                    if (webServiceDefinition.Request.BasicAuthentication != null)
                    {
                        LoggerExtensions.LogTrace(_logger, "Protecting webServices.Request.BasicAuthentication.Password");
                        try
                        {

                            if (webServiceDefinition.Request.BasicAuthentication.Password?.StartsWith("PROTECTED_") == false)
                            {
                                webServiceDefinition.Request.BasicAuthentication.Password = _secretManager.EncryptAsync(webServiceDefinition.Request.BasicAuthentication.Password).GetAwaiter().GetResult();
                                LoggerExtensions.LogTrace(_logger, "Protected webServices.Request.BasicAuthentication.Password");
                            }
                            else
                            {
                                LoggerExtensions.LogTrace(_logger, "Skipping protection of webServices.Request.BasicAuthentication.Password as it is already protected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggerExtensions.LogError(_logger, ex, "Failed to protect webServices.Request.BasicAuthentication.Password");
                            throw;
                        }
                    }
                    if (webServiceDefinition.Request.OAuth2Authentication != null)
                    {
                        LoggerExtensions.LogTrace(_logger, "Protecting webServices.Request.OAuth2Authentication.ClientSecret");
                        try
                        {
                            // For OAuth2 only the client secret is encrypted; the section's other
                            // fields are written as given.
                            if (webServiceDefinition.Request.OAuth2Authentication.ClientSecret?.StartsWith("PROTECTED_") == false)
                            {
                                webServiceDefinition.Request.OAuth2Authentication.ClientSecret = _secretManager.EncryptAsync(webServiceDefinition.Request.OAuth2Authentication.ClientSecret).GetAwaiter().GetResult();
                                LoggerExtensions.LogTrace(_logger, "Protected webServices.Request.OAuth2Authentication.ClientSecret");
                            }
                            else
                            {
                                LoggerExtensions.LogTrace(_logger, "Skipping protection of webServices.Request.OAuth2Authentication.ClientSecret as it is already protected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggerExtensions.LogError(_logger, ex, "Failed to protect webServices.Request.OAuth2Authentication.ClientSecret");
                            throw;
                        }
                    }
                    if (webServiceDefinition.Request.TokenUserNamePasswordAuthentication != null)
                    {
                        LoggerExtensions.LogTrace(_logger, "Protecting webServices.Request.TokenUserNamePasswordAuthentication.Password");
                        try
                        {
                            if (webServiceDefinition.Request.TokenUserNamePasswordAuthentication.Password?.StartsWith("PROTECTED_") == false)
                            {
                                webServiceDefinition.Request.TokenUserNamePasswordAuthentication.Password = _secretManager.EncryptAsync(webServiceDefinition.Request.TokenUserNamePasswordAuthentication.Password).GetAwaiter().GetResult();
                                LoggerExtensions.LogTrace(_logger, "Protected webServices.Request.TokenUserNamePasswordAuthentication.Password");
                            }
                            else
                            {
                                LoggerExtensions.LogTrace(_logger, "Skipping protection of webServices.Request.TokenUserNamePasswordAuthentication.Password as it is already protected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggerExtensions.LogError(_logger, ex, "Failed to protect webServices.Request.TokenUserNamePasswordAuthentication.Password");
                            throw;
                        }
                    }

                }
            }
        }
        // Same instance as was passed in, with each credential field now encrypted or left as it
        // was.
        return agentSettingsModel;
    }

    /// <summary>
    /// Stores the dependencies as given, without null checks.
    /// </summary>
    protected SaveProtectedSettingsToFileServiceBase(SecretManager secretManager, ILogger logger, IServiceScopeFactory serviceScopeFactory)
    {
        _secretManager = secretManager;
        _logger = logger;
        _serviceScopeFactory = serviceScopeFactory;
    }

    /// <summary>
    /// Only the Environment value is copied from the model, unlike sections such as AI diagnostics,
    /// where the whole object replaces the root's.
    /// </summary>
    public async Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel)
    {
        // Make sure we save all other settings as well. So get the root settings first.
        using var scope = _serviceScopeFactory.CreateScope();
        // GetRequiredService throws if no SettingsRoot is registered, before anything is written.
        // The assignment below changes this resolved instance, so anything else holding the same
        // instance sees the change.
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        settingsRoot.Environment = environmentSettingsModel.Environment;

        // Saves the whole root, so every section is serialized and run through Protect again, not
        // only the one that changed.
        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(VersionSettingsModel versionSettingsModel)
    {
        // Make sure we save all other settings as well. So get the root settings first.
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        settingsRoot.Version = versionSettingsModel.Version;

        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(SecretManagementModel secretManagementModel)
    {
        // Make sure we save all other settings as well. So get the root settings first.
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        // The passed model replaces the section object; its Protect overload returns it unchanged.
        settingsRoot.SecretManagement = secretManagementModel;

        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
    {
        // Make sure we save all other settings as well. So get the root settings first.
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        // Assigned by reference, so encrypting the key during the save also changes the caller's
        // model.
        settingsRoot.AiDiagnostics = aiDiagnosticsSettingsModel;

        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(SerilogSettingsModel serilogSettingsModel)
    {
        // Make sure we save all other settings as well. So get the root settings first.
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        settingsRoot.Serilog = serilogSettingsModel;
        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(Settings.ConnectionStringsSettingsModel connectionStringsSettingsModel)
    {
        // Make sure we save all other settings as well. So get the root settings first.
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        // Only the inner collection is kept, not the wrapper model; the root and the caller then
        // share the dictionary that Protect rewrites in place.
        settingsRoot.ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;
        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(Settings.AgentSettingsModel agentSettingsModel)
    {
        // Make sure we save all other settings as well. So get the root settings first.
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        // Shared by reference with the caller, whose web service credentials are encrypted in
        // place by the save.
        settingsRoot.Settings = agentSettingsModel;

        await SaveAsync(settingsRoot);
    }
    public async Task SaveAsync(RelaySettings relaySettings)
    {
        // Make sure we save all other settings as well. So get the root settings first.
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        settingsRoot.Relay = relaySettings;

        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        // Make sure we save all other settings as well. So get the root settings first.
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        // As with connection strings, only the inner collection is kept.
        settingsRoot.AllowedHosts = allowedHostsSettingsModel.AllowedHosts;

        await SaveAsync(settingsRoot);
    }

    /// <summary>
    /// Rebuilds the wrapper models that Serialize expects for the four sections the root holds as
    /// plain values or collections, and passes the other sections straight through.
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

        var connectionStringsSettingsModel = new Settings.ConnectionStringsSettingsModel
        {
            ConnectionStrings = settingsRoot.ConnectionStrings
        };

        var allowedHostsSettingsModel = new AllowedHostsSettingsModel
        {
            AllowedHosts = settingsRoot.AllowedHosts
        };

        // Serialize builds a new SettingsRoot from these arguments, so the root passed in is not
        // the object serialized, though it shares the section objects that Protect changes.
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

    public async Task SaveAsync(
        EnvironmentSettingsModel environmentSettingsModel,
        VersionSettingsModel versionSettingsModel,
        SecretManagementModel? secretManagementModel,
        AiDiagnosticsSettingsModel? aiDiagnosticsSettingsModel,
        SerilogSettingsModel? serilogSettingsModel,
        Settings.ConnectionStringsSettingsModel connectionStringsSettingsModel,
        Settings.AgentSettingsModel agentSettingsModel,
        RelaySettings relaySettings,
        AllowedHostsSettingsModel? allowedHostsSettingsModel)
    {
        // Encryption happens inside Serialize before anything reaches PersistAsync. The text
        // arrives with secrets already encrypted; a failed encryption throws and nothing is
        // written.
        var protectedSettings = Serialize(environmentSettingsModel, versionSettingsModel, secretManagementModel, aiDiagnosticsSettingsModel, serilogSettingsModel, connectionStringsSettingsModel, agentSettingsModel, relaySettings, allowedHostsSettingsModel);

        // Receives the complete JSON for all sections; how it is stored is left to the subclass.
        await PersistAsync(protectedSettings);
    }

    /// <summary>
    /// Can be called on its own to get the protected JSON without PersistAsync, but it still
    /// encrypts the passed models in place.
    /// </summary>
    public string Serialize(
        EnvironmentSettingsModel environmentSettingsModel,
        VersionSettingsModel versionSettingsModel,
        SecretManagementModel? secretManagementModel,
        AiDiagnosticsSettingsModel? aiDiagnosticsSettingsModel,
        SerilogSettingsModel? serilogSettingsModel,
        Settings.ConnectionStringsSettingsModel connectionStringsSettingsModel,
        Settings.AgentSettingsModel agentSettingsModel,
        RelaySettings relaySettings,
        AllowedHostsSettingsModel? allowedHostsSettingsModel)
    {
        // Protect sensitive settings first
        // Maintain any unprotected values in the settings model
        // but protect the sensitive ones before saving
        environmentSettingsModel = Protect(environmentSettingsModel);
        versionSettingsModel = Protect(versionSettingsModel);
        // Nullable sections pass through Protect safely: the pass-through overloads return null
        // unchanged and the AI overload skips a null model, so an absent section stays null in the
        // output.
        secretManagementModel = Protect(secretManagementModel);
        aiDiagnosticsSettingsModel = Protect(aiDiagnosticsSettingsModel);
        serilogSettingsModel = Protect(serilogSettingsModel);
        // Unlike the nullable sections, a null connection-strings or agent model throws here, so
        // both must be supplied.
        connectionStringsSettingsModel = Protect(connectionStringsSettingsModel);
        agentSettingsModel = Protect(agentSettingsModel);
        relaySettings = Protect(relaySettings);
        allowedHostsSettingsModel = Protect(allowedHostsSettingsModel);

        // Create a SettingsRoot object with the protected settings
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

        // Serialize the SettingsRoot object to JSON
        var jsonString = System.Text.Json.JsonSerializer.Serialize(settingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions);

        // In this text the secrets appear in encrypted form, and the shared
        // SettingsJsonSerializerOptions are used for serialization.
        return jsonString;
    }
}
