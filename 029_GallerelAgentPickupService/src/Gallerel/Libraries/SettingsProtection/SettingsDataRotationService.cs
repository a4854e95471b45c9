/*
 * Decides whether secret values in the settings file still need protecting, and triggers a re-save
 * of the settings when asked. The check loads the current encryption certificate, reads and parses
 * the settings JSON from the content root, and walks a fixed list of secret fields. The first
 * non-blank value that does not contain the certificate thumbprint makes it report true. The
 * rotation step hands the container's SettingsRoot to ISaveProtectedSettingsService. Each method
 * opens its own DI scope, and the class holds no state between calls apart from the logger and the
 * scope factory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;

using Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.ServiceBus.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.Models;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Providers;

namespace Gallerel.Libraries.SettingsProtection
{
    /// <summary>
    /// The thumbprint substring test is the only sign the check uses to tell a protected value from
    /// a plain one. Any secret field added to the settings model is only checked if a matching
    /// block is added to IsDataRotationNeededAsync.
    /// </summary>
    public class SettingsDataRotationService : IDataRotationService
    {
        /// <summary>
        /// Services are resolved from this factory inside each call rather than through the
        /// constructor. That way scoped services such as the certificate store provider, the host
        /// environment and SettingsRoot are created per call and disposed with the scope.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ILogger<SettingsDataRotationService> _logger;

        /// <summary>
        /// Only stores its two dependencies. Nothing is resolved or read here, so construction
        /// cannot fail on a missing certificate or settings file.
        /// </summary>
        public SettingsDataRotationService(ILogger<SettingsDataRotationService> logger, IServiceScopeFactory serviceScopeFactory)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _logger = logger;
        }

        /// <summary>
        /// Returns false early when there is no certificate or the file deserializes to null.
        /// Otherwise it tests fields in a fixed order: the top-level AiDiagnostics and LogApi
        /// secrets first, then each pipeline collection in turn. It returns true at the first
        /// failing field, with one debug log naming it. So at most one field is reported per call,
        /// and the log never lists every plain value. Exceptions from reading or parsing the file
        /// are not caught here and reach the caller.
        /// </summary>
        public async Task<bool> IsDataRotationNeededAsync(CancellationToken cancellationToken)
        {
            // The scope is disposed when the method returns, including from any of the early
            // returns. Services resolved inside it must not be kept past this block.
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                // The encryption store comes from CertificateStoreProvider, so the thumbprint
                // compared below is whatever that store currently treats as the encryption
                // certificate.
                var encryptionCertificateStore = scope.ServiceProvider.GetRequiredService<CertificateStoreProvider>()
                    .GetEncryptionCertificateStore();

                // A new or renewed certificate has a different thumbprint. Every value holding the
                // old thumbprint then fails the Contains test below and reports rotation as
                // needed.
                var certificate = await encryptionCertificateStore.GetEncryptionCertificateAsync();

                // With no certificate there is nothing to compare against or protect with, so the
                // method reports no rotation needed rather than failing.
                if (certificate is null) return false;

                //Get ThumbPrint
                string thumbPrint = certificate.Thumbprint;

                // Load settings from file
                var hostEnvironment = scope.ServiceProvider.GetRequiredService<IWebHostEnvironment>();
                // The file is read straight from disk under the content root, not from the
                // DI-registered SettingsRoot. The check therefore sees what is stored on disk,
                // even if the in-memory settings differ.
                var settingsFile = Path.Combine(hostEnvironment.ContentRootPath, SettingFileName.Value);
                // A missing file raises FileNotFoundException and is not handled here. A caller
                // that polls this method has to tolerate that exception.
                var json = await File.ReadAllTextAsync(settingsFile);
                // Malformed JSON throws JsonException, while a file containing just the JSON
                // literal null deserializes to null and is caught by the next check.
                var settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(json);
                
                // After this guard settingsRoot is non-null, so the later ?. on settingsRoot
                // itself only guards nested members such as Settings or Logging.
                if (settingsRoot is null) return false;

                //AiDiagnostics.ApiKey
                if (!string.IsNullOrWhiteSpace(settingsRoot?.AiDiagnostics?.ApiKey) && settingsRoot != null && settingsRoot.AiDiagnostics?.ApiKey?.Contains(thumbPrint) == false)
                {
                    // Every check follows the same rule: null, empty or whitespace-only values are
                    // skipped, and anything else must contain the thumbprint as an ordinal,
                    // case-sensitive substring. For example, an ApiKey of "   " is skipped. An
                    // ApiKey holding a raw key without the thumbprint makes this line run and the
                    // method return true.
                    _logger.LogDebug("Data rotation needed for settingsRoot?.AiDiagnostics?.ApiKey");
                    return true;
                }

                //LogAPI.ClientSecret
                if (!string.IsNullOrWhiteSpace(settingsRoot?.Settings?.Logging?.LogApi?.ClientSecret) && settingsRoot != null && settingsRoot.Settings?.Logging?.LogApi?.ClientSecret?.Contains(thumbPrint) == false)
                {
                    _logger.LogDebug("Data rotation needed for settingsRoot?.Settings?.Logging?.LogApi?.ClientSecret");
                    return true;
                }

                // A missing collection is replaced with an empty list, so an absent section counts
                // as nothing to rotate. Within each entry the fields are tested in the order
                // written, and the loop stops at the first match.
                foreach (var activeMqConfiguration in settingsRoot?.Settings?.Logging?.ActiveMQs ?? new List<ActiveMqConfiguration>())
                {
                    //Settings.ActiveMQConfiguration.ConnectionString
                    if (!string.IsNullOrWhiteSpace(activeMqConfiguration.ConnectionString) && activeMqConfiguration.ConnectionString?.Contains(thumbPrint) == false)
                    {
                        // The log text names the collection and field but not the entry index.
                        // With several ActiveMQ entries the log does not say which one triggered
                        // it.
                        _logger.LogDebug("Data rotation needed for activeMQs.ConnectionString");
                        return true;
                    }

                    //Settings.ActiveMqConfiguration.Password
                    if (!string.IsNullOrWhiteSpace(activeMqConfiguration.Password) && activeMqConfiguration.Password?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for activeMQs.Password");
                        return true;
                    }

                    //Settings.ActiveMqConfiguration.ConfigurationDatabaseConnectionString
                    if (!string.IsNullOrWhiteSpace(activeMqConfiguration.ConfigurationDatabaseConnectionString) && activeMqConfiguration.ConfigurationDatabaseConnectionString?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for activeMQs.ConfigurationDatabaseConnectionString");
                        return true;
                    }

                    //Settings.ActiveMqConfiguration.LogAPI?.ClientSecret
                    if (!string.IsNullOrWhiteSpace(activeMqConfiguration.LogAPI?.ClientSecret) && activeMqConfiguration.LogAPI?.ClientSecret?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for activeMQs.LogAPI?.ClientSecret");
                        return true;
                    }
                }

                // AMQP entries are checked on the same four fields as ActiveMQ: connection string,
                // password, configuration database connection string and LogAPI client secret.
                foreach (var amqpConfiguration in settingsRoot?.Settings?.Logging?.Amqps ?? new List<AMQPConfiguration>())
                {
                    //Settings.AMQPConfiguration.ConnectionString
                    if (!string.IsNullOrWhiteSpace(amqpConfiguration.ConnectionString) && amqpConfiguration.ConnectionString?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for amqps.ConnectionString");
                        return true;
                    }

                    //Settings.AMQPConfiguration.Password
                    if (!string.IsNullOrWhiteSpace(amqpConfiguration.Password) && amqpConfiguration.Password?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for amqps.Password");
                        return true;
                    }

                    //Settings.AMQPConfiguration.ConfigurationDatabaseConnectionString
                    if (!string.IsNullOrWhiteSpace(amqpConfiguration.ConfigurationDatabaseConnectionString) && amqpConfiguration.ConfigurationDatabaseConnectionString?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for amqps.ConfigurationDatabaseConnectionString");
                        return true;
                    }

                    //Settings.AMQPConfiguration.LogAPI?.ClientSecret
                    if (!string.IsNullOrWhiteSpace(amqpConfiguration.LogAPI?.ClientSecret) && amqpConfiguration.LogAPI?.ClientSecret?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for amqps.LogAPI?.ClientSecret");
                        return true;
                    }
                }

                // Service Bus entries have no password field. Instead the AppRegistration client
                // secret is checked, and a null AppRegistration simply skips that test.
                foreach (var serviceBusQueueConfiguration in settingsRoot?.Settings?.Logging?.ServiceBusQueues ?? new List<ServiceBusQueueConfiguration>())
                {
                    //Settings.ServiceBusQueueConfiguration.ConnectionString
                    if (!string.IsNullOrWhiteSpace(serviceBusQueueConfiguration.ConnectionString) && serviceBusQueueConfiguration.ConnectionString?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for serviceBusQueues.ConnectionString");
                        return true;
                    }

                    //Settings.ServiceBusQueueConfiguration.ConfigurationDatabaseConnectionString
                    if (!string.IsNullOrWhiteSpace(serviceBusQueueConfiguration.ConfigurationDatabaseConnectionString) && serviceBusQueueConfiguration.ConfigurationDatabaseConnectionString?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for serviceBusQueues.ConfigurationDatabaseConnectionString");
                        return true;
                    }

                    //AppRegistration.ClientSecret
                    if (!string.IsNullOrWhiteSpace(serviceBusQueueConfiguration.AppRegistration?.ClientSecret) && serviceBusQueueConfiguration.AppRegistration?.ClientSecret?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for serviceBusQueues.AppRegistration?.ClientSecret");
                        return true;
                    }

                    //LogAPI.ClientSecret
                    if (!string.IsNullOrWhiteSpace(serviceBusQueueConfiguration.LogAPI?.ClientSecret) && serviceBusQueueConfiguration.LogAPI?.ClientSecret?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for serviceBusQueues.LogAPI?.ClientSecret");
                        return true;
                    }
                }

                // Event Hubs entries carry the most secrets of any collection, six. Two of them
                // belong to the storage side: StorageAccountKey and
                // StorageAppRegistration.ClientSecret.
                foreach (var eventHub in settingsRoot?.Settings?.Logging?.EventHubs ?? new List<EventHubsConfiguration>())
                {
                    //EventHubConnectionString
                    if (!string.IsNullOrWhiteSpace(eventHub.EventHubConnectionString) && eventHub.EventHubConnectionString?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for eventHubs.EventHubConnectionString");
                        return true;
                    }

                    //StorageAccountKey
                    if (!string.IsNullOrWhiteSpace(eventHub.StorageAccountKey) && eventHub.StorageAccountKey?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for eventHubs.StorageAccountKey");
                        return true;
                    }

                    //ConfigurationDatabaseConnectionString
                    if (!string.IsNullOrWhiteSpace(eventHub.ConfigurationDatabaseConnectionString) && eventHub.ConfigurationDatabaseConnectionString?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for eventHubs.ConfigurationDatabaseConnectionString");
                        return true;
                    }

                    //AppRegistration.ClientSecret
                    if (!string.IsNullOrWhiteSpace(eventHub.AppRegistration?.ClientSecret) && eventHub.AppRegistration?.ClientSecret?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for eventHubs.AppRegistration?.ClientSecret");
                        return true;
                    }

                    //StorageAppRegistration.ClientSecret
                    if (!string.IsNullOrWhiteSpace(eventHub.StorageAppRegistration?.ClientSecret) && eventHub.StorageAppRegistration?.ClientSecret?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for eventHubs.StorageAppRegistration?.ClientSecret");
                        return true;
                    }

                    //LogAPI.ClientSecret
                    if (!string.IsNullOrWhiteSpace(eventHub.LogAPI?.ClientSecret) && eventHub.LogAPI?.ClientSecret?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for eventHubs.LogAPI?.ClientSecret");
                        return true;
                    }
                }

                //Files
                foreach (var file in settingsRoot?.Settings?.Logging?.Files ?? new List<FileConfig>())
                {
                    //ConfigurationDatabaseConnectionString
                    if (!string.IsNullOrWhiteSpace(file.ConfigurationDatabaseConnectionString) && file.ConfigurationDatabaseConnectionString?.Contains(thumbPrint) == false)
                    {
                        // File sources have no connection string of their own. Only the
                        // configuration database connection string and the LogAPI client secret
                        // are checked.
                        _logger.LogDebug("Data rotation needed for files.ConfigurationDatabaseConnectionString");
                        return true;
                    }

                    //LogAPI.ClientSecret
                    if (!string.IsNullOrWhiteSpace(file.LogAPI?.ClientSecret) && file.LogAPI?.ClientSecret?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for files.LogAPI?.ClientSecret");
                        return true;
                    }
                }

                // PostgreSQL and SQL Server entries are checked on the same three fields. Their
                // comments share the same DatabaseSyncConfiguration labels.
                foreach (var postgreSQLDatabaseSyncConfiguration in settingsRoot?.Settings?.Logging?.PostgreSqlServers ?? new List<PostgreSqlConfiguration>())
                {
                    //Settings.DatabaseSyncConfiguration.ConnectionString
                    if (!string.IsNullOrWhiteSpace(postgreSQLDatabaseSyncConfiguration.ConnectionString) && postgreSQLDatabaseSyncConfiguration.ConnectionString?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for postgreSqlServers.ConnectionString");
                        return true;
                    }

                    //Settings.DatabaseSyncConfiguration.ConfigurationDatabaseConnectionString
                    if (!string.IsNullOrWhiteSpace(postgreSQLDatabaseSyncConfiguration.ConfigurationDatabaseConnectionString) && postgreSQLDatabaseSyncConfiguration.ConfigurationDatabaseConnectionString?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for postgreSqlServers.ConfigurationDatabaseConnectionString");
                        return true;
                    }

                    //LogAPI.ClientSecret
                    if (!string.IsNullOrWhiteSpace(postgreSQLDatabaseSyncConfiguration.LogAPI?.ClientSecret) && postgreSQLDatabaseSyncConfiguration.LogAPI?.ClientSecret?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for postgreSqlServers.LogAPI?.ClientSecret");
                        return true;
                    }
                }

                // Reached only when no earlier collection reported a plain value, since any true
                // result returns before this point.
                foreach (var sqlServerDatabaseSyncConfiguration in settingsRoot?.Settings?.Logging?.SqlServers ?? new List<SqlServerConfiguration>())
                {
                    //Settings.DatabaseSyncConfiguration.ConnectionString
                    if (!string.IsNullOrWhiteSpace(sqlServerDatabaseSyncConfiguration.ConnectionString) && sqlServerDatabaseSyncConfiguration.ConnectionString?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for sqlServers.ConnectionString");
                        return true;
                    }

                    //Settings.DatabaseSyncConfiguration.ConfigurationDatabaseConnectionString
                    if (!string.IsNullOrWhiteSpace(sqlServerDatabaseSyncConfiguration.ConfigurationDatabaseConnectionString) && sqlServerDatabaseSyncConfiguration.ConfigurationDatabaseConnectionString?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for sqlServers.ConfigurationDatabaseConnectionString");
                        return true;
                    }

                    //LogAPI.ClientSecret
                    if (!string.IsNullOrWhiteSpace(sqlServerDatabaseSyncConfiguration.LogAPI?.ClientSecret) && sqlServerDatabaseSyncConfiguration.LogAPI?.ClientSecret?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for sqlServers.LogAPI?.ClientSecret");
                        return true;
                    }
                }

                // For blob containers it is BlobStorageConnectionString that is checked, not a
                // property named ConnectionString.
                foreach (var blobStorageConfiguration in settingsRoot?.Settings?.Logging?.BlobContainers ?? new List<BlobStorageConfiguration>())
                {
                    //Settings.BlobStorageConfiguration.BlobStorageConnectionString
                    if (!string.IsNullOrWhiteSpace(blobStorageConfiguration.BlobStorageConnectionString) && blobStorageConfiguration.BlobStorageConnectionString?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for blobContainers.BlobStorageConnectionString");
                        return true;
                    }

                    //Settings.BlobStorageConfiguration.ConfigurationDatabaseConnectionString
                    if (!string.IsNullOrWhiteSpace(blobStorageConfiguration.ConfigurationDatabaseConnectionString) && blobStorageConfiguration.ConfigurationDatabaseConnectionString?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for blobContainers.ConfigurationDatabaseConnectionString");
                        return true;
                    }

                    //AppRegistration.ClientSecret
                    if (!string.IsNullOrWhiteSpace(blobStorageConfiguration.AppRegistration?.ClientSecret) && blobStorageConfiguration.AppRegistration?.ClientSecret?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for blobContainers.AppRegistration?.ClientSecret");
                        return true;
                    }

                    //LogAPI.ClientSecret
                    if (!string.IsNullOrWhiteSpace(blobStorageConfiguration.LogAPI?.ClientSecret) && blobStorageConfiguration.LogAPI?.ClientSecret?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for blobContainers.LogAPI?.ClientSecret");
                        return true;
                    }
                }

                //AnypointMQS
                foreach (var anypointMqConfiguration in settingsRoot?.Settings?.Logging?.AnypointMQs ?? new List<AnypointMqConfiguration>())
                {
                    //Settings.AnypointMqConfiguration.Password
                    if (!string.IsNullOrWhiteSpace(anypointMqConfiguration.Password) && anypointMqConfiguration.Password?.Contains(thumbPrint) == false)
                    {
                        // AnypointMQ entries are the last collection checked. If every field here
                        // and above is blank or carries the thumbprint, the method falls through
                        // to return false.
                        _logger.LogDebug("Data rotation needed for anypointMQs.Password");
                        return true;
                    }

                    //Settings.AnypointMqConfiguration.ClientSecret
                    if (!string.IsNullOrWhiteSpace(anypointMqConfiguration.ClientSecret) && anypointMqConfiguration.ClientSecret?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for anypointMQs.ClientSecret");
                        return true;
                    }

                    //Settings.AnypointMqConfiguration.ConfigurationDatabaseConnectionString
                    if (!string.IsNullOrWhiteSpace(anypointMqConfiguration.ConfigurationDatabaseConnectionString) && anypointMqConfiguration.ConfigurationDatabaseConnectionString?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for anypointMQs.ConfigurationDatabaseConnectionString");
                        return true;
                    }

                    //LogAPI.ClientSecret
                    if (!string.IsNullOrWhiteSpace(anypointMqConfiguration.LogAPI?.ClientSecret) && anypointMqConfiguration.LogAPI?.ClientSecret?.Contains(thumbPrint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for anypointMQs.LogAPI?.ClientSecret");
                        return true;
                    }
                }

                //No rotation needed.
                return false;
            }
        }

        /// <summary>
        /// Does not call IsDataRotationNeededAsync itself; whether to rotate is left to the caller.
        /// All saving is delegated to ISaveProtectedSettingsService, and any exception from
        /// resolving services or from SaveAsync propagates to the caller.
        /// </summary>
        public async Task RotateDataAsync(CancellationToken cancellationToken)
        {
            // A fresh scope means the SettingsRoot and save service come from this call's scope.
            // They are disposed after SaveAsync completes, because the await sits inside the using
            // block.
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var saveProtectedSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();

                // The object saved is the SettingsRoot registered in the container, not one parsed
                // from the file. If the two differ, the in-memory values are what reaches
                // SaveAsync.
                var settings = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

                // SaveAsync is awaited before the scope ends, so the scoped services stay alive
                // for the whole save.
                await saveProtectedSettingsService.SaveAsync(settings);
            }
        }
    }
}
