/*
 * Reads the Logic Apps diagnostic logs from the Event Hubs of the enabled subscriptions into the
 * agent database. Every run it starts an EventProcessorClient for each enabled Event Hub that has
 * none yet (one per GetProcessorKey, checkpoints in its blob container) and stops those no longer in
 * the settings; SourceHolder learns for each key whether its processor started. Each event's body,
 * a JSON object with the "records" array, is stored GZip-compressed through WorkflowRunRecords_Insert
 * and checkpointed; ToWorkflowRunsBackgroundService turns the stored records into workflow runs.
 */
using System.Collections.Concurrent;
using System.Net;

using Azure.Identity;
using Azure.Messaging.EventHubs;
using Azure.Messaging.EventHubs.Consumer;
using Azure.Messaging.EventHubs.Processor;
using Azure.Storage.Blobs;

using Microsoft.Extensions.Options;

using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Services;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;
using Gallerel.Agent.Core;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices;

public class EventHubBackgroundService(IServiceScopeFactory scopeFactory,
    ILogger<EventHubBackgroundService> logger,
    IOptionsMonitor<SettingsModel> optionsMonitor,
    ICompressionService compressionService,
    SourceHolder sourceHolder) : AgentBackgroundService<SettingsModel>(logger, optionsMonitor, true)
{
    private readonly IServiceScopeFactory _scopeFactory = scopeFactory;
    private readonly ICompressionService _compressionService = compressionService;
    private readonly SourceHolder _sourceHolder = sourceHolder;

    /// <summary>
    /// The running processors by their settings' processor key.
    /// </summary>
    private readonly ConcurrentDictionary<string, EventProcessorClient> _processors = new();

    protected override async Task DoWorkAsync(SettingsModel settings, CancellationToken stoppingToken)
    {
        var eventHubs = settings.Subscriptions.Where(s => s.Enabled)
            .SelectMany(s => s.EventHubs.Where(eh => eh.Enabled).Select(eh => (Subscription: s, EventHub: eh)))
            .GroupBy(x => x.EventHub.GetProcessorKey())
            .ToDictionary(g => g.Key, g => g.First());

        foreach (var key in _processors.Keys.Except(eventHubs.Keys).ToList())
        {
            if (_processors.TryRemove(key, out var processor))
            {
                await StopAsync(processor);
            }
        }

        foreach (var (key, (subscription, eventHub)) in eventHubs.Where(x => !_processors.ContainsKey(x.Key)))
        {
            // A hub that fails to start is logged, reported to the source route and tried again on
            // the next run; the other hubs go on.
            try
            {
                var processor = CreateProcessor(subscription, eventHub);
                processor.ProcessEventAsync += ProcessEventHandler;
                processor.ProcessErrorAsync += ProcessErrorHandler;
                await processor.StartProcessingAsync(stoppingToken);

                _processors[key] = processor;
                _sourceHolder.SetEventhubStatus(key, true);
                _logger.LogInformation("Started the processor of Event Hub {EventHubName} (subscription {SubscriptionName})", eventHub.EventHubName, subscription.Name);
            }
            catch (Exception ex)
            {
                _sourceHolder.SetEventhubStatus(key, false);
                _logger.LogError(ex, "There is a problem to start the connection with the Event Hub {EventHubName} (subscription {SubscriptionName})", eventHub.EventHubName, subscription.Name);
            }
        }
    }

    /// <summary>
    /// Connection strings, or with ClientSecretCredential the subscription's app registration
    /// against the namespace and the blob container URI. A web proxy switches to AMQP over WebSockets.
    /// </summary>
    private static EventProcessorClient CreateProcessor(SubscriptionSettings subscription, EventHubSettings eventHub)
    {
        var options = new EventProcessorClientOptions { CacheEventCount = 100, PrefetchCount = 300 };
        if (!string.IsNullOrWhiteSpace(eventHub.WebProxy))
        {
            options.ConnectionOptions = new EventHubConnectionOptions
            {
                TransportType = EventHubsTransportType.AmqpWebSockets,
                Proxy = new WebProxy(eventHub.WebProxy)
            };
        }

        if (eventHub.ClientSecretCredential)
        {
            var credential = new ClientSecretCredential(subscription.TenantId, subscription.ClientId, subscription.ClientSecret);
            return new EventProcessorClient(new BlobContainerClient(new Uri(eventHub.BlobContainerUri), credential),
                EventHubConsumerClient.DefaultConsumerGroupName, eventHub.EventHubFullyQualifiedNamespace, eventHub.EventHubName, credential, options);
        }

        return new EventProcessorClient(new BlobContainerClient(eventHub.StorageConnectionString, eventHub.StorageContainerName),
            EventHubConsumerClient.DefaultConsumerGroupName, eventHub.EventHubConnectionString, eventHub.EventHubName, options);
    }

    /// <summary>
    /// Stores one event's records and checkpoints it. An event that fails is not checkpointed, so it
    /// is read again after a restart; FunctionAppLogs (Standard Logic Apps' host logs) are skipped.
    /// </summary>
    internal async Task ProcessEventHandler(ProcessEventArgs eventArgs)
    {
        if (!eventArgs.HasEvent || eventArgs.CancellationToken.IsCancellationRequested)
        {
            return;
        }

        try
        {
            var body = eventArgs.Data.EventBody.ToArray();
            if (eventArgs.Data.EventBody.ToString().Contains("FunctionAppLogs"))
            {
                _logger.LogDebug("Skipped FunctionAppLogs record {SequenceNumber} on partition {PartitionId}", eventArgs.Data.SequenceNumber, eventArgs.Partition.PartitionId);
            }
            else
            {
                using var scope = _scopeFactory.CreateScope();
                var workflowRunRecordsDataAccess = scope.ServiceProvider.GetRequiredService<IWorkflowRunRecordsDataAccess>();
                await workflowRunRecordsDataAccess.InsertAsync(_compressionService.Compress(body));
            }

            await eventArgs.UpdateCheckpointAsync(eventArgs.CancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to store event {SequenceNumber} of partition {PartitionId} from the Event Hub", eventArgs.Data.SequenceNumber, eventArgs.Partition.PartitionId);
        }
    }

    private Task ProcessErrorHandler(ProcessErrorEventArgs eventArgs)
    {
        _logger.LogError(eventArgs.Exception, "Error in the EventProcessorClient: partition '{PartitionId}', operation '{Operation}'", eventArgs.PartitionId, eventArgs.Operation);
        return Task.CompletedTask;
    }

    private async Task StopAsync(EventProcessorClient processor)
    {
        try
        {
            await processor.StopProcessingAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to stop the processor of Event Hub {EventHubName}", processor.EventHubName);
        }

        processor.ProcessEventAsync -= ProcessEventHandler;
        processor.ProcessErrorAsync -= ProcessErrorHandler;
    }

    protected override async Task AfterStop(SettingsModel settings)
    {
        foreach (var key in _processors.Keys.ToList())
        {
            if (_processors.TryRemove(key, out var processor))
            {
                await StopAsync(processor);
            }
        }
    }

    /// <summary>
    /// The next run compares the new settings with the running processors.
    /// </summary>
    protected override Task SettingsUpdated(SettingsModel settings, CancellationToken stoppingToken) => Task.CompletedTask;

    protected override TimeSpan GetIntervalFromSettings(SettingsModel settings) => TimeSpan.FromMinutes(1);
}
