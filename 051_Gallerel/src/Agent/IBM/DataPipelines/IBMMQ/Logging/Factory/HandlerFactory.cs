using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Abstractions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Factory;

/// <summary>
/// Factory for resolving log handlers based on source type.
/// </summary>
public class HandlerFactory
{
  private readonly Dictionary<SourceType, IErrorHandler> _errorHandlers;
  private readonly Dictionary<SourceType, ILogAcknowledgementHandler> _ackHandlers;
  private readonly ILogger<HandlerFactory> _logger;

  /// <summary>
  /// Initializes a new instance of the <see cref="HandlerFactory"/> class.
  /// </summary>
  /// <param name="errorHandlers">Collection of error handlers.</param>
  /// <param name="ackHandlers">Collection of acknowledgement handlers.</param>
  /// <param name="logger">Logger instance.</param>
  public HandlerFactory(
    IEnumerable<IErrorHandler> errorHandlers,
    IEnumerable<ILogAcknowledgementHandler> ackHandlers,
    ILogger<HandlerFactory> logger)
  {
    _logger = logger;
    // Each source type may have only one handler; registering two with the same HandledType throws
    // from ToDictionary when the factory is built.
    _errorHandlers = errorHandlers.ToDictionary(h => h.HandledType);
    _ackHandlers = ackHandlers.ToDictionary(h => h.HandledType);

    _logger.LogDebug("HandlerFactory initialized with {ErrorHandlerCount} error handlers and {AckHandlerCount} ack handlers",
      _errorHandlers.Count, _ackHandlers.Count);
  }

  /// <summary>
  /// Gets the error handler for the specified source type.
  /// </summary>
  /// <param name="type">The source type.</param>
  /// <returns>The error handler.</returns>
  public IErrorHandler GetErrorHandler(SourceType type)
  {
    _logger.LogDebug("GetErrorHandler called for source type: {SourceType}", type);

    // Lookup is exact on the source type, with no default handler.
    if (_errorHandlers.TryGetValue(type, out var handler))
    {
      _logger.LogDebug("Found error handler for source type: {SourceType}", type);
      return handler;
    }

    _logger.LogError("No error handler found for source type: {SourceType}", type);
    // An unregistered type is logged and thrown rather than returning null, so callers never get a
    // handler that does nothing.
    throw new NotSupportedException($"No error handler for {type}");
  }

  /// <summary>
  /// Gets the acknowledgement handler for the specified source type.
  /// </summary>
  /// <param name="type">The source type.</param>
  /// <returns>The acknowledgement handler.</returns>
  public ILogAcknowledgementHandler GetAckHandler(SourceType type)
  {
    _logger.LogDebug("GetAckHandler called for source type: {SourceType}", type);

    if (_ackHandlers.TryGetValue(type, out var handler))
    {
      _logger.LogDebug("Found ack handler for source type: {SourceType}", type);
      return handler;
    }

    _logger.LogError("No ack handler found for source type: {SourceType}", type);
    // Same rule as GetErrorHandler: a type with no ack handler is a hard failure.
    throw new NotSupportedException($"No ack handler for {type}");
  }
}
