/*
 * Encrypts and decrypts the secret strings held in a SettingsModel with an ASP.NET Core data
 * protector, and marks each encrypted value with a "PROTECTED_" prefix. Protect and Unprotect walk
 * the same seven collections and the same eleven string properties, change the passed object in
 * place and return that same instance. Each property gets its own try block, so a failure is
 * logged and the other properties are still handled. Only after every collection has been visited
 * does one exception report that something failed. Because the prefix records each value's state,
 * both methods accept a mix of plain and protected values and skip those already in the wanted
 * form.
 */
using System;

using Gallerel.Agent.Core;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;

namespace Gallerel.Agent.PickupService.Core.Models;

/// <summary>
/// A Settings Model Protection Service.
/// </summary>
/// <seealso cref="ISettingsProtectionService{SettingsModel}" />
public class SettingsModelProtectionService : ISettingsProtectionService<SettingsModel>
{
    /// <summary>
    /// Created once in the constructor with a fixed purpose string and shared by Protect and
    /// Unprotect, so a value protected here can only be read back by a protector with the same
    /// purpose and key ring.
    /// </summary>
    private readonly IDataProtector _protector;
    private readonly ILogger<SettingsModelProtectionService> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="SettingsModelProtectionService" /> class.
    /// </summary>
    /// <param name="dataProtectionProvider">The data protection provider.</param>
    /// <param name="logger">The logger.</param>
    public SettingsModelProtectionService(IDataProtectionProvider dataProtectionProvider, ILogger<SettingsModelProtectionService> logger)
    {
        // Internal domain for protector.
        const string internalDomain = "ConfigurationProtectionService";

        // The purpose string is part of the protection, so changing this constant makes every
        // value already stored with the "PROTECTED_" prefix fail to unprotect.
        this._protector = dataProtectionProvider.CreateProtector(internalDomain);
        this._logger = logger;
    }

    /// <summary>
    /// Protects the specified settings.
    /// </summary>
    /// <param name="settings">The settings.</param>
    /// <returns></returns>
    public SettingsModel Protect(SettingsModel settings)
    {
        this._logger.LogInformation("start Protecting settings.");

        // Any caught failure sets this flag instead of throwing at once, so every remaining
        // property is still attempted and logged before the method reports failure.
        var hasFailed = false;

        // The collections are enumerated outside the try blocks, so an exception raised while
        // enumerating one, such as a null collection, leaves the method directly instead of being
        // recorded in hasFailed.
        foreach (var anypointMq in settings.AnypointMQs)
        {
            try
            {
                // The prefix check makes a second call harmless, because a value that is already
                // protected is left alone rather than wrapped twice. A null property makes
                // StartsWith throw, and the catch below records that as a failure.
                if (!anypointMq.Password.StartsWith("PROTECTED_"))
                {
                    // The prefix lets Unprotect tell encrypted values from plain ones: a plain
                    // "secret" is replaced by "PROTECTED_" followed by the protector's payload.
                    anypointMq.Password = $"PROTECTED_{this._protector.Protect(anypointMq.Password)}";
                }
            }
            catch (Exception ex)
            {
                // Properties replaced before this point stay replaced, so when the method throws,
                // the settings object can be left partly protected.
                hasFailed = true;
                this._logger.LogError(ex, "Failed to protect anypointMQs.Password");
            }

            try
            {
                if (!anypointMq.ClientSecret.StartsWith("PROTECTED_"))
                {
                    anypointMq.ClientSecret = $"PROTECTED_{this._protector.Protect(anypointMq.ClientSecret)}";
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                this._logger.LogError(ex, "Failed to protect anypointMQs.ClientSecret");
            }
        }

        // AMQP entries follow the same pattern: skip values that carry the prefix, protect the
        // rest, record any exception and continue with the next property.
        foreach (var amqp in settings.AMQPs)
        {
            try
            {
                if (!amqp.ConnectionString.StartsWith("PROTECTED_"))
                {
                    amqp.ConnectionString = $"PROTECTED_{this._protector.Protect(amqp.ConnectionString)}";
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                this._logger.LogError(ex, "Failed to protect aMQPs.ConnectionString");
            }

            try
            {
                if (!amqp.Password.StartsWith("PROTECTED_"))
                {
                    amqp.Password = $"PROTECTED_{this._protector.Protect(amqp.Password)}";
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                this._logger.LogError(ex, "Failed to protect aMQPs.Password");
            }
        }

        // Blob containers have a single protected property, so one failure here affects only that
        // container's connection string.
        foreach (var blobContainer in settings.BlobContainers)
        {
            try
            {
                if (!blobContainer.BlobStorageConnectionString.StartsWith("PROTECTED_"))
                {
                    blobContainer.BlobStorageConnectionString = $"PROTECTED_{this._protector.Protect(blobContainer.BlobStorageConnectionString)}";
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                this._logger.LogError(ex, "Failed to protect blobContainers.BlobStorageConnectionString");
            }
        }

        // Event hubs carry three protected properties, each in its own try block, so a failure on
        // the connection string does not stop StorageAccountKey or ClientSecret from being
        // protected.
        foreach (var eventHub in settings.EventHubs)
        {
            try
            {
                if (!eventHub.EventHubConnectionString.StartsWith("PROTECTED_"))
                {
                    eventHub.EventHubConnectionString = $"PROTECTED_{this._protector.Protect(eventHub.EventHubConnectionString)}";
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                this._logger.LogError(ex, "Failed to protect eventHubs.EventHubConnectionString");
            }

            try
            {
                if (!eventHub.StorageAccountKey.StartsWith("PROTECTED_"))
                {
                    eventHub.StorageAccountKey = $"PROTECTED_{this._protector.Protect(eventHub.StorageAccountKey)}";
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                this._logger.LogError(ex, "Failed to protect eventHubs.StorageAccountKey");
            }

            try
            {
                if (!eventHub.ClientSecret.StartsWith("PROTECTED_"))
                {
                    eventHub.ClientSecret = $"PROTECTED_{this._protector.Protect(eventHub.ClientSecret)}";
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                this._logger.LogError(ex, "Failed to protect eventHubs.ClientSecret");
            }
        }

        // PostgreSQL, Service Bus queue and SQL Server entries each protect only their connection
        // string, using the same skip, protect and record steps.
        foreach (var postgreSQL in settings.PostgreSQLs)
        {
            try
            {
                if (!postgreSQL.ConnectionString.StartsWith("PROTECTED_"))
                {
                    postgreSQL.ConnectionString = $"PROTECTED_{this._protector.Protect(postgreSQL.ConnectionString)}";
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                this._logger.LogError(ex, "Failed to protect postgreSQLs.ConnectionString");
            }
        }

        foreach (var serviceBusQueue in settings.ServiceBusQueues)
        {
            try
            {
                if (!serviceBusQueue.ConnectionString.StartsWith("PROTECTED_"))
                {
                    serviceBusQueue.ConnectionString = $"PROTECTED_{this._protector.Protect(serviceBusQueue.ConnectionString)}";
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                this._logger.LogError(ex, "Failed to protect serviceBusQueues.ConnectionString");
            }
        }

        foreach (var sqlServer in settings.SqlServers)
        {
            try
            {
                if (!sqlServer.ConnectionString.StartsWith("PROTECTED_"))
                {
                    sqlServer.ConnectionString = $"PROTECTED_{this._protector.Protect(sqlServer.ConnectionString)}";
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                this._logger.LogError(ex, "Failed to protect sqlServers.ConnectionString");
            }
        }

        // Thrown only after all collections are processed, so the caller receives one
        // FailedToProtectException while the individual causes appear only in the log.
        if (hasFailed)
        {
            throw new FailedToProtectException("Failed to protect one or more properties on the settings object.");
        }

        // The instance passed in is returned after being changed in place, so the caller's object
        // and the result are the same.
        return settings;
    }

    /// <summary>
    /// Unprotects the specified settings.
    /// </summary>
    /// <param name="settings">The settings.</param>
    /// <returns></returns>
    public SettingsModel Unprotect(SettingsModel settings)
    {
        this._logger.LogInformation("start unprotecting settings.");

        // As in Protect, failures are only recorded here, so every property is tried before one
        // FailedToUnprotectException is thrown.
        var hasFailed = false;

        foreach (var anypointMq in settings.AnypointMQs)
        {
            try
            {
                // A value without the prefix is treated as plain text and left unchanged, so
                // settings that were never protected pass through this method.
                if (anypointMq.Password.StartsWith("PROTECTED_"))
                {
                    // The range slice drops the ten characters of the prefix before decrypting:
                    // for "PROTECTED_xyz" the protector receives "xyz", and its plain result
                    // replaces the whole stored value.
                    anypointMq.Password = this._protector.Unprotect(anypointMq.Password["PROTECTED_".Length..]);
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                // Only the length goes into the log, never the value, and the null-conditional
                // keeps the log call from throwing when the property itself is null.
                this._logger.LogError(ex, "Failed to unprotect anypointMQs.Password, length: {length}.", anypointMq.Password?.Length);
            }

            try
            {
                if (anypointMq.ClientSecret.StartsWith("PROTECTED_"))
                {
                    anypointMq.ClientSecret = this._protector.Unprotect(anypointMq.ClientSecret["PROTECTED_".Length..]);
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                this._logger.LogError(ex, "Failed to unprotect anypointMQs.ClientSecret, length: {length}.", anypointMq.ClientSecret?.Length);
            }
        }

        // The connection string and the password are handled independently, so one that fails to
        // unprotect does not stop the other from being tried.
        foreach (var amqp in settings.AMQPs)
        {
            try
            {
                if (amqp.ConnectionString.StartsWith("PROTECTED_"))
                {
                    amqp.ConnectionString = this._protector.Unprotect(amqp.ConnectionString["PROTECTED_".Length..]);
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                this._logger.LogError(ex, "Failed to unprotect aMQPs.ConnectionString, length: {length}.", amqp.ConnectionString?.Length);
            }

            try
            {
                if (amqp.Password.StartsWith("PROTECTED_"))
                {
                    amqp.Password = this._protector.Unprotect(amqp.Password["PROTECTED_".Length..]);
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                this._logger.LogError(ex, "Failed to unprotect aMQPs.Password, length: {length}.", amqp.Password?.Length);
            }
        }

        foreach (var blobContainer in settings.BlobContainers)
        {
            try
            {
                if (blobContainer.BlobStorageConnectionString.StartsWith("PROTECTED_"))
                {
                    blobContainer.BlobStorageConnectionString = this._protector.Unprotect(blobContainer.BlobStorageConnectionString["PROTECTED_".Length..]);
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                this._logger.LogError(ex, "Failed to unprotect blobContainers.BlobStorageConnectionString, length: {length}.", blobContainer.BlobStorageConnectionString?.Length);
            }
        }

        // Each of the three event hub secrets is unprotected on its own, so one bad payload leaves
        // the other two decrypted.
        foreach (var eventHub in settings.EventHubs)
        {
            try
            {
                if (eventHub.EventHubConnectionString.StartsWith("PROTECTED_"))
                {
                    eventHub.EventHubConnectionString = this._protector.Unprotect(eventHub.EventHubConnectionString["PROTECTED_".Length..]);
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                this._logger.LogError(ex, "Failed to unprotect eventHubs.EventHubConnectionString, length: {length}.", eventHub.EventHubConnectionString?.Length);
            }

            try
            {
                if (eventHub.StorageAccountKey.StartsWith("PROTECTED_"))
                {
                    eventHub.StorageAccountKey = this._protector.Unprotect(eventHub.StorageAccountKey["PROTECTED_".Length..]);
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                this._logger.LogError(ex, "Failed to unprotect eventHubs.StorageAccountKey, length: {length}.", eventHub.StorageAccountKey?.Length);
            }

            try
            {
                if (eventHub.ClientSecret.StartsWith("PROTECTED_"))
                {
                    eventHub.ClientSecret = this._protector.Unprotect(eventHub.ClientSecret["PROTECTED_".Length..]);
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                this._logger.LogError(ex, "Failed to unprotect eventHubs.ClientSecret, length: {length}.", eventHub.ClientSecret?.Length);
            }
        }

        // Collections with a single connection string follow the same check, slice, unprotect and
        // record steps as above.
        foreach (var postgreSQL in settings.PostgreSQLs)
        {
            try
            {
                if (postgreSQL.ConnectionString.StartsWith("PROTECTED_"))
                {
                    postgreSQL.ConnectionString = this._protector.Unprotect(postgreSQL.ConnectionString["PROTECTED_".Length..]);
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                this._logger.LogError(ex, "Failed to unprotect postgreSQLs.ConnectionString, length: {length}.", postgreSQL.ConnectionString?.Length);
            }
        }

        foreach (var serviceBusQueue in settings.ServiceBusQueues)
        {
            try
            {
                if (serviceBusQueue.ConnectionString.StartsWith("PROTECTED_"))
                {
                    serviceBusQueue.ConnectionString = this._protector.Unprotect(serviceBusQueue.ConnectionString["PROTECTED_".Length..]);
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                this._logger.LogError(ex, "Failed to unprotect serviceBusQueues.ConnectionString, length: {length}.", serviceBusQueue.ConnectionString?.Length);
            }
        }

        foreach (var sqlServer in settings.SqlServers)
        {
            try
            {
                if (sqlServer.ConnectionString.StartsWith("PROTECTED_"))
                {
                    sqlServer.ConnectionString = this._protector.Unprotect(sqlServer.ConnectionString["PROTECTED_".Length..]);
                }
            }
            catch (Exception ex)
            {
                hasFailed = true;
                this._logger.LogError(ex, "Failed to unprotect sqlServers.ConnectionString, length: {length}.", sqlServer.ConnectionString?.Length);
            }
        }

        // The protector throws when a payload was altered or was protected with a different key
        // ring or purpose; every such failure ends here as one FailedToUnprotectException after
        // all properties have been tried.
        if (hasFailed)
        {
            throw new FailedToUnprotectException("Failed to unprotect one or more properties on the settings object.");
        }

        // On success, every property that carried the prefix now holds the decrypted text in the
        // same object that was passed in.
        return settings;
    }
}
