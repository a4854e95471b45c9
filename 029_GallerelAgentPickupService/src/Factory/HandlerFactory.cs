/*
 * Indexes the injected error and acknowledgement handlers by the SourceType each one reports. It
 * returns the handler matching a requested type and throws NotSupportedException when none is
 * registered.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines;

namespace Gallerel.Agent.PickupService.Factory;

public class HandlerFactory
{
    private readonly Dictionary<SourceType, IErrorHandler> _errorHandlers;
    private readonly Dictionary<SourceType, ILogAcknowledgementHandler> _ackHandlers;
    private readonly ILogger<HandlerFactory> _logger;

    public HandlerFactory(
        IEnumerable<IErrorHandler> errorHandlers,
        IEnumerable<ILogAcknowledgementHandler> ackHandlers,
        ILogger<HandlerFactory> logger)
    {
        _logger = logger;
        // ToDictionary throws ArgumentException if two handlers report the same HandledType, so
        // construction fails rather than choosing one. Each source type can have at most one
        // handler of each kind.
        _errorHandlers = errorHandlers.ToDictionary(h => h.HandledType);
        _ackHandlers = ackHandlers.ToDictionary(h => h.HandledType);
        _logger.LogDebug("HandlerFactory initialized with {ErrorHandlerCount} error handlers and {AckHandlerCount} ack handlers", _errorHandlers.Count, _ackHandlers.Count);
    }

    /// <summary>
    /// Lookup is a plain dictionary read with no fallback. For example, with handlers registered
    /// for only two types, asking for a third logs an error and throws.
    /// </summary>
    public IErrorHandler GetErrorHandler(SourceType type)
    {
        _logger.LogDebug("GetErrorHandler called for source type: {SourceType}", type);
        if (_errorHandlers.TryGetValue(type, out var h))
        {
            _logger.LogDebug("Found error handler for source type: {SourceType}", type);
            return h;
        }
        _logger.LogError("No error handler found for source type: {SourceType}", type);
        throw new NotSupportedException($"No error handler for {type}");
    }

    /// <summary>
    /// Works like GetErrorHandler but uses its own map, so a type can have an error handler without
    /// an acknowledgement handler.
    /// </summary>
    public ILogAcknowledgementHandler GetAckHandler(SourceType type)
    {
        _logger.LogDebug("GetAckHandler called for source type: {SourceType}", type);
        if (_ackHandlers.TryGetValue(type, out var h))
        {
            _logger.LogDebug("Found ack handler for source type: {SourceType}", type);
            return h;
        }
        _logger.LogError("No ack handler found for source type: {SourceType}", type);
        throw new NotSupportedException($"No ack handler for {type}");
    }
}
