using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Infrastructure.Services;
using Gallerel.Libraries.Contracts.LogRestApi;

namespace Gallerel.Agent.PickupService.Sources.Base
{
    /// <summary>
    /// Provides a base class for processing log events, including configuration management, validation, and payload extraction.
    /// 
    /// Builds LogEvents out of the UnionType from the various sources..
    /// 
    /// 1. Validates the UnionType message and its configuration.
    /// 2. Loads source-specific configuration from the settings model.
    /// 3. Extracts the log event payload from the message (source-specific).
    /// 4. Validates and creates a LogEvent using the available log event validation service.
    /// 5. On failure, logs errors and returns nulls.
    /// 
    /// </summary>
    /// <typeparam name="TConfig">The type of the configuration model for the log source.</typeparam>
	public abstract class LogProcessorBase<TConfig> : ILogProcessor, IDisposable
	where TConfig : LogSourceConfig
	{
		/// The subscription for handling configuration changes.
		private readonly IDisposable _sub;

		/// <summary>
		/// Service for validating and creating log events.
		/// </summary>
		private readonly LogEventValidationService _logEventValidationService;

		/// <summary>
		/// Logger instance for logging information and errors.
		/// </summary>
		protected readonly ILogger _logger;

		/// <summary>
		/// Dictionary of configuration objects keyed by their unique identifier.
		/// </summary>
		protected Dictionary<Guid, TConfig> _configs;

		/// <summary>
		/// Gets the source type handled by this processor.
		/// </summary>
		public abstract SourceType HandledType { get; }

		/// <summary>
		/// Abstract method to extract the log event payload from the given message.
		/// Must be implemented by derived classes to provide source-specific logic.
		/// </summary>
		/// <param name="message">The union type message containing source-specific data.</param>
		/// <param name="ct">A cancellation token to observe while waiting for the task to complete.</param>
		/// <returns>A task that represents the asynchronous operation, containing the extracted payload as a string.</returns>
		protected abstract Task<string> ExtractPayloadAsync(UnionType message, CancellationToken ct);

		/// <summary>
		/// Initializes a new instance of the <see cref="LogProcessorBase{TConfig}"/> class.
		/// </summary>
		/// <param name="logger">The logger instance for logging information and errors.</param>
		/// <param name="settings">The settings model containing configurations for all log sources.</param>
		/// <param name="configSelector">A function to select the configurations specific to this processor.</param>
		/// <param name="validator">The service for validating and creating log events.</param>
		protected LogProcessorBase(ILogger logger, IOptionsMonitor<SettingsModel> settings, Func<SettingsModel, IEnumerable<TConfig>> configSelector, LogEventValidationService validator)
		{
			_logger = logger;
			_logEventValidationService = validator;

			// Initialize configurations
			_configs = configSelector(settings.CurrentValue)
				.ToDictionary(c => c.SourceConfigId);

			// Subscribe to configuration changes
			_sub = settings.OnChange((m, _) =>
			{
				// The dictionary is swapped whole rather than edited, so a ProcessAsync call
				// already holding the old one reads a consistent set. Duplicate SourceConfigIds
				// make ToDictionary throw: here the old configs stay in place, and in the
				// constructor construction fails.
				_configs = configSelector(m).ToDictionary(c => c.SourceConfigId);
				_logger.LogInformation("{Processor} settings updated, {count} configs", GetType().Name, _configs.Count);
			});
		}

		/// <summary>
		/// Processes a <see cref="UnionType"/> message asynchronously to build a <see cref="LogEvent"/> and its associated configuration.
		/// </summary>
		/// <param name="message">The union type message containing source-specific data.</param>
		/// <param name="token">A cancellation token to observe while processing the message.</param>
		/// <returns>
		/// A task that represents the asynchronous operation, containing a tuple with:
		/// <list type="bullet">
		///   <item>The validated <see cref="LogEvent"/> (or null if validation fails).</item>
		///   <item>The associated <see cref="LogSourceConfig"/> (or null if no configuration is found).</item>
		/// </list>
		/// </returns>
		public async Task<(LogEvent? LogEvent, LogSourceConfig? Config)> ProcessAsync(UnionType message, CancellationToken token)
		{
			// 1. Check configuration
			if (!_configs.TryGetValue(message.SourceConfigId, out var config))
			{
				// The source id may have been dropped by a settings change after the message was
				// queued. The caller gets the same (null, null) as for a validation failure.
				_logger.LogError("Config not found for {Id}", message.SourceConfigId);
				return (null, null);
			}

			// 2. Get payload
			var payload = await ExtractPayloadAsync(message, token);

			// 3. Build the LogEvent
			var (validationResult, logEvent) = _logEventValidationService.ValidateLogEvent(payload, config.ReplaceRules);

			// An invalid payload returns no config either, even though one was found.
			if (!validationResult.IsValid)
			{
				_logger.LogError("Validation failed for {Type} {Id}: {Message}", message.Type, message.SourceConfigId, validationResult.ErrorMessage);
				return (null, null);
			}

			// 4. Ensure LogEvent is not null after validation
			if (logEvent == null)
			{
				// A valid result with no event is thrown rather than treated as a bad message, so
				// it does not reach the caller as (null, null).
				throw new InvalidOperationException("LogEvent is null after validation");
			}

			// 5. Set EventNumber from UnionType
			logEvent.EventNumber = message.EventNumber;

			// 6. Return both LogEvent and config
			return (logEvent, config);
		}

		/// <summary>
		/// Releases resources used by the processor, including unsubscribing from configuration changes.
		/// </summary>
		public void Dispose()
		{
			// The OnChange registration keeps this processor referenced; disposing it stops
			// further rebuilds of _configs.
			_sub?.Dispose(); // Unsubscribe from configuration changes
		}
	}
}
