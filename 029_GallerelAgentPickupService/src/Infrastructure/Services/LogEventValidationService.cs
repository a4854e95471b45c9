using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

using Microsoft.Extensions.Hosting;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

using Error = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error;

namespace Gallerel.Agent.PickupService.Infrastructure.Services;

/// <summary>
/// Service for validating LogEvent JSON.
/// </summary>
public class LogEventValidationService
{
    private readonly Microsoft.Extensions.Logging.ILogger<LogEventValidationService> _logger;

    /// <summary>
    /// Initializes a new instance of the LogEventValidationService.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    public LogEventValidationService(Microsoft.Extensions.Logging.ILogger<LogEventValidationService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Validates a LogEvent JSON string by attempting to parse it into a LogEvent object
    /// and checking for validity.
    /// </summary>
    /// <param name="logEventJson">The JSON string of the LogEvent to validate.</param>
    /// <param name="replaceRules">The list of replace rules to be applied.</param>
    /// <returns>A tuple containing the validation result and the parsed LogEvent object.</returns>
    public (ValidationResult validationResult, LogEvent logEvent) ValidateLogEvent(string logEventJson, List<Core.Models.ReplaceRule> replaceRules)
    {
        // Attempt to deserialize the LogEvent JSON
        var logEvent = Jsons.TryDeserializeObject<LogEvent>(logEventJson, "logEventJson", out var errorMessage, out var deserializationErrors);

        // A null result means parsing failed, so replace rules and validation are skipped.
        if (logEvent is null)
        {
            // A null error list fails the Count check, leaving this empty, so the message then
            // ends with a bare line break.
            var additionalErrors = deserializationErrors?.Count > 0
                ? string.Join("\r\n", deserializationErrors.Select(e => e.Message))
                : string.Empty;

            return (ValidationResult.Failure($"Invalid JSON: {errorMessage}\r\n{additionalErrors}"), null);
        }

        // Apply replace rules
        Infrastructure.Extensions.GlobalExtensions.ApplyReplaceRules(logEvent, replaceRules, _logger);

        // Validation runs after the replace rules, so it judges the rewritten event, not the raw
        // text.
        if (!logEvent.IsValid(out var errors))
        {
            var errorMsg = errors?.Count > 0
                ? string.Join("\r\n", errors.Select(FormatError))
                : string.Empty;
            // The parsed event is dropped on failure; callers get an event only on success.
            return (ValidationResult.Failure($"Invalid LogEvent: {errorMsg}"), null);
        }

        return (ValidationResult.Success(), logEvent);
    }

    private static string FormatError(LogReceiptErrorMessage error)
    {
        // The code prefix is left out when Code is null, giving "Title - Message" instead of
        // "(Code) Title - Message".
        return error.Code is not null
            ? $"({error.Code}) {error.Title} - {error.Message}"
            : $"{error.Title} - {error.Message}";
    }
}
