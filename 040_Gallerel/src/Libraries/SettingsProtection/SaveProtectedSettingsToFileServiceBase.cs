/*
 * Encrypts secret settings values and writes the whole settings tree as a JSON string through a
 * persistence step that each subclass supplies. Each single-section SaveAsync resolves a
 * SettingsRoot from a new DI scope, puts the given section into it, and passes the root to
 * SaveAsync(SettingsRoot). That method unpacks the root into seven section models for the
 * seven-model SaveAsync. Serialize runs every section through its Protect overload, rebuilds a
 * SettingsRoot and serializes it, and the resulting string goes to PersistAsync. Only the
 * authentication client secret and the connection string values are encrypted; the other Protect
 * overloads return their input unchanged.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.LogApiCore.SettingModels;

using System.Diagnostics.CodeAnalysis;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Base class for saving protected settings to file, providing encryption of sensitive configuration values before persisting.
/// </summary>
public abstract class SaveProtectedSettingsToFileServiceBase(SecretManager secretManager, ILogger logger, IServiceScopeFactory serviceScopeFactory) : ISaveProtectedSettingsService
{
    /// <summary>
    /// The secret manager does all encryption, and the scope factory gives each single-section save
    /// its own scope, which is disposed when that save returns.
    /// </summary>
    readonly SecretManager _secretManager = secretManager;
    readonly ILogger _logger = logger;
    readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;

    /// <summary>
    /// Receives the complete JSON document after protection has already run; the derived class
    /// decides where it is written.
    /// </summary>
    protected abstract Task PersistAsync(string protectedSettings);

    /// <summary>
    /// The secret management section is written exactly as given, with nothing encrypted.
    /// </summary>
    public SecretManagementModel Protect(SecretManagementModel secretManagementModel)
    {
        return secretManagementModel;
    }

    /// <summary>
    /// Encrypts the client secret in place on the passed model and returns that same instance, so
    /// any other holder of the model also sees the encrypted value.
    /// </summary>
    public AuthenticationSettingsModel Protect(AuthenticationSettingsModel authenticationSettingsModel)
    {
        _logger.LogTrace("Protecting authenticationSettingsModel.ClientSecret");

        // Values starting with PROTECTED_ count as already encrypted and are left alone, so saving
        // the same settings again does not encrypt them twice. A null model or secret makes the
        // test null rather than false, so it is not encrypted and takes the else branch.
        try
        {
            // Encrypt clientSecret if it is not already protected.
            if (authenticationSettingsModel?.ClientSecret?.StartsWith("PROTECTED_") == false)
            {
                // Blocking on the task keeps Protect synchronous, and GetAwaiter().GetResult()
                // rethrows the original exception instead of wrapping it in an AggregateException.
                authenticationSettingsModel.ClientSecret = _secretManager.EncryptAsync(authenticationSettingsModel.ClientSecret).GetAwaiter().GetResult();
                _logger.LogTrace("Protected authenticationSettingsModel.ClientSecret");
            }
            else
            {
                // This branch is also reached when the model or its ClientSecret is null, even
                // though the message says the value is already protected.
                _logger.LogTrace(
                    $"Skipping protection of {nameof(authenticationSettingsModel)}.{nameof(authenticationSettingsModel.ClientSecret)} as it is already protected.");
            }
        }
        catch (Exception ex)
        {
            // Rethrown, so the save stops and nothing is written.
            _logger.LogError(ex, $"Failed to protect {nameof(authenticationSettingsModel)}.{nameof(authenticationSettingsModel.ClientSecret)}");
            throw;
        }

        // A null model comes back as null.
        return authenticationSettingsModel;
    }

    /// <summary>
    /// Service endpoints pass through unencrypted.
    /// </summary>
    public ServicesSettingsModel Protect(ServicesSettingsModel servicesSettingsModel)
    {
        return servicesSettingsModel;
    }

    /// <summary>
    /// Allowed hosts pass through unencrypted.
    /// </summary>
    public AllowedHostsSettingsModel Protect(AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        return allowedHostsSettingsModel;
    }

    /// <summary>
    /// A null model throws when ConnectionStrings is read inside the try, so that error is logged
    /// and rethrown like an encryption failure.
    /// </summary>
    public ConnectionStringsSettingsModel Protect(ConnectionStringsSettingsModel connectionStringsSettingsModel)
    {
        try
        {
            // Protect connection strings if they are not already protected.
            if (connectionStringsSettingsModel.ConnectionStrings != null)
            {
                // Only values without the prefix are replaced, under the same key. For example,
                // {"Db": "Server=x", "Cache": "PROTECTED_abc"} leaves Cache unchanged and stores
                // the encrypted form of "Server=x" under Db.
                foreach (var item in connectionStringsSettingsModel.ConnectionStrings)
                {
                    // A null value is left as it is.
                    if (connectionStringsSettingsModel.ConnectionStrings[item.Key]?.StartsWith("PROTECTED_") == false)
                    {
                        // item.Value is the same value that was checked through the indexer just
                        // above.
                        connectionStringsSettingsModel.ConnectionStrings[item.Key] = _secretManager.EncryptAsync(item.Value).GetAwaiter().GetResult();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // If one entry fails, entries encrypted earlier in the loop stay encrypted in the
            // dictionary, and the exception still stops the save.
            _logger.LogError(ex, $"Failed to protect {nameof(connectionStringsSettingsModel)}.{nameof(connectionStringsSettingsModel.ConnectionStrings)}");
            throw;
        }

        return connectionStringsSettingsModel;
    }

    /// <summary>
    /// Logging settings pass through unencrypted.
    /// </summary>
    public LoggingSettingsModel Protect(LoggingSettingsModel loggingSettingsModel)
    {
        return loggingSettingsModel;
    }

    /// <summary>
    /// The valid audience passes through unencrypted.
    /// </summary>
    public ValidAudienceSettingsModel Protect(ValidAudienceSettingsModel validAudienceSettingsModel)
    {
        return validAudienceSettingsModel;
    }

    public async Task SaveAsync(SecretManagementModel secretManagementModel)
    {
        // Get current settings
        using var scope = _serviceScopeFactory.CreateScope();
        // Every section other than the one being saved comes from whatever SettingsRoot the
        // container supplies for this scope.
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        // Update the secretManagementModel in the loaded settingsRoot
        settingsRoot.SecretManagement = secretManagementModel;
        // Goes through the full-root path, so the whole document is serialized and persisted
        // again, not just this section.
        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(AuthenticationSettingsModel authenticationSettingsModel)
    {
        // Get current settings
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        // Update the authenticationSettingsModel in the loaded settingsRoot
        settingsRoot.Authentication = authenticationSettingsModel;
        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel)
    {
        // Get current settings
        using var scope = _serviceScopeFactory.CreateScope();
        // Only the dictionary is copied onto the root, and the wrapper model itself is not kept.
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        // Update the connectionStrings in the loaded settingsRoot
        settingsRoot.ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;
        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(ValidAudienceSettingsModel validAudienceSettingsModel)
    {
        // Get current settings
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        // Update the validAudience in the loaded settingsRoot
        settingsRoot.ValidAudience = validAudienceSettingsModel.ValidAudience;
        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(ServicesSettingsModel servicesSettingsModel)
    {
        // Get current settings
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        // Update the services in the loaded settingsRoot
        settingsRoot.Services = servicesSettingsModel.Services;
        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(LoggingSettingsModel loggingSettingsModel)
    {
        // Get current settings
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        // Update the loggingSettingsModel in the loaded settingsRoot
        settingsRoot.Logging = loggingSettingsModel;
        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        // Get current settings
        using var scope = _serviceScopeFactory.CreateScope();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        // Update the allowedHosts in the loaded settingsRoot
        settingsRoot.AllowedHosts = allowedHostsSettingsModel.AllowedHosts;
        await SaveAsync(settingsRoot);
    }

    public async Task SaveAsync(SettingsRoot settingsRoot)
    {
        // The four plain root values are wrapped in models because Protect and Serialize take
        // models. The dictionaries are shared rather than copied, so encryption also changes
        // settingsRoot.ConnectionStrings.
        var connectionStringsSettingsModel = new ConnectionStringsSettingsModel() { ConnectionStrings = settingsRoot.ConnectionStrings };
        var validAudienceSettingsModel = new ValidAudienceSettingsModel() { ValidAudience = settingsRoot.ValidAudience };
        var servicesSettingsModel = new ServicesSettingsModel() { Services = settingsRoot.Services };
        var allowedHostsSettingsModel = new AllowedHostsSettingsModel() { AllowedHosts = settingsRoot.AllowedHosts };

        await SaveAsync(
            settingsRoot.SecretManagement,
            settingsRoot.Authentication,
            connectionStringsSettingsModel,
            validAudienceSettingsModel,
            servicesSettingsModel,
            settingsRoot.Logging,
            allowedHostsSettingsModel);
    }

    /// <summary>
    /// Serialization, including encryption, finishes before PersistAsync runs, so any exception
    /// from Protect means nothing is persisted.
    /// </summary>
    public async Task SaveAsync(SecretManagementModel secretManagementModel, AuthenticationSettingsModel authenticationSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel,
        ValidAudienceSettingsModel validAudienceSettingsModel, ServicesSettingsModel servicesSettingsModel, LoggingSettingsModel loggingSettingsModel,
        AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        var protectedSettings = Serialize(
            secretManagementModel,
            authenticationSettingsModel,
            connectionStringsSettingsModel,
            validAudienceSettingsModel,
            servicesSettingsModel,
            loggingSettingsModel,
            allowedHostsSettingsModel);

        await PersistAsync(protectedSettings);
    }

    /// <summary>
    /// Secret values are encrypted before the root is built, so plain secrets never reach the JSON
    /// string.
    /// </summary>
    [SuppressMessage("ReSharper", "SuggestBaseTypeForParameter")]
    public string Serialize(SecretManagementModel secretManagementModel, AuthenticationSettingsModel authenticationSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel,
        ValidAudienceSettingsModel validAudienceSettingsModel, ServicesSettingsModel servicesSettingsModel, LoggingSettingsModel loggingSettingsModel, AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        secretManagementModel = Protect(secretManagementModel);
        authenticationSettingsModel = Protect(authenticationSettingsModel);
        connectionStringsSettingsModel = Protect(connectionStringsSettingsModel);
        validAudienceSettingsModel = Protect(validAudienceSettingsModel);
        servicesSettingsModel = Protect(servicesSettingsModel);
        loggingSettingsModel = Protect(loggingSettingsModel);
        allowedHostsSettingsModel = Protect(allowedHostsSettingsModel);

        // The constructor reads ValidAudience, Services and AllowedHosts from their wrappers, so a
        // null wrapper throws here. A null connection strings wrapper has already failed in
        // Protect.
        var settingsRoot = new SettingsRoot(secretManagementModel, authenticationSettingsModel, connectionStringsSettingsModel, validAudienceSettingsModel, servicesSettingsModel, loggingSettingsModel,
            allowedHostsSettingsModel);

        // Uses the shared serializer options, so every save produces JSON in the same format.
        var settings = System.Text.Json.JsonSerializer.Serialize(settingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions);
        return settings;
    }
}
