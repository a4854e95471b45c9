using System.Threading.Channels;
using Azure.Messaging.EventHubs;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Config;
using Gallerel.Agent.PickupService.Core.Interfaces;

namespace Gallerel.Agent.PickupService.Sources.EventHubSource;

/// <summary>
/// Source service for Azure Event Hub.
/// </summary>
public partial class EventHubSourceService : ISourceService
{
    /// <summary>
    /// Dependency Injected, Event Hub config from appsettings
    /// </summary>
    private readonly EventHubSourceConfig _config;

    /// <summary>
    /// Dependency Injected, channel writer
    /// </summary>
    private readonly ChannelWriter<string> _channel;

    /// <summary>
    /// Dependency Injected, Logging Interface
    /// </summary>
    private readonly ILogger<EventHubSourceService> _logger;

    /// <summary>
    /// Event processor client
    /// </summary>
    private EventProcessorClient? _processor;

    /// <summary>
    /// EventHubSourceService Constructor.
    /// </summary>
    /// <param name="config">Settings</param>
    /// <param name="channel">Channel writer</param>
    /// <param name="logger">ILogger EventHubSourceService logger</param>
    public EventHubSourceService(IOptions<EventHubSourceConfig> config, ChannelWriter<string> channel,
        ILogger<EventHubSourceService> logger)
    {
        // Options are read once at construction.
        _config = config.Value;
        // Events are written as plain strings to this channel; the channel's owner decides its
        // capacity.
        _channel = channel;
        _logger = logger;
    }
}
