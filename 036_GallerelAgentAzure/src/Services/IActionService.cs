namespace Gallerel.Agent.Azure.Services;

using System;

/// <summary>
/// Defines the contract for Azure action services that provide helper methods for executing
/// write operations against Azure resources (e.g., sending messages, publishing events, uploading blobs).
/// This interface follows the Strategy pattern to enable polymorphic resource action execution via API.
/// </summary>
public interface IActionService
{
    #region Formatting

    /// <summary>
    /// Formats a consistent result message for action responses.
    /// </summary>
    /// <param name="success">Whether the action succeeded.</param>
    /// <param name="message">The base message.</param>
    /// <param name="details">Optional additional details.</param>
    /// <returns>A formatted result message.</returns>
    string FormatResultMessage(bool success, string message, string? details = null);

    #endregion

    #region Validation

    /// <summary>
    /// Validates that a required parameter value is not null or empty.
    /// </summary>
    /// <param name="value">The parameter value to validate.</param>
    /// <param name="parameterName">The name of the parameter being validated.</param>
    /// <returns>True if the value is valid, otherwise false.</returns>
    bool ValidateRequiredParameter(string? value, string parameterName);

    /// <summary>
    /// Validates that a required parameter value is not null or empty and provides an error message.
    /// </summary>
    /// <param name="value">The parameter value to validate.</param>
    /// <param name="parameterName">The name of the parameter being validated.</param>
    /// <param name="errorMessage">The error message if validation fails.</param>
    /// <returns>True if the value is valid, otherwise false.</returns>
    bool ValidateRequiredParameter(string? value, string parameterName, out string errorMessage);

    /// <summary>
    /// Validates that all required parameters in a dictionary are present.
    /// </summary>
    /// <param name="parameters">A dictionary of parameter names and values.</param>
    /// <param name="firstError">The first validation error encountered, or null if all are valid.</param>
    /// <returns>True if all required parameters are present, otherwise false.</returns>
    bool ValidateRequiredParameters(IDictionary<string, string?> parameters, out string? firstError);

    #endregion

    #region Azure Operation Helpers

    /// <summary>
    /// Generates a deterministic operation ID for an action execution.
    /// </summary>
    /// <param name="actionType">The type of action being performed.</param>
    /// <param name="resourceName">The name of the resource.</param>
    /// <returns>A unique operation GUID.</returns>
    string GenerateOperationId(string actionType, string resourceName);

    /// <summary>
    /// Formats duration in a human-readable format.
    /// </summary>
    /// <param name="duration">The duration to format.</param>
    /// <returns>A formatted duration string (e.g., "2.5s", "1m 30s").</returns>
    string FormatDuration(TimeSpan duration);

    /// <summary>
    /// Formats a file size in bytes to a human-readable format.
    /// </summary>
    /// <param name="bytes">The file size in bytes.</param>
    /// <returns>A formatted file size string (e.g., "1.5 KB", "2.3 MB").</returns>
    string FormatFileSize(long bytes);

    /// <summary>
    /// Truncates a string to a maximum length with an ellipsis.
    /// </summary>
    /// <param name="value">The string to truncate.</param>
    /// <param name="maxLength">The maximum length including ellipsis.</param>
    /// <param name="ellipsis">The ellipsis string to append (default: "...").</param>
    /// <returns>The truncated string.</returns>
    string Truncate(string value, int maxLength, string ellipsis = "...");

    /// <summary>
    /// Masks sensitive data for logging purposes.
    /// </summary>
    /// <param name="value">The sensitive value to mask.</param>
    /// <param name="visibleChars">Number of characters to show at the beginning (default: 4).</param>
    /// <returns>A masked string (e.g., "AC43****9876").</returns>
    string MaskSensitiveData(string value, int visibleChars = 4);

    /// <summary>
    /// Gets a user-friendly error message from an exception.
    /// </summary>
    /// <param name="exception">The exception to extract message from.</param>
    /// <returns>A user-friendly error message.</returns>
    string GetUserFriendlyErrorMessage(Exception exception);

    /// <summary>
    /// Determines if an exception is transient and the operation should be retried.
    /// </summary>
    /// <param name="exception">The exception to evaluate.</param>
    /// <returns>True if the exception is transient, otherwise false.</returns>
    bool IsTransientError(Exception exception);

    /// <summary>
    /// Calculates exponential backoff delay for retry operations.
    /// </summary>
    /// <param name="attemptNumber">The current retry attempt number (1-based).</param>
    /// <param name="baseDelayMs">Base delay in milliseconds.</param>
    /// <param name="maxDelayMs">Maximum delay in milliseconds.</param>
    /// <returns>The calculated delay as TimeSpan.</returns>
    TimeSpan CalculateRetryDelay(int attemptNumber, int baseDelayMs = 1000, int maxDelayMs = 30000);

    /// <summary>
    /// Sanitizes a resource name for use in logging and messages.
    /// </summary>
    /// <param name="resourceName">The resource name to sanitize.</param>
    /// <returns>A sanitized resource name.</returns>
    string SanitizeResourceName(string resourceName);

    /// <summary>
    /// Validates an Azure resource ID format.
    /// </summary>
    /// <param name="resourceId">The resource ID to validate.</param>
    /// <returns>True if the resource ID is valid, otherwise false.</returns>
    bool ValidateAzureResourceId(string resourceId);

    /// <summary>
    /// Extracts subscription, resource group, and resource name from an Azure resource ID.
    /// </summary>
    /// <param name="resourceId">The Azure resource ID to parse.</param>
    /// <param name="subscriptionId">The extracted subscription ID, or null if parsing fails.</param>
    /// <param name="resourceGroupName">The extracted resource group name, or null if parsing fails.</param>
    /// <param name="resourceName">The extracted resource name, or null if parsing fails.</param>
    /// <returns>True if parsing succeeds, otherwise false.</returns>
    bool TryParseAzureResourceId(string resourceId, out string? subscriptionId, out string? resourceGroupName, out string? resourceName);

    #endregion
}
