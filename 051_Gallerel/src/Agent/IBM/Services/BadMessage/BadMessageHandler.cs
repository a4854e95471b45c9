using Gallerel.Agent.IBM.DataPipelines;

namespace Gallerel.Agent.IBM.Services.BadMessage;

using Microsoft.Extensions.Logging;

/// <summary>
/// Handler for messages that failed processing and need to be reported as bad messages.
/// Logs the failure.
/// </summary>
public class BadMessageHandler : IBadMessageHandler
{
	private readonly ILogger<BadMessageHandler> _logger;

	/// <summary>
	/// Initializes a new instance of the <see cref="BadMessageHandler"/> class.
	/// </summary>
	/// <param name="logger">Logger instance.</param>
	public BadMessageHandler(ILogger<BadMessageHandler> logger)
	{
		this._logger = logger;
	}

	/// <inheritdoc/>
	public Task HandleAsync(LogUnionType message, string? errorMessage, CancellationToken cancellationToken)
	{
		// An event without an IBM MQ payload, or with null fields, is still logged, using
		// "Unknown" instead.
		var source = message.IBMMQLoggingType?.LogSourceName ?? "Unknown";
		var messageId = message.IBMMQLoggingType?.MessageId ?? "Unknown";

		// Placeholders bind to arguments by position, so reordering the arguments mislabels the
		// MessageId and LogSource properties.
		this._logger.LogError(
			"Message {MessageId} from log source '{LogSource}' failed processing: {ErrorMessage}",
			messageId,
			source,
			errorMessage ?? "Unknown error");

		return Task.CompletedTask;
	}
}
