using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Config;
using Gallerel.Agent.PickupService.Core.Interfaces;

/// <summary>
/// EventHubHandler Logic
/// </summary>
public class EventHubHandler : IErrorHandler, ILogAcknowledgementHandler
{
    /// <summary>
    /// Dependency Injected, Event Hub config from appsettings
    /// </summary>
    private readonly EventHubSourceConfig _eventHubSourceConfig;

    /// <summary>
    /// Dependency Injected, Logging Interface
    /// </summary>
    private readonly ILogger<EventHubHandler> _logger;

    /// <summary>
    /// Handled Sourcetype, EventHub
    /// </summary>
    public SourceType HandledType => SourceType.EventHub;

    /// <summary>
    /// EventHubHandler Constructor.
    /// </summary>
    /// <param name="config">Settings</param>
    /// <param name="logger">ILogger EventHubHandler logger</param>
    public EventHubHandler(IOptions<EventHubSourceConfig> config, ILogger<EventHubHandler> logger)
    {
        // Reads the options once; later changes to the Event Hub config are not seen.
        _eventHubSourceConfig = config.Value;
        _logger = logger;
    }

    /// <summary>
    /// HandlerErrorAsync, will handle messages that are errors. 
    /// </summary>
    /// <param name="message">UnionType, object type we have processed from File</param>
    /// <param name="error">Error message</param>
    /// <param name="token">CancellationToken, signal to cancel the operation.</param>
    /// <returns>Task, task object that represents the asynchronous operation.</returns>
    public Task HandleErrorAsync(UnionType message, string error, CancellationToken token)
    {
        // Errors from this source are dropped with no backout and no log entry.
        return Task.CompletedTask; 
    }

    /// <summary>
    /// HandleAckAsync, will handle acknowledged messages. 
    /// </summary>
    /// <param name="message">UnionType, object type we have processed from File</param>
    /// <param name="token">CancellationToken, signal to cancel the operation.</param>
    /// <returns>Task, task object that represents the asynchronous operation.</returns>
    public Task HandleAckAsync(UnionType message, CancellationToken token)
    {
        // Acknowledgements need no action here, unlike the file and blob handlers, which delete
        // the item.
        return Task.CompletedTask;
    }
}
