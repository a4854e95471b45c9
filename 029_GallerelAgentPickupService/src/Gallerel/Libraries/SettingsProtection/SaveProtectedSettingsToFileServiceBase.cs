/*
 * Saves the agent's full settings document with its secrets encrypted. Each single-section
 * SaveAsync overload resolves SettingsRoot from a new service scope, replaces one section on it
 * and calls SaveAsync(SettingsRoot), which splits the root into eight section models and passes
 * them to the eight-argument SaveAsync. That overload calls Serialize, which runs every model
 * through a matching Protect overload, builds a new SettingsRoot from the results, turns it into
 * JSON and hands the string to the derived class's PersistAsync. Only the AI diagnostics API key
 * and the agent's logging-target secrets are encrypted, and they are changed in place on the
 * caller's objects. Values that are null or already start with PROTECTED_ are left alone, and any
 * encryption failure stops the save before PersistAsync runs.
 */
using System.Text.Json;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Abstract base class for saving protected settings to a persistent storage.
/// Implements the common workflow of encrypting sensitive settings and serializing to JSON,
/// while delegating the actual persistence mechanism to derived classes.
/// </summary>
public abstract class SaveProtectedSettingsToFileServiceBase : ISaveProtectedSettingsService
{
    /// <summary>
    /// Encrypts sensitive settings.
    /// </summary>
    private readonly SecretManager _secretManager;
    /// <summary>
    /// Every field gets a trace line before and after it is encrypted. Failures go to LogError with
    /// the exception and are rethrown.
    /// </summary>
    private readonly ILogger _logger;
    /// <summary>
    /// Each single-section SaveAsync overload opens a fresh scope from this to resolve
    /// SettingsRoot. The scope is declared with using, so it is disposed only when that overload
    /// returns, after the nested save and PersistAsync have finished.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;

    /// <summary>
    /// Persists the encrypted settings to persistent storage.
    /// </summary>
    /// <param name="protectedSettings">JSON string containing encrypted settings</param>
    protected abstract Task PersistAsync(string protectedSettings);

    /// <summary>
    /// Returns the SecretManagementModel unchanged; none of its values are encrypted.
    /// </summary>
    /// <param name="secretManagementModel">Settings model to protect</param>
    /// <returns>The same model instance</returns>
    public SecretManagementModel Protect(SecretManagementModel secretManagementModel)
    {
        // Nothing is read from the model, so a null secretManagementModel comes back as null and
        // reaches the SettingsRoot built in Serialize without an error here.
        return secretManagementModel;
    }

    /// <summary>
    /// This is one of six overloads that return their argument untouched. With the two encrypting
    /// overloads, they let Serialize pass each of its eight sections through Protect in the same
    /// way. Here the model is the wrapper that SaveAsync(SettingsRoot) creates around the plain
    /// Environment value.
    /// </summary>
    public EnvironmentSettingsModel Protect(EnvironmentSettingsModel environmentSettingsModel) => environmentSettingsModel;

    /// <summary>
    /// The model is returned as given, so the Version value reaches the JSON unchanged. As with
    /// Environment, the instance is a wrapper built in SaveAsync(SettingsRoot).
    /// </summary>
    public VersionSettingsModel Protect(VersionSettingsModel versionSettingsModel) => versionSettingsModel;

    /// <summary>
    /// Encrypts only ApiKey, in place. Any exception is logged and rethrown; a null model or key
    /// is left as it is.
    /// </summary>
    public AiDiagnosticsSettingsModel Protect(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
    {
        // Encrypt API key
        _logger.LogTrace("Protecting aiDiagnosticsSettingsModel.ApiKey");
        // A null aiDiagnosticsSettingsModel is skipped like a null key and returned as null.
        try
        {
            // The expression groups as (!(model?.ApiKey?.StartsWith(...))) ?? false: the lifted !
            // keeps a null as null, and ?? turns that null into false. Worked cases: "abc" gives
            // true and is encrypted, and "PROTECTED_abc" gives false and is skipped. An empty
            // string gives true and is encrypted, while a null key or null model gives false and
            // takes the skip branch. StartsWith(string) is case-sensitive, so "protected_abc" is
            // encrypted.
            if (!aiDiagnosticsSettingsModel?.ApiKey?.StartsWith("PROTECTED_") ?? false)
            {
                // Protect is synchronous, so GetAwaiter().GetResult() waits on EncryptAsync and
                // blocks the calling thread. A failed task rethrows its own exception rather than
                // an AggregateException, and that exception is what the catch logs. The ! only
                // quiets the nullable warning, since this branch runs only for a non-null key. A
                // later save skips the result only if it starts with PROTECTED_; otherwise the
                // next save encrypts it again.
                aiDiagnosticsSettingsModel.ApiKey = _secretManager.EncryptAsync(aiDiagnosticsSettingsModel.ApiKey!).GetAwaiter().GetResult();
                _logger.LogTrace("Protected aiDiagnosticsSettingsModel.ApiKey");
            }
            else
            {
                // This branch runs for a key that already starts with PROTECTED_ and equally for a
                // null key or a null model, so the trace line alone does not show which case held.
                _logger.LogTrace("Skipping protection of aiDiagnosticsSettingsModel.ApiKey as it is already protected.");
            }
        }
        catch (Exception ex)
        {
            // A failure is logged and rethrown, so the save does not go ahead with the key
            // unencrypted.
            _logger.LogError(ex, "Failed to protect aiDiagnosticsSettingsModel.ApiKey");
            // throw; keeps the original stack trace. Serialize protects this model before the
            // agent settings, so a throw here leaves every logging-target secret unencrypted and
            // no JSON is produced.
            throw;
        }
        // The same reference comes back, now holding the ciphertext. Serialize assigns it to its
        // local, and any other holder of this object also sees the change, such as a SettingsRoot
        // whose AiDiagnostics points to it.
        return aiDiagnosticsSettingsModel;
    }

    /// <summary>
    /// The model is returned as it came, since no Serilog value is encrypted.
    /// </summary>
    public SerilogSettingsModel Protect(SerilogSettingsModel serilogSettingsModel) => serilogSettingsModel;

    /// <summary>
    /// Relay settings pass through unencrypted, so whatever they hold is written to the JSON as
    /// given.
    /// </summary>
    public RelaySettings Protect(RelaySettings relaySettings) => relaySettings;

    /// <summary>
    /// The argument is the wrapper that SaveAsync(SettingsRoot) makes around the plain AllowedHosts
    /// value, and it comes back untouched.
    /// </summary>
    public AllowedHostsSettingsModel Protect(AllowedHostsSettingsModel allowedHostsSettingsModel) => allowedHostsSettingsModel;

    /// <summary>
    /// Encrypts the secrets of the agent-wide LogApi and of every logging target, in place on the
    /// given objects. Each field has its own try, and a failed field is logged and rethrown. A
    /// null Logging, a null list or an empty list leaves that part alone. agentSettingsModel and
    /// the list entries must not be null, because the Logging check and the checks on nested
    /// registrations run outside the try blocks.
    /// </summary>
    public AgentSettingsModel Protect(AgentSettingsModel agentSettingsModel)
    {
        // Encrypt sensitive settings
        if (agentSettingsModel.Logging is not null)
        {
            // The agent-wide LogApi is handled before any target list. A null LogApi is skipped
            // without any trace line.
            if (agentSettingsModel.Logging.LogApi is not null)
            {
                // Encrypt LogApi client secret
                _logger.LogTrace("Protecting agentSettingsModel.Logging.LogApi.ClientSecret");
                // The try covers both the prefix test and the encryption, so a throwing
                // EncryptAsync is logged and rethrown.
                try
                {
                    // The test has the same three outcomes as the API key test: a plain value is
                    // encrypted, a PROTECTED_ value is skipped, and a null value takes the skip
                    // branch and stays null.
                    if (!agentSettingsModel.Logging.LogApi.ClientSecret?.StartsWith("PROTECTED_") ?? false)
                    {
                        // The ciphertext is written onto the LogApi object reached through the
                        // model, so the caller's object changes rather than a copy. The assignment
                        // happens only after EncryptAsync returns, so a failed call leaves the
                        // plain value in place.
                        agentSettingsModel.Logging.LogApi.ClientSecret =
                            _secretManager.EncryptAsync(agentSettingsModel.Logging.LogApi.ClientSecret!).GetAwaiter().GetResult();
                        _logger.LogTrace("Protected agentSettingsModel.Logging.LogApi.ClientSecret");
                    }
                    else
                    {
                        _logger.LogTrace("Skipping protection of agentSettingsModel.Logging.LogApi.ClientSecret as it is already protected.");
                    }
                }
                catch (Exception ex)
                {
                    // LogError receives the exception, so its stack trace reaches the log. The
                    // message text names the field without its value, plain or encrypted.
                    _logger.LogError(ex, "Failed to protect agentSettingsModel.Logging.LogApi.ClientSecret");
                    throw;
                }
            }

            // A null list is skipped and an empty list runs no iterations. Each entry is finished
            // before the next one starts: connection string, password, configuration database
            // connection string, then its LogAPI secret.
            if (agentSettingsModel.Logging.ActiveMQs is not null)
            {
                // Properties are set through the loop variable, which compiles only because the
                // entries are reference types. The list itself is never added to or removed from,
                // so the enumeration is not disturbed.
                foreach (var activeMQs in agentSettingsModel.Logging.ActiveMQs)
                {
                    // The first read of the entry happens inside the try below. A null entry
                    // therefore throws NullReferenceException there, is logged as a
                    // ConnectionString failure and is rethrown.
                    _logger.LogTrace("Protecting activeMQs.ConnectionString");
                    try
                    {
                        // ConnectionString, Password and ConfigurationDatabaseConnectionString
                        // each have their own try. The error log therefore names the exact field
                        // that failed, and a failure in one stops the fields after it.
                        if (!activeMQs.ConnectionString?.StartsWith("PROTECTED_") ?? false)
                        {
                            // If EncryptAsync throws, this assignment never happens and the entry
                            // keeps its plain connection string. Nothing rolls back earlier work,
                            // so earlier entries in the list and the agent-wide LogApi secret stay
                            // encrypted.
                            activeMQs.ConnectionString = _secretManager.EncryptAsync(activeMQs.ConnectionString!).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected activeMQs.ConnectionString");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of activeMQs.ConnectionString as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // After this rethrow, the remaining fields of this entry, the later
                        // entries and every later list are left as they were, so the caller holds
                        // a partly encrypted model. A retry skips any value that now starts with
                        // PROTECTED_.
                        _logger.LogError(ex, "Failed to protect activeMQs.ConnectionString");
                        throw;
                    }

                    _logger.LogTrace("Protecting activeMQs.Password");
                    try
                    {
                        if (!activeMQs.Password?.StartsWith("PROTECTED_") ?? false)
                        {
                            // Password is tested on its own. A connection string that already
                            // carries PROTECTED_ does not stop a plain password in the same entry
                            // from being encrypted, and the reverse also holds.
                            activeMQs.Password = _secretManager.EncryptAsync(activeMQs.Password!).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected activeMQs.Password");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of activeMQs.Password as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect activeMQs.Password");
                        throw;
                    }

                    _logger.LogTrace("Protecting activeMQs.ConfigurationDatabaseConnectionString");
                    try
                    {
                        // Each of the nine target types carries a
                        // ConfigurationDatabaseConnectionString, and every one goes through the
                        // same prefix test and blocking encryption.
                        if (!activeMQs.ConfigurationDatabaseConnectionString?.StartsWith("PROTECTED_") ?? false)
                        {
                            activeMQs.ConfigurationDatabaseConnectionString =
                                _secretManager.EncryptAsync(activeMQs.ConfigurationDatabaseConnectionString!).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected activeMQs.ConfigurationDatabaseConnectionString");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of activeMQs.ConfigurationDatabaseConnectionString as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect activeMQs.ConfigurationDatabaseConnectionString");
                        throw;
                    }

                    // A null LogAPI is skipped silently, whereas a present LogAPI with a null
                    // ClientSecret logs the skip message. In both cases nothing is changed.
                    if (activeMQs.LogAPI is not null)
                    {
                        // Encrypt LogApi client secret
                        _logger.LogTrace("Protecting activeMQs.LogAPI.ClientSecret");
                        try
                        {
                            // Each LogAPI object is tested and encrypted on its own. Two targets
                            // holding the same plain secret each get their own EncryptAsync call
                            // and each store its result.
                            if (!activeMQs.LogAPI.ClientSecret?.StartsWith("PROTECTED_") ?? false)
                            {
                                activeMQs.LogAPI.ClientSecret =
                                    _secretManager.EncryptAsync(activeMQs.LogAPI.ClientSecret!).GetAwaiter().GetResult();
                                _logger.LogTrace("Protected activeMQs.LogAPI.ClientSecret");
                            }
                            else
                            {
                                _logger.LogTrace("Skipping protection of activeMQs.LogAPI.ClientSecret as it is already protected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to protect activeMQs.LogAPI.ClientSecret");
                            throw;
                        }
                    }
                }
            }

            // Amqps entries carry the same four secrets as ActiveMQs entries and are handled in
            // the same order under the same rules.
            if (agentSettingsModel.Logging.Amqps is not null)
            {
                foreach (var amqps in agentSettingsModel.Logging.Amqps)
                {
                    _logger.LogTrace("Protecting amqps.ConnectionString");
                    try
                    {
                        if (!amqps.ConnectionString?.StartsWith("PROTECTED_") ?? false)
                        {
                            amqps.ConnectionString = _secretManager.EncryptAsync(amqps.ConnectionString!).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected amqps.ConnectionString");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of amqps.ConnectionString as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect amqps.ConnectionString");
                        throw;
                    }

                    _logger.LogTrace("Protecting amqps.Password");
                    try
                    {
                        if (!amqps.Password?.StartsWith("PROTECTED_") ?? false)
                        {
                            amqps.Password = _secretManager.EncryptAsync(amqps.Password!).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected amqps.Password");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of amqps.Password as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect amqps.Password");
                        throw;
                    }

                    _logger.LogTrace("Protecting amqps.ConfigurationDatabaseConnectionString");
                    try
                    {
                        if (!amqps.ConfigurationDatabaseConnectionString?.StartsWith("PROTECTED_") ?? false)
                        {
                            amqps.ConfigurationDatabaseConnectionString =
                                _secretManager.EncryptAsync(amqps.ConfigurationDatabaseConnectionString!).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected amqps.ConfigurationDatabaseConnectionString");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of amqps.ConfigurationDatabaseConnectionString as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect amqps.ConfigurationDatabaseConnectionString");
                        throw;
                    }

                    if (amqps.LogAPI is not null)
                    {
                        // Encrypt LogApi client secret
                        _logger.LogTrace("Protecting amqps.LogAPI.ClientSecret");
                        try
                        {
                            if (!amqps.LogAPI.ClientSecret?.StartsWith("PROTECTED_") ?? false)
                            {
                                amqps.LogAPI.ClientSecret =
                                    _secretManager.EncryptAsync(amqps.LogAPI.ClientSecret!).GetAwaiter().GetResult();
                                _logger.LogTrace("Protected amqps.LogAPI.ClientSecret");
                            }
                            else
                            {
                                _logger.LogTrace("Skipping protection of amqps.LogAPI.ClientSecret as it is already protected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to protect amqps.LogAPI.ClientSecret");
                            throw;
                        }
                    }
                }
            }

            // Service Bus entries have no Password. Their secrets are the connection string, the
            // configuration database connection string, the AppRegistration client secret and the
            // LogAPI client secret, encrypted in that order.
            if (agentSettingsModel.Logging.ServiceBusQueues is not null)
            {
                foreach (var serviceBusQueues in agentSettingsModel.Logging.ServiceBusQueues)
                {
                    _logger.LogTrace("Protecting serviceBusQueues.ConnectionString");
                    try
                    {
                        if (!serviceBusQueues.ConnectionString?.StartsWith("PROTECTED_") ?? false)
                        {
                            serviceBusQueues.ConnectionString = _secretManager.EncryptAsync(serviceBusQueues.ConnectionString!).GetAwaiter()
                                .GetResult();
                            _logger.LogTrace("Protected serviceBusQueues.ConnectionString");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of serviceBusQueues.ConnectionString as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect serviceBusQueues.ConnectionString");
                        throw;
                    }

                    _logger.LogTrace("Protecting serviceBusQueues.ConfigurationDatabaseConnectionString");
                    try
                    {
                        if (!serviceBusQueues.ConfigurationDatabaseConnectionString?.StartsWith("PROTECTED_") ?? false)
                        {
                            serviceBusQueues.ConfigurationDatabaseConnectionString =
                                _secretManager.EncryptAsync(serviceBusQueues.ConfigurationDatabaseConnectionString!).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected serviceBusQueues.ConfigurationDatabaseConnectionString");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of serviceBusQueues.ConfigurationDatabaseConnectionString as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect serviceBusQueues.ConfigurationDatabaseConnectionString");
                        throw;
                    }

                    // AppRegistration is optional; when it is null, only the LogAPI check below
                    // remains for this entry.
                    if (serviceBusQueues.AppRegistration is not null)
                    {
                        _logger.LogTrace("Protecting serviceBusQueues.AppRegistration.ClientSecret");
                        try
                        {
                            if (!serviceBusQueues.AppRegistration.ClientSecret?.StartsWith("PROTECTED_") ?? false)
                            {
                                serviceBusQueues.AppRegistration.ClientSecret =
                                    _secretManager.EncryptAsync(serviceBusQueues.AppRegistration.ClientSecret!).GetAwaiter().GetResult();
                                _logger.LogTrace("Protected serviceBusQueues.AppRegistration.ClientSecret");
                            }
                            else
                            {
                                _logger.LogTrace("Skipping protection of serviceBusQueues.AppRegistration.ClientSecret as it is already protected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Each catch logs and rethrows rather than swallowing the exception.
                            // Serialize and every SaveAsync above it therefore see the same
                            // exception, and PersistAsync is never reached.
                            _logger.LogError(ex, "Failed to protect serviceBusQueues.AppRegistration.ClientSecret");
                            throw;
                        }
                    }

                    // The LogAPI secret is handled apart from the AppRegistration secret.
                    if (serviceBusQueues.LogAPI is not null)
                    {
                        // Encrypt LogApi client secret
                        _logger.LogTrace("Protecting serviceBusQueues.LogAPI.ClientSecret");
                        try
                        {
                            if (!serviceBusQueues.LogAPI.ClientSecret?.StartsWith("PROTECTED_") ?? false)
                            {
                                serviceBusQueues.LogAPI.ClientSecret =
                                    _secretManager.EncryptAsync(serviceBusQueues.LogAPI.ClientSecret!).GetAwaiter().GetResult();
                                _logger.LogTrace("Protected serviceBusQueues.LogAPI.ClientSecret");
                            }
                            else
                            {
                                _logger.LogTrace("Skipping protection of serviceBusQueues.LogAPI.ClientSecret as it is already protected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to protect serviceBusQueues.LogAPI.ClientSecret");
                            throw;
                        }
                    }
                }
            }

            // EventHubs entries hold six secrets, the most of any target. Three are strings on the
            // entry, and the other three are the client secrets of AppRegistration,
            // StorageAppRegistration and LogAPI, each behind its own null check.
            if (agentSettingsModel.Logging.EventHubs is not null)
            {
                foreach (var eventHubs in agentSettingsModel.Logging.EventHubs)
                {
                    _logger.LogTrace("Protecting eventHubs.EventHubConnectionString");
                    try
                    {
                        if (!eventHubs.EventHubConnectionString?.StartsWith("PROTECTED_") ?? false)
                        {
                            eventHubs.EventHubConnectionString = _secretManager.EncryptAsync(eventHubs.EventHubConnectionString!).GetAwaiter()
                                .GetResult();
                            _logger.LogTrace("Protected eventHubs.EventHubConnectionString");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of eventHubs.EventHubConnectionString as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect eventHubs.EventHubConnectionString");
                        throw;
                    }

                    _logger.LogTrace("Protecting eventHubs.StorageAccountKey");
                    try
                    {
                        // StorageAccountKey is a key rather than a connection string, but it goes
                        // through the same prefix test and blocking encryption.
                        if (!eventHubs.StorageAccountKey?.StartsWith("PROTECTED_") ?? false)
                        {
                            eventHubs.StorageAccountKey = _secretManager.EncryptAsync(eventHubs.StorageAccountKey!).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected eventHubs.StorageAccountKey");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of eventHubs.StorageAccountKey as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect eventHubs.StorageAccountKey");
                        throw;
                    }

                    _logger.LogTrace("Protecting eventHubs.ConfigurationDatabaseConnectionString");
                    try
                    {
                        if (!eventHubs.ConfigurationDatabaseConnectionString?.StartsWith("PROTECTED_") ?? false)
                        {
                            eventHubs.ConfigurationDatabaseConnectionString =
                                _secretManager.EncryptAsync(eventHubs.ConfigurationDatabaseConnectionString!).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected eventHubs.ConfigurationDatabaseConnectionString");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of eventHubs.ConfigurationDatabaseConnectionString as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect eventHubs.ConfigurationDatabaseConnectionString");
                        throw;
                    }

                    if (eventHubs.AppRegistration is not null)
                    {
                        _logger.LogTrace("Protecting eventHubs.AppRegistration.ClientSecret");
                        try
                        {
                            if (!eventHubs.AppRegistration.ClientSecret?.StartsWith("PROTECTED_") ?? false)
                            {
                                eventHubs.AppRegistration.ClientSecret =
                                    _secretManager.EncryptAsync(eventHubs.AppRegistration.ClientSecret!).GetAwaiter().GetResult();
                                _logger.LogTrace("Protected eventHubs.AppRegistration.ClientSecret");
                            }
                            else
                            {
                                _logger.LogTrace("Skipping protection of eventHubs.AppRegistration.ClientSecret as it is already protected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to protect eventHubs.AppRegistration.ClientSecret");
                            throw;
                        }
                    }

                    // StorageAppRegistration is checked separately from AppRegistration. An entry
                    // may have either, both or neither, and only the ones present are encrypted.
                    if (eventHubs.StorageAppRegistration is not null)
                    {
                        _logger.LogTrace("Protecting eventHubs.StorageAppRegistration.ClientSecret");
                        try
                        {
                            if (!eventHubs.StorageAppRegistration.ClientSecret?.StartsWith("PROTECTED_") ?? false)
                            {
                                eventHubs.StorageAppRegistration.ClientSecret =
                                    _secretManager.EncryptAsync(eventHubs.StorageAppRegistration.ClientSecret!).GetAwaiter().GetResult();
                                _logger.LogTrace("Protected eventHubs.StorageAppRegistration.ClientSecret");
                            }
                            else
                            {
                                _logger.LogTrace("Skipping protection of eventHubs.StorageAppRegistration.ClientSecret as it is already protected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to protect eventHubs.StorageAppRegistration.ClientSecret");
                            throw;
                        }
                    }

                    if (eventHubs.LogAPI is not null)
                    {
                        // Encrypt LogApi client secret
                        _logger.LogTrace("Protecting eventHubs.LogAPI.ClientSecret");
                        try
                        {
                            if (!eventHubs.LogAPI.ClientSecret?.StartsWith("PROTECTED_") ?? false)
                            {
                                eventHubs.LogAPI.ClientSecret =
                                    _secretManager.EncryptAsync(eventHubs.LogAPI.ClientSecret!).GetAwaiter().GetResult();
                                _logger.LogTrace("Protected eventHubs.LogAPI.ClientSecret");
                            }
                            else
                            {
                                _logger.LogTrace("Skipping protection of eventHubs.LogAPI.ClientSecret as it is already protected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to protect eventHubs.LogAPI.ClientSecret");
                            throw;
                        }
                    }
                }
            }

            // File targets carry only two secrets: the configuration database connection string
            // and the LogAPI client secret. An entry with both null produces only skip traces.
            if (agentSettingsModel.Logging.Files is not null)
            {
                foreach (var file in agentSettingsModel.Logging.Files)
                {
                    _logger.LogTrace("Protecting files.ConfigurationDatabaseConnectionString");
                    try
                    {
                        if (!file.ConfigurationDatabaseConnectionString?.StartsWith("PROTECTED_") ?? false)
                        {
                            file.ConfigurationDatabaseConnectionString =
                                _secretManager.EncryptAsync(file.ConfigurationDatabaseConnectionString!).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected files.ConfigurationDatabaseConnectionString");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of files.ConfigurationDatabaseConnectionString as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect files.ConfigurationDatabaseConnectionString");
                        throw;
                    }

                    if (file.LogAPI is not null)
                    {
                        // Encrypt LogApi client secret
                        _logger.LogTrace("Protecting files.LogAPI.ClientSecret");
                        try
                        {
                            if (!file.LogAPI.ClientSecret?.StartsWith("PROTECTED_") ?? false)
                            {
                                file.LogAPI.ClientSecret =
                                    _secretManager.EncryptAsync(file.LogAPI.ClientSecret!).GetAwaiter().GetResult();
                                _logger.LogTrace("Protected files.LogAPI.ClientSecret");
                            }
                            else
                            {
                                _logger.LogTrace("Skipping protection of files.LogAPI.ClientSecret as it is already protected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to protect files.LogAPI.ClientSecret");
                            throw;
                        }
                    }
                }
            }

            // PostgreSQL entries carry three secrets: the connection string, the configuration
            // database connection string and the LogAPI client secret.
            if (agentSettingsModel.Logging.PostgreSqlServers is not null)
            {
                foreach (var postgreSqlServers in agentSettingsModel.Logging.PostgreSqlServers)
                {
                    _logger.LogTrace("Protecting postgreSqlServers.ConnectionString");
                    try
                    {
                        if (!postgreSqlServers.ConnectionString?.StartsWith("PROTECTED_") ?? false)
                        {
                            postgreSqlServers.ConnectionString =
                                _secretManager.EncryptAsync(postgreSqlServers.ConnectionString!).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected postgreSqlServers.ConnectionString");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of postgreSqlServers.ConnectionString as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect postgreSqlServers.ConnectionString");
                        throw;
                    }

                    _logger.LogTrace("Protecting postgreSqlServers.ConfigurationDatabaseConnectionString");
                    try
                    {
                        if (!postgreSqlServers.ConfigurationDatabaseConnectionString?.StartsWith("PROTECTED_") ?? false)
                        {
                            postgreSqlServers.ConfigurationDatabaseConnectionString =
                                _secretManager.EncryptAsync(postgreSqlServers.ConfigurationDatabaseConnectionString!).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected postgreSqlServers.ConfigurationDatabaseConnectionString");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of postgreSqlServers.ConfigurationDatabaseConnectionString as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect postgreSqlServers.ConfigurationDatabaseConnectionString");
                        throw;
                    }

                    if (postgreSqlServers.LogAPI is not null)
                    {
                        // Encrypt LogApi client secret
                        _logger.LogTrace("Protecting postgreSqlServers.LogAPI.ClientSecret");
                        try
                        {
                            if (!postgreSqlServers.LogAPI.ClientSecret?.StartsWith("PROTECTED_") ?? false)
                            {
                                postgreSqlServers.LogAPI.ClientSecret =
                                    _secretManager.EncryptAsync(postgreSqlServers.LogAPI.ClientSecret!).GetAwaiter().GetResult();
                                _logger.LogTrace("Protected postgreSqlServers.LogAPI.ClientSecret");
                            }
                            else
                            {
                                _logger.LogTrace("Skipping protection of postgreSqlServers.LogAPI.ClientSecret as it is already protected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to protect postgreSqlServers.LogAPI.ClientSecret");
                            throw;
                        }
                    }
                }
            }

            // SQL Server entries are handled exactly like the PostgreSQL entries above, with the
            // same three secrets in the same order.
            if (agentSettingsModel.Logging.SqlServers is not null)
            {
                foreach (var sqlServers in agentSettingsModel.Logging.SqlServers)
                {
                    _logger.LogTrace("Protecting sqlServers.ConnectionString");
                    try
                    {
                        if (!sqlServers.ConnectionString?.StartsWith("PROTECTED_") ?? false)
                        {
                            sqlServers.ConnectionString =
                                _secretManager.EncryptAsync(sqlServers.ConnectionString!).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected sqlServers.ConnectionString");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of sqlServers.ConnectionString as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect sqlServers.ConnectionString");
                        throw;
                    }

                    _logger.LogTrace("Protecting sqlServers.ConfigurationDatabaseConnectionString");
                    try
                    {
                        if (!sqlServers.ConfigurationDatabaseConnectionString?.StartsWith("PROTECTED_") ?? false)
                        {
                            sqlServers.ConfigurationDatabaseConnectionString =
                                _secretManager.EncryptAsync(sqlServers.ConfigurationDatabaseConnectionString!).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected sqlServers.ConfigurationDatabaseConnectionString");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of sqlServers.ConfigurationDatabaseConnectionString as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect sqlServers.ConfigurationDatabaseConnectionString");
                        throw;
                    }

                    if (sqlServers.LogAPI is not null)
                    {
                        // Encrypt LogApi client secret
                        _logger.LogTrace("Protecting sqlServers.LogAPI.ClientSecret");
                        try
                        {
                            if (!sqlServers.LogAPI.ClientSecret?.StartsWith("PROTECTED_") ?? false)
                            {
                                sqlServers.LogAPI.ClientSecret =
                                    _secretManager.EncryptAsync(sqlServers.LogAPI.ClientSecret!).GetAwaiter().GetResult();
                                _logger.LogTrace("Protected sqlServers.LogAPI.ClientSecret");
                            }
                            else
                            {
                                _logger.LogTrace("Skipping protection of sqlServers.LogAPI.ClientSecret as it is already protected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to protect sqlServers.LogAPI.ClientSecret");
                            throw;
                        }
                    }
                }
            }

            // Blob container entries carry four secrets: the storage connection string, the
            // configuration database connection string, and the client secrets of the optional
            // AppRegistration and LogAPI.
            if (agentSettingsModel.Logging.BlobContainers is not null)
            {
                foreach (var blobContainers in agentSettingsModel.Logging.BlobContainers)
                {
                    _logger.LogTrace("Protecting blobContainers.BlobStorageConnectionString");
                    try
                    {
                        if (!blobContainers.BlobStorageConnectionString?.StartsWith("PROTECTED_") ?? false)
                        {
                            blobContainers.BlobStorageConnectionString =
                                _secretManager.EncryptAsync(blobContainers.BlobStorageConnectionString!).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected blobContainers.BlobStorageConnectionString");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of blobContainers.BlobStorageConnectionString as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect blobContainers.BlobStorageConnectionString");
                        throw;
                    }

                    _logger.LogTrace("Protecting blobContainers.ConfigurationDatabaseConnectionString");
                    try
                    {
                        if (!blobContainers.ConfigurationDatabaseConnectionString?.StartsWith("PROTECTED_") ?? false)
                        {
                            blobContainers.ConfigurationDatabaseConnectionString =
                                _secretManager.EncryptAsync(blobContainers.ConfigurationDatabaseConnectionString!).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected blobContainers.ConfigurationDatabaseConnectionString");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of blobContainers.ConfigurationDatabaseConnectionString as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect blobContainers.ConfigurationDatabaseConnectionString");
                        throw;
                    }

                    if (blobContainers.AppRegistration is not null)
                    {
                        _logger.LogTrace("Protecting blobContainers.AppRegistration.ClientSecret");
                        try
                        {
                            if (!blobContainers.AppRegistration.ClientSecret?.StartsWith("PROTECTED_") ?? false)
                            {
                                blobContainers.AppRegistration.ClientSecret =
                                    _secretManager.EncryptAsync(blobContainers.AppRegistration.ClientSecret!).GetAwaiter().GetResult();
                                _logger.LogTrace("Protected blobContainers.AppRegistration.ClientSecret");
                            }
                            else
                            {
                                _logger.LogTrace("Skipping protection of blobContainers.AppRegistration.ClientSecret as it is already protected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to protect blobContainers.AppRegistration.ClientSecret");
                            throw;
                        }
                    }

                    if (blobContainers.LogAPI is not null)
                    {
                        // Encrypt LogApi client secret
                        _logger.LogTrace("Protecting blobContainers.LogAPI.ClientSecret");
                        try
                        {
                            if (!blobContainers.LogAPI.ClientSecret?.StartsWith("PROTECTED_") ?? false)
                            {
                                blobContainers.LogAPI.ClientSecret =
                                    _secretManager.EncryptAsync(blobContainers.LogAPI.ClientSecret!).GetAwaiter().GetResult();
                                _logger.LogTrace("Protected blobContainers.LogAPI.ClientSecret");
                            }
                            else
                            {
                                _logger.LogTrace("Skipping protection of blobContainers.LogAPI.ClientSecret as it is already protected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to protect blobContainers.LogAPI.ClientSecret");
                            throw;
                        }
                    }
                }
            }

            // Anypoint MQ entries have no connection string of their own. Their secrets are
            // Password and ClientSecret on the entry, the configuration database connection string
            // and the LogAPI client secret. This is the last list, so reaching its end means every
            // target secret has been tested.
            if (agentSettingsModel.Logging.AnypointMQs is not null)
            {
                foreach (var anypointMQs in agentSettingsModel.Logging.AnypointMQs)
                {
                    _logger.LogTrace("Protecting anypointMQs.Password");
                    try
                    {
                        if (!anypointMQs.Password?.StartsWith("PROTECTED_") ?? false)
                        {
                            anypointMQs.Password = _secretManager.EncryptAsync(anypointMQs.Password!).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected anypointMQs.Password");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of anypointMQs.Password as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect anypointMQs.Password");
                        throw;
                    }

                    _logger.LogTrace("Protecting anypointMQs.ClientSecret");
                    try
                    {
                        // This ClientSecret sits directly on the entry rather than on a nested
                        // registration, so no null check on a parent object comes before the try.
                        if (!anypointMQs.ClientSecret?.StartsWith("PROTECTED_") ?? false)
                        {
                            anypointMQs.ClientSecret = _secretManager.EncryptAsync(anypointMQs.ClientSecret!).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected anypointMQs.ClientSecret");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of anypointMQs.ClientSecret as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect anypointMQs.ClientSecret");
                        throw;
                    }

                    _logger.LogTrace("Protecting anypointMQs.ConfigurationDatabaseConnectionString");
                    try
                    {
                        if (!anypointMQs.ConfigurationDatabaseConnectionString?.StartsWith("PROTECTED_") ?? false)
                        {
                            anypointMQs.ConfigurationDatabaseConnectionString =
                                _secretManager.EncryptAsync(anypointMQs.ConfigurationDatabaseConnectionString!).GetAwaiter().GetResult();
                            _logger.LogTrace("Protected anypointMQs.ConfigurationDatabaseConnectionString");
                        }
                        else
                        {
                            _logger.LogTrace("Skipping protection of anypointMQs.ConfigurationDatabaseConnectionString as it is already protected.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect anypointMQs.ConfigurationDatabaseConnectionString");
                        throw;
                    }

                    if (anypointMQs.LogAPI is not null)
                    {
                        // Encrypt LogApi client secret
                        _logger.LogTrace("Protecting anypointMQs.LogAPI.ClientSecret");
                        try
                        {
                            if (!anypointMQs.LogAPI.ClientSecret?.StartsWith("PROTECTED_") ?? false)
                            {
                                anypointMQs.LogAPI.ClientSecret =
                                    _secretManager.EncryptAsync(anypointMQs.LogAPI.ClientSecret!).GetAwaiter().GetResult();
                                _logger.LogTrace("Protected anypointMQs.LogAPI.ClientSecret");
                            }
                            else
                            {
                                _logger.LogTrace("Skipping protection of anypointMQs.LogAPI.ClientSecret as it is already protected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to protect anypointMQs.LogAPI.ClientSecret");
                            throw;
                        }
                    }
                }
            }
        }

        // When Logging is null, the model comes back untouched. Otherwise it is the same
        // reference, with every plain secret it reaches replaced by ciphertext.
        return agentSettingsModel;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SaveProtectedSettingsToFileServiceBase"/> class.
    /// </summary>
    /// <param name="secretManager">Manager for encrypting sensitive settings</param>
    /// <param name="logger">Logger instance</param>
    /// <param name="serviceScopeFactory">Service scope factory</param>
    protected SaveProtectedSettingsToFileServiceBase(SecretManager secretManager, ILogger logger, IServiceScopeFactory serviceScopeFactory)
    {
        // The dependencies are stored without checks. A null secretManager shows up only when a
        // value needs encrypting, inside a try, where it is logged and rethrown. A null logger
        // fails at the first trace call, and a null factory fails at the first single-section
        // SaveAsync.
        _secretManager = secretManager;
        _logger = logger;
        _serviceScopeFactory = serviceScopeFactory;
    }


    /// <summary>
    /// Saves environment settings by updating the Environment property in the configuration.
    /// </summary>
    /// <param name="environmentSettingsModel">Environment settings to save</param>
    public async Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel)
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        // GetRequiredService throws InvalidOperationException when no SettingsRoot is registered,
        // so the save stops before any section is changed or any secret is encrypted.
        SettingsRoot settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        // Only Environment is replaced, and the other sections are written back from whatever this
        // root already holds. Saving one section therefore rewrites the whole JSON document.
        settingsRoot.Environment = environmentSettingsModel.Environment;
        // The using declaration keeps the scope open until this method ends, which is after this
        // awaited save and its PersistAsync have completed. The resolved root is therefore never
        // used after disposal.
        await SaveAsync(settingsRoot);
    }

    /// <summary>
    /// Saves version settings by updating the Version property in the configuration.
    /// </summary>
    /// <param name="versionSettingsModel">Version settings to save</param>
    public async Task SaveAsync(VersionSettingsModel versionSettingsModel)
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        SettingsRoot settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        // Only the Version string is copied, and the passed model is not kept.
        // SaveAsync(SettingsRoot) builds a new wrapper from this value.
        settingsRoot.Version = versionSettingsModel.Version;
        await SaveAsync(settingsRoot);
    }

    /// <summary>
    /// Saves SecretManagement settings by updating the property in the configuration.
    /// </summary>
    /// <param name="secretManagementModel">SecretManagement settings to save</param>
    public async Task SaveAsync(SecretManagementModel secretManagementModel)
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        SettingsRoot settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        // The model reference itself is stored. Its Protect overload changes nothing, so its
        // values reach the JSON as given.
        settingsRoot.SecretManagement = secretManagementModel;
        await SaveAsync(settingsRoot);
    }

    /// <summary>
    /// Saves AI diagnostics settings.
    /// </summary>
    public async Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        SettingsRoot settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        // The reference is stored, and Serialize later encrypts its ApiKey in place. After this
        // call, the caller's model and this root both hold the ciphertext. A null model is
        // accepted and passes through Protect as null.
        settingsRoot.AiDiagnostics = aiDiagnosticsSettingsModel;
        // The awaited save covers every section of the root, not only AI diagnostics.
        await SaveAsync(settingsRoot);
    }

    /// <summary>
    /// Saves Serilog settings by updating the Serilog property in the configuration.
    /// </summary>
    /// <param name="serilogSettingsModel">Serilog settings to save</param>
    public async Task SaveAsync(SerilogSettingsModel serilogSettingsModel)
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        SettingsRoot settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        // The Serilog model is stored by reference and serialized unchanged.
        settingsRoot.Serilog = serilogSettingsModel;
        await SaveAsync(settingsRoot);
    }

    /// <summary>
    /// Saves settings by updating the Settings property in the configuration.
    /// </summary>
    /// <param name="agentSettingsModel">Settings to save</param>
    public async Task SaveAsync(AgentSettingsModel agentSettingsModel)
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        SettingsRoot settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        // Storing the reference means the encryption in Protect(AgentSettingsModel) also changes
        // the caller's nested logging objects, so reading them after the save yields ciphertext.
        // Passing null fails with NullReferenceException when Protect reads Logging, outside any
        // try, so that failure is not logged there.
        settingsRoot.Settings = agentSettingsModel;
        await SaveAsync(settingsRoot);
    }

    /// <summary>
    /// Saves relay settings by updating the Relay property in the configuration.
    /// </summary>
    /// <param name="relaySettings">Relay settings to save</param>
    public async Task SaveAsync(RelaySettings relaySettings)
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        SettingsRoot settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        // The relay settings are stored by reference and serialized unchanged, like the other
        // pass-through sections.
        settingsRoot.Relay = relaySettings;
        await SaveAsync(settingsRoot);
    }

    /// <summary>
    /// Saves allowed hosts settings by updating the AllowedHosts property in the configuration.
    /// </summary>
    /// <param name="allowedHostsSettingsModel">Allowed hosts settings to save</param>
    public async Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        SettingsRoot settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();
        // Only the AllowedHosts value is copied. SaveAsync(SettingsRoot) wraps it again in a new
        // model before serialization.
        settingsRoot.AllowedHosts = allowedHostsSettingsModel.AllowedHosts;
        await SaveAsync(settingsRoot);
    }

    /// <summary>
    /// Saves settings root by updating all the properties in the configuration.
    /// </summary>
    public async Task SaveAsync(SettingsRoot settingsRoot)
    {
        // Environment, Version and AllowedHosts are plain values on the root, so they are wrapped
        // in new models here to fit the model parameters of the full SaveAsync. The other five
        // sections are already models and pass through by reference. A null settingsRoot throws
        // here.
        EnvironmentSettingsModel environmentSettingsModel = new() { Environment = settingsRoot.Environment };
        VersionSettingsModel versionSettingsModel = new() { Version = settingsRoot.Version };
        AllowedHostsSettingsModel allowedHostsSettingsModel = new() { AllowedHosts = settingsRoot.AllowedHosts };

        // Serialize runs before PersistAsync and encrypts in place. settingsRoot.AiDiagnostics and
        // the objects under settingsRoot.Settings therefore hold ciphertext once the call returns,
        // and they still do if PersistAsync then throws.
        await SaveAsync(
            environmentSettingsModel,
            versionSettingsModel,
            settingsRoot.SecretManagement,
            settingsRoot.AiDiagnostics,
            settingsRoot.Serilog,
            settingsRoot.Settings,
            settingsRoot.Relay,
            allowedHostsSettingsModel
        );
    }

    /// <summary>
    /// Serializes all settings, encrypts sensitive values, and persists to storage.
    /// This is the primary method for saving configuration.
    /// </summary>
    /// <param name="environmentSettingsModel">Environment settings</param>
    /// <param name="versionSettingsModel">Version settings</param>
    /// <param name="secretManagementModel">Secret management configuration</param>
    /// <param name="aiDiagnosticsSettingsModel">AI diagnostics configuration</param>
    /// <param name="serilogSettingsModel">Serilog logging configuration</param>
    /// <param name="agentSettingsModel">Agent settings</param>
    /// <param name="relaySettings">Relay settings</param>
    /// <param name="allowedHostsSettingsModel">Allowed hosts configuration</param>
    public async Task SaveAsync(
        EnvironmentSettingsModel environmentSettingsModel,
        VersionSettingsModel versionSettingsModel,
        SecretManagementModel secretManagementModel,
        AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
        SerilogSettingsModel serilogSettingsModel,
        AgentSettingsModel agentSettingsModel,
        RelaySettings relaySettings,
        AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        // Serialize and encrypt
        string protectedSettings = Serialize(
            environmentSettingsModel,
            versionSettingsModel,
            secretManagementModel,
            aiDiagnosticsSettingsModel,
            serilogSettingsModel,
            agentSettingsModel,
            relaySettings,
            allowedHostsSettingsModel);

        // Persist to storage
        await PersistAsync(protectedSettings);
    }

    /// <summary>
    /// Serializes and encrypts settings to JSON without persisting.
    /// </summary>
    /// <returns>JSON string with encrypted sensitive settings</returns>
    public string Serialize(
        EnvironmentSettingsModel environmentSettingsModel,
        VersionSettingsModel versionSettingsModel,
        SecretManagementModel secretManagementModel,
        AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
        SerilogSettingsModel serilogSettingsModel,
        AgentSettingsModel agentSettingsModel,
        RelaySettings relaySettings,
        AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        // Encrypt sensitive settings
        environmentSettingsModel = Protect(environmentSettingsModel);
        // Every result is assigned back to its local, and for all eight overloads that result is
        // the argument itself. The assignments therefore change no reference; only the two
        // encrypting overloads change contents.
        versionSettingsModel = Protect(versionSettingsModel);
        secretManagementModel = Protect(secretManagementModel);
        // This step runs before the agent settings, so a failure here leaves every logging-target
        // secret plain. A failure in the agent settings, by contrast, comes after this key is
        // already encrypted.
        aiDiagnosticsSettingsModel = Protect(aiDiagnosticsSettingsModel);
        serilogSettingsModel = Protect(serilogSettingsModel);
        // Target secrets are encrypted here. A field that fails to encrypt throws, so no JSON is
        // made.
        agentSettingsModel = Protect(agentSettingsModel);
        // Relay and allowed hosts pass through, so once the agent settings step returns, no later
        // Protect call can fail on encryption.
        relaySettings = Protect(relaySettings);
        allowedHostsSettingsModel = Protect(allowedHostsSettingsModel);

        // Build encrypted settings root
        SettingsRoot protectedSettingsRoot = new(
            environmentSettingsModel,
            versionSettingsModel,
            secretManagementModel,
            aiDiagnosticsSettingsModel,
            serilogSettingsModel,
            agentSettingsModel,
            relaySettings,
            allowedHostsSettingsModel);

        // Serialize to JSON
        string protectedSettingsJson = JsonSerializer.Serialize(protectedSettingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions);
        // SaveAsync hands this string to PersistAsync. Because Serialize is public, a caller can
        // get the JSON without storing it, but the input models are still encrypted in place as a
        // side effect.
        return protectedSettingsJson;
    }
}
