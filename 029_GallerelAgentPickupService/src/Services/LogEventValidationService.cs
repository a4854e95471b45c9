using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Extensions;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Contracts.LogRestApi;

namespace Gallerel.Agent.PickupService.Services;

/// <summary>
/// Service for validating log events.
/// Deserializes, applies replace rules, and ensures the log event is valid.
/// </summary>
public class LogEventValidationService
{
    private readonly ILogger<LogEventValidationService> _logger;

    public LogEventValidationService(ILogger<LogEventValidationService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Validates a log event JSON string.
    /// Deserializes, applies replace rules, and validates required fields.
    /// </summary>
    /// <param name="logEventJson">The log event JSON string to validate.</param>
    /// <param name="replaceRules">List of replace rules to apply during validation.</param>
    /// <returns>A tuple containing the validation result and the deserialized LogEvent (or null if validation failed).</returns>
    public (Gallerel.Agent.PickupService.Services.ValidationResult ValidationResult, LogEvent? LogEvent) ValidateLogEvent(
        string logEventJson,
        List<ReplaceRule>? replaceRules)
    {
        _logger.LogDebug("ValidateLogEvent called with {ReplaceRulesCount} replace rules", replaceRules?.Count ?? 0);

        // Deserialize the log event JSON
        LogEvent? logEvent = Gallerel.Libraries.Common.Generic.Jsons.TryDeserializeObject<LogEvent>(
            logEventJson,
            nameof(logEventJson),
            out string errorMessage,
            out List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error>? errors);

        // A null result means the JSON could not be read, so replace rules and field checks never
        // run on it.
        if (logEvent == null)
        {
            _logger.LogDebug("Log event deserialization failed: {ErrorMessage}", errorMessage);
            // The separate error list is joined one per line with CRLF; when it is null or empty
            // the message ends with a bare line break after the summary, and Aggregate never sees
            // an empty sequence.
            string generatedErrorText = errors is not null && errors.Count > 0
                ? errors.Select(e => e.Message)
                        .Aggregate((a, b) => a + "\r\n" + b)
                : string.Empty;
            // On failure the caller always gets a null LogEvent alongside the failure result.
            return (ValidationResult.Failure($"Invalid JSON: {errorMessage}\r\n{generatedErrorText}"), null);
        }

        _logger.LogDebug("Log event deserialized successfully, applying replace rules");

        // Apply replace rules
        logEvent.ApplyReplaceRules(replaceRules, _logger);

        // Validate the log event using the LogRestApi validation method
        if (!logEvent.IsValid(out List<LogReceiptErrorMessage>? errorMessages))
        {
            _logger.LogDebug("Log event validation failed with {ErrorCount} errors", errorMessages?.Count ?? 0);
            // The count check keeps Aggregate off an empty sequence, where it would throw; with no
            // messages the failure text is just the "Invalid LogEvent: " prefix.
            string errorText = errorMessages is not null && errorMessages.Count > 0
                ? errorMessages.Select(FormatError)
                               .Aggregate((a, b) => a + "\r\n" + b)
                : string.Empty;
            return (ValidationResult.Failure($"Invalid LogEvent: {errorText}"), null);
        }

        _logger.LogDebug("Log event validated successfully");
        return (ValidationResult.Success(), logEvent);
    }

    /// <summary>
    /// Formats a validation error message for display.
    /// </summary>
    /// <param name="error">The error message to format.</param>
    /// <returns>Formatted error string.</returns>
    private static string FormatError(LogReceiptErrorMessage error)
    {
        // A null code leaves out the parenthesised prefix, e.g. "Title - Message" rather than
        // "(E1) Title - Message".
        if (error.Code == null)
        {
            return $"{error.Title} - {error.Message}";
        }
        return $"({error.Code}) {error.Title} - {error.Message}";
    }
}
