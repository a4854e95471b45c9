/*
 * Encrypts the secrets inside the agent's settings sections and writes all sections out together
 * as one JSON string. The actual write is left to a derived class through PersistAsync. Each
 * single-section SaveAsync overload resolves a SettingsRoot from a new DI scope, replaces that one
 * section, and hands the whole root on, so every save rewrites every section. The root is split
 * back into ten section models. Serialize runs each model through its Protect overload, rebuilds a
 * SettingsRoot from the results and serializes it. Protect edits the models in place and returns
 * them, and it leaves any value starting with PROTECTED_ unchanged.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Agent.FileFolder.Settings.Configurations;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Configuration;
using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Save protected settingsModel to file
/// </summary>
public abstract class SaveProtectedSettingsToFileServiceBase(
    SecretManager secretManager,
    ILogger logger,
    IServiceScopeFactory serviceScopeFactory) : ISaveProtectedSettingsService
{
    /// <summary>
    /// Does the encryption for each Protect overload that changes a value. Its EncryptAsync is
    /// blocked on with GetAwaiter().GetResult(), because Protect and Serialize are synchronous.
    /// </summary>
    private readonly SecretManager _secretManager = secretManager;
    /// <summary>
    /// Protect writes a trace before and after each secret and an error when encryption throws. The
    /// log messages name the setting but never include its value.
    /// </summary>
    private readonly ILogger _logger = logger;
    /// <summary>
    /// Each single-section SaveAsync opens its own scope from this factory to resolve SettingsRoot.
    /// The sections that are not being replaced come from whatever instance that scope returns.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;

    /// <summary>
    /// Returns the model unchanged. Serialize still calls it, so each of the ten sections passes
    /// through a Protect step before serialization.
    /// </summary>
    public SecretManagementModel Protect(SecretManagementModel secretManagementModel)
    {
        return secretManagementModel;
    }

    /// <summary>
    /// Pass-through, like the SecretManagement, Version, Serilog, Relay, AllowedHosts and
    /// UseLazyLoading overloads. Only AiDiagnostics, ConnectionStrings and AgentSettings are
    /// changed by this class.
    /// </summary>
    public EnvironmentSettingsModel Protect(EnvironmentSettingsModel environmentSettingsModel)
    {
        return environmentSettingsModel;
    }

    public VersionSettingsModel Protect(VersionSettingsModel versionSettingsModel)
    {
        return versionSettingsModel;
    }

    public AiDiagnosticsSettingsModel Protect(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
    {
        // Logged before the prefix check, so this trace appears even when the key is skipped.
        _logger.LogTrace("Protecting aiDiagnosticsSettingsModel.ApiKey");

        try
        {
            // With a null model or key the left side is null, and null == false is false. So a null key is
            // not encrypted and lands in the skip branch with the already-protected message.
            // Values starting with PROTECTED_ count as already encrypted and are written
            // unchanged.
            if (aiDiagnosticsSettingsModel?.ApiKey?.StartsWith("PROTECTED_") == false)
            {
                // Replaces the key on the same model object that is returned, so the caller's
                // instance holds the encrypted text afterwards. For example, a key "abc" becomes
                // the EncryptAsync result, while "PROTECTED_abc" stays as it is.
                aiDiagnosticsSettingsModel.ApiKey =
                    _secretManager.EncryptAsync(aiDiagnosticsSettingsModel.ApiKey).GetAwaiter().GetResult();
                _logger.LogTrace("Protected aiDiagnosticsSettingsModel.ApiKey");
            }
            else
            {
                _logger.LogTrace(
                    "Skipping protection of aiDiagnosticsSettingsModel.ApiKey as it is already protected.");
            }
        }
        catch (Exception ex)
        {
            // The failure is logged and rethrown, so the save does not go ahead with the key
            // unencrypted.
            _logger.LogError(ex, $"Failed to protect aiDiagnosticsSettingsModel.ApiKey");
            throw;
        }

        // The same instance that was passed in, whether or not the key was changed.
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

    public UseLazyLoadingSettingsModel Protect(UseLazyLoadingSettingsModel useLazyLoadingSettingsModel)
    {
        return useLazyLoadingSettingsModel;
    }

    /// <summary>
    /// Encrypts each dictionary value that does not start with PROTECTED_ and writes the result
    /// back under the same key. For example, {"Db": "Server=x", "Cache": "PROTECTED_y"} leaves
    /// Cache untouched and replaces Db with its encrypted form. Unlike the other secret overloads,
    /// this one writes no trace entries.
    /// </summary>
    public ConnectionStringsSettingsModel Protect(ConnectionStringsSettingsModel connectionStringsSettingsModel)
    {
        try
        {
            // A null dictionary is skipped, and the model is returned as it came.
            if (connectionStringsSettingsModel.ConnectionStrings is not null)
                foreach ((string key, string _) in connectionStringsSettingsModel.ConnectionStrings)
                {
                    // The try wraps the whole loop, so one exception ends it and is rethrown, and
                    // nothing is saved. A null value is left as it is.
                    if (connectionStringsSettingsModel.ConnectionStrings[key]?.StartsWith("PROTECTED_") == false)
                        connectionStringsSettingsModel.ConnectionStrings[key] =
                            _secretManager.EncryptAsync(connectionStringsSettingsModel.ConnectionStrings[key]).GetAwaiter()
                                .GetResult();
                }
        }
        catch (Exception ex)
        {
            // One error entry covers the whole dictionary and does not name the key that failed.
            // Values encrypted before the failure keep their new text in the dictionary.
            _logger.LogError(ex, $"Failed to protect connectionStringsSettingsModel.ConnectionStrings");
            throw;
        }

        // The dictionary is edited in place, so the returned model and the argument are the same
        // object.
        return connectionStringsSettingsModel;
    }

    /// <summary>
    /// Covers SMB folders and FTP, SSH and NFS locations under Monitoring. A null Monitoring or a
    /// null list is skipped. Each secret has its own try, and a failing value is logged and
    /// rethrown so the save stops.
    /// </summary>
    public AgentSettingsModel Protect(AgentSettingsModel agentSettingsModel)
    {
        // When Monitoring is null, nothing is encrypted and the model is returned unchanged.
        if (agentSettingsModel.Monitoring is not null)
        {
            if (agentSettingsModel.Monitoring.Folders is not null)
            {
                // An SMB folder can carry two independent credentials, Impersonation and
                // NetworkCredential. Either may be null, and each one is handled only when
                // present.
                foreach (SmbFolderConfiguration folder in agentSettingsModel.Monitoring.Folders)
                {
                    if (folder.Impersonation is not null)
                    {
                        _logger.LogTrace("Protecting folders.Impersonation.Password");

                        try
                        {
                            // A null password fails the == false test. It takes the skip branch
                            // and is traced as already protected.
                            if (folder.Impersonation.Password?.StartsWith("PROTECTED_") == false)
                            {
                                folder.Impersonation.Password =
                                    _secretManager.EncryptAsync(folder.Impersonation.Password).GetAwaiter().GetResult();
                                _logger.LogTrace("Protected folders.Impersonation.Password");
                            }
                            else
                            {
                                _logger.LogTrace(
                                    "Skipping protection of folders.Impersonation.Password as it is already protected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, $"Failed to protect folders.Impersonation.Password");
                            throw;
                        }
                    }

                    // Handled after Impersonation. If Impersonation throws, this credential is not
                    // reached for this folder or for any later folder.
                    if (folder.NetworkCredential is not null)
                    {
                        _logger.LogTrace("Protecting folders.NetworkCredential.Password");

                        try
                        {
                            if (folder.NetworkCredential.Password?.StartsWith("PROTECTED_") == false)
                            {
                                folder.NetworkCredential.Password =
                                    _secretManager.EncryptAsync(folder.NetworkCredential.Password).GetAwaiter()
                                        .GetResult();
                                _logger.LogTrace("Protected folders.NetworkCredential.Password");
                            }
                            else
                            {
                                _logger.LogTrace(
                                    "Skipping protection of folders.NetworkCredential.Password as it is already protected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, $"Failed to protect folders.NetworkCredential.Password");
                            throw;
                        }
                    }
                }
            }

            // FTP locations have no nested credential object, so the password is checked directly
            // and no null guard on an inner object is needed.
            if (agentSettingsModel.Monitoring.FtpLocations is not null)
            {
                foreach (FtpLocationConfiguration ftpLocation in agentSettingsModel.Monitoring.FtpLocations)
                {
                    _logger.LogTrace("Protecting ftpLocations.Password");

                    try
                    {
                        // Each FTP location has one password. A failure is logged and rethrown.
                        if (ftpLocation.Password?.StartsWith("PROTECTED_") == false)
                        {
                            ftpLocation.Password =
                                _secretManager.EncryptAsync(ftpLocation.Password).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected ftpLocations.Password");
                        }
                        else
                        {
                            _logger.LogTrace(
                                "Skipping protection of ftpLocations.Password as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, $"Failed to protect ftpLocations.Password");
                        throw;
                    }
                }
            }

            if (agentSettingsModel.Monitoring.SshLocations is not null)
            {
                // Each SSH location has four secrets: Password, PassPhrase, PrivateKey and
                // ProxyPassword. They are processed in that order, each with its own check. A
                // location with Password "PROTECTED_a" and PassPhrase "b" keeps Password unchanged
                // and gets PassPhrase encrypted.
                foreach (SshLocationConfiguration sshLocation in agentSettingsModel.Monitoring.SshLocations)
                {
                    _logger.LogTrace("Protecting sshLocations.Password");

                    try
                    {
                        if (sshLocation.Password?.StartsWith("PROTECTED_") == false)
                        {
                            sshLocation.Password =
                                _secretManager.EncryptAsync(sshLocation.Password).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected sshLocations.Password");
                        }
                        else
                        {
                            _logger.LogTrace(
                                "Skipping protection of sshLocations.Password as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, $"Failed to protect sshLocations.Password");
                        throw;
                    }

                    // Reached only if the password step did not throw. A rethrow there leaves this
                    // and the later secrets of the location unencrypted.
                    _logger.LogTrace("Protecting sshLocations.PassPhrase");

                    try
                    {
                        if (sshLocation.PassPhrase?.StartsWith("PROTECTED_") == false)
                        {
                            sshLocation.PassPhrase =
                                _secretManager.EncryptAsync(sshLocation.PassPhrase).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected sshLocations.PassPhrase");
                        }
                        else
                        {
                            _logger.LogTrace(
                                "Skipping protection of sshLocations.PassPhrase as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, $"Failed to protect sshLocations.PassPhrase");
                        throw;
                    }

                    // The private key text goes through the same prefix test. A key whose text
                    // starts with PROTECTED_ is not encrypted again.
                    _logger.LogTrace("Protecting sshLocations.PrivateKey");

                    try
                    {
                        if (sshLocation.PrivateKey?.StartsWith("PROTECTED_") == false)
                        {
                            sshLocation.PrivateKey =
                                _secretManager.EncryptAsync(sshLocation.PrivateKey).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected sshLocations.PrivateKey");
                        }
                        else
                        {
                            _logger.LogTrace(
                                "Skipping protection of sshLocations.PrivateKey as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, $"Failed to protect sshLocations.PrivateKey");
                        throw;
                    }

                    // This is the last SSH secret. After it, the loop moves to the next location.
                    _logger.LogTrace("Protecting sshLocations.ProxyPassword");

                    try
                    {
                        if (sshLocation.ProxyPassword?.StartsWith("PROTECTED_") == false)
                        {
                            sshLocation.ProxyPassword =
                                _secretManager.EncryptAsync(sshLocation.ProxyPassword).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected sshLocations.ProxyPassword");
                        }
                        else
                        {
                            _logger.LogTrace(
                                "Skipping protection of sshLocations.ProxyPassword as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, $"Failed to protect sshLocations.ProxyPassword");
                        throw;
                    }
                }
            }

            // For NFS locations only the Impersonation password is handled. No NetworkCredential
            // is read here, unlike the SMB folders.
            if (agentSettingsModel.Monitoring.NfsLocations is not null)
                foreach (NfsLocationConfiguration folder in agentSettingsModel.Monitoring.NfsLocations)
                {
                    if (folder.Impersonation is not null)
                    {
                        _logger.LogTrace("Protecting nfsLocations.Impersonation.Password");

                        try
                        {
                            if (folder.Impersonation.Password?.StartsWith("PROTECTED_") == false)
                            {
                                folder.Impersonation.Password =
                                    _secretManager.EncryptAsync(folder.Impersonation.Password).GetAwaiter().GetResult();
                                _logger.LogTrace("Protected nfsLocations.Impersonation.Password");
                            }
                            else
                            {
                                _logger.LogTrace(
                                    "Skipping protection of nfsLocations.Impersonation.Password as it is already protected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, $"Failed to protect nfsLocations.Impersonation.Password");
                            throw;
                        }
                    }
                }
        }

        // The same instance that was passed in, with its nested passwords replaced in place.
        return agentSettingsModel;
    }

    /// <summary>
    /// Copies only the Environment value into the resolved root, not the model object. The Version,
    /// UseLazyLoading, ConnectionStrings and AllowedHosts overloads do the same, while the other
    /// section overloads store the model itself.
    /// </summary>
    public async Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel)
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        SettingsRoot settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        // Overwrites just this section. Every other section of the resolved root is written back
        // as it is.
        settingsRoot.Environment = environmentSettingsModel.Environment;

        // The using declaration keeps the scope alive until this awaited save finishes, because
        // disposal happens at the end of the method.
        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(VersionSettingsModel versionSettingsModel)
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        SettingsRoot settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        settingsRoot.Version = versionSettingsModel.Version;

        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(SecretManagementModel secretManagementModel)
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        SettingsRoot settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        // The model object itself becomes the root's section, so the caller's instance is what
        // gets serialized.
        settingsRoot.SecretManagement = secretManagementModel;

        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        SettingsRoot settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        // Stored by reference. Serialize later encrypts the ApiKey on this same object, so the
        // caller sees the encrypted key afterwards.
        settingsRoot.AiDiagnostics = aiDiagnosticsSettingsModel;

        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(SerilogSettingsModel serilogSettingsModel)
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        SettingsRoot settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        settingsRoot.Serilog = serilogSettingsModel;

        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(UseLazyLoadingSettingsModel useLazyLoadingSettingsModel)
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        SettingsRoot settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        settingsRoot.UseLazyLoading = useLazyLoadingSettingsModel.UseLazyLoading;

        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel)
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        SettingsRoot settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        // The dictionary itself is assigned, and Protect later writes the encrypted values into
        // it.
        settingsRoot.ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;

        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(AgentSettingsModel agentSettingsModel)
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        SettingsRoot settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        // The whole agent model replaces the root's Settings section, including every monitoring
        // location it holds.
        settingsRoot.Settings = agentSettingsModel;

        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(RelaySettings relaySettings)
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        SettingsRoot settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        // Stored as the model object, like the AiDiagnostics and Serilog sections.
        settingsRoot.Relay = relaySettings;

        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        SettingsRoot settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        // Only the AllowedHosts value is carried over from the model.
        settingsRoot.AllowedHosts = allowedHostsSettingsModel.AllowedHosts;

        await SaveAsync(settingsRoot);
    }

    /// <summary>
    /// The root keeps Environment, Version, UseLazyLoading, ConnectionStrings and AllowedHosts as
    /// bare values. These are wrapped in new models here so they fit the ten-argument overload, and
    /// the SettingsRoot constructor unwraps them again.
    /// </summary>
    public async Task SaveAsync(SettingsRoot settingsRoot)
    {
        EnvironmentSettingsModel environmentSettingsModel = new() { Environment = settingsRoot.Environment };
        VersionSettingsModel versionSettingsModel = new() { Version = settingsRoot.Version };
        UseLazyLoadingSettingsModel useLazyLoadingSettingsModel = new() { UseLazyLoading = settingsRoot.UseLazyLoading };
        ConnectionStringsSettingsModel connectionStringsSettingsModel = new()
        { ConnectionStrings = settingsRoot.ConnectionStrings };
        AllowedHostsSettingsModel allowedHostsSettingsModel = new() { AllowedHosts = settingsRoot.AllowedHosts };

        // The other five sections are passed as the root's own objects, so Protect edits those
        // instances directly.
        await SaveAsync(environmentSettingsModel,
            versionSettingsModel,
            settingsRoot.SecretManagement,
            settingsRoot.AiDiagnostics,
            settingsRoot.Serilog,
            useLazyLoadingSettingsModel,
            connectionStringsSettingsModel,
            settingsRoot.Settings,
            settingsRoot.Relay,
            allowedHostsSettingsModel);
    }

    /// <summary>
    /// Serializing and protecting happen before anything is written. If Serialize throws,
    /// PersistAsync is never called and nothing is saved.
    /// </summary>
    public async Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel,
        VersionSettingsModel versionSettingsModel,
        SecretManagementModel secretManagementModel,
        AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
        SerilogSettingsModel serilogSettingsModel,
        UseLazyLoadingSettingsModel useLazyLoadingSettingsModel,
        ConnectionStringsSettingsModel connectionStringsSettingsModel,
        AgentSettingsModel agentSettingsModel, RelaySettings relaySettings,
        AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        string json = Serialize(environmentSettingsModel,
            versionSettingsModel,
            secretManagementModel,
            aiDiagnosticsSettingsModel,
            serilogSettingsModel,
            useLazyLoadingSettingsModel,
            connectionStringsSettingsModel,
            agentSettingsModel,
            relaySettings,
            allowedHostsSettingsModel);

        // Receives JSON whose secrets have already been encrypted or were left because they carry
        // the PROTECTED_ prefix.
        await PersistAsync(json);
    }

    /// <summary>
    /// Public, so callers can get the protected JSON without persisting it. It still changes the
    /// models it is given, because Protect works in place.
    /// </summary>
    public string Serialize(EnvironmentSettingsModel environmentSettingsModel,
        VersionSettingsModel versionSettingsModel,
        SecretManagementModel secretManagementModel,
        AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
        SerilogSettingsModel serilogSettingsModel,
        UseLazyLoadingSettingsModel useLazyLoadingSettingsModel,
        ConnectionStringsSettingsModel connectionStringsSettingsModel,
        AgentSettingsModel agentSettingsModel, RelaySettings relaySettings,
        AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        // Protect runs in this fixed order. If the AgentSettings step throws, the AiDiagnostics
        // key and the connection strings have already been encrypted in memory, but no JSON is
        // produced.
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

        // Rebuilds the root from the protected models, since only the constructor turns the
        // wrapper models back into the root's bare values.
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
            allowedHostsSettingsModel);

        // Uses the shared SettingsJsonSerializerOptions, so property naming and formatting are
        // decided there rather than in this class.
        string json = JsonSerializer.Serialize(settingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions);
        return json;
    }

    /// <summary>
    /// Derived classes decide where and how the finished JSON string is stored. This class only
    /// hands it over once.
    /// </summary>
    protected abstract Task PersistAsync(string protectedSettings);
}
