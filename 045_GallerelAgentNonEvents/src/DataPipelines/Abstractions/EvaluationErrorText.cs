/*
 * Builds the operator-facing failure sentences the processors use. ReasonOf takes the classified
 * FlowSearchFailureReason from a FlowSearchRequestException, and LogApiMessageOf takes the API's
 * message from a LogApiResponseException found as the inner exception. Compose picks the most
 * specific text available: the fixed detail sentence mapped from the reason, else the quoted API
 * message followed by the caller's trailer, else the lead-in followed by that trailer. The lead-in
 * and trailer constants are what callers pass in. Because the reason-to-text map is private,
 * Compose is the only way a reason becomes log text.
 */
using Gallerel.Agent.NonEvents.Services;

namespace Gallerel.Agent.NonEvents.DataPipelines.Abstractions;

/// <summary>
/// Builds the failure sentences both the monthly and the ACK/NAK processors fall back to when a poll fails.
/// </summary>
/// <remarks>
/// Keeping one copy is what keeps the sentence an operator reads from drifting apart between the processors.
/// </remarks>
internal static class EvaluationErrorText
{
    /// <summary>
    /// The 'Trailer' appended when no specific Gallerel Web API call failed and the Log API holds no more to say.
    /// </summary>
    internal const string SeeDiagnostics = "See the agent diagnostics for details.";

    // The lead-in and 'Trailer' sentence for a failed search, shared so they cannot drift apart.
    internal const string SearchLeadIn = "Could not complete the search";
    /// <summary>
    /// Paired with SearchLeadIn when a caller passes both to Compose.
    /// </summary>
    internal const string SearchTrailer = "Please review the diagnostics files for additional information or contact the System Administrator";

    // Detail strings are lowercase sentence fragments so they compose as "<leadIn>: <detail>".
    internal const string MonthlyLeadIn = "Could not complete the monthly evaluation";
    /// <summary>
    /// Paired with MonthlyLeadIn; each lead-in carries no final punctuation, because Compose
    /// supplies either ": " or ". " after it.
    /// </summary>
    internal const string MonthlyTrailer = "Review the diagnostics files for more information.";
    /// <summary>
    /// AckNakLeadIn is what the ACK/NAK processor returns as its EvaluationErrorLeadIn; no ACK/NAK
    /// trailer is defined here.
    /// </summary>
    internal const string AckNakLeadIn = "One or more errors occurred while evaluating the ACK/NAK resource";
    /// <summary>
    /// Each mapped detail starts in lowercase and ends with a period, so "&lt;leadIn&gt;:
    /// &lt;detail&gt;" reads as one whole sentence. A null reason, or any value not listed, maps to
    /// null, which sends Compose to its fallbacks.
    /// </summary>
    private static string? Detail(FlowSearchFailureReason? reason) => reason switch
    {
        FlowSearchFailureReason.HostNameNotResolved => "the Gallerel Web API host name could not be resolved - check the Log View API URI in the agent settings.",
        FlowSearchFailureReason.ConnectionFailed => "a connection to the Gallerel Web API could not be established - check the Log View API URI in the agent settings, and that the Web API is running.",
        FlowSearchFailureReason.Unauthorized => "the Gallerel Web API returned 401 Unauthorized - check the agent's Authentication settings, and that the account the agent connects as is a registered Gallerel user whose Roles grant access to the Log View.",
        FlowSearchFailureReason.OAuthTokenRequestFailed => "the OAuth 2.0 token request failed, so the Web API was never queried - check the Token URL, Client ID, Client Secret and Scope in the agent's Authentication settings.",
        FlowSearchFailureReason.Forbidden => "the Gallerel Web API returned 403 Forbidden - the account the agent connects as was authenticated but not authorized. Check that it is a registered Gallerel user whose Roles grant access to the Log View, and any access restrictions in front of the Gallerel Web API.",
        FlowSearchFailureReason.RefererRequired => "the configured Log View API URI points at the Gallerel Web Client, which refuses requests from agents - replace everything before '/api/' with the address of the Gallerel Web API.",
        FlowSearchFailureReason.NotFound => "the Gallerel Web API returned 404 Not Found - check the Log View API URI, and that its Log View id still exists.",
        FlowSearchFailureReason.LogViewPageUrl => "the configured Log View API URI is the Log View web page url, not the Web API search URI - paste the URI from the Log View's 'Copy API URI' dialog into the agent settings.",
        FlowSearchFailureReason.MissingSearchJson => "the configured Log View API URI is not a Web API search URI - paste the URI from the Log View's 'Copy API URI' dialog into the agent settings.",
        FlowSearchFailureReason.InvalidSearchTimeSpan => "the configured 'Search time span' is missing or is not a valid time span, so no evaluation window can be resolved - set it in the agent settings, for example 1.00:00:00 for one day.",
        FlowSearchFailureReason.InvalidIntervalTime => "the partial interval's 'Start time' and/or 'End time' is missing or is not a valid time span, so no evaluation window can be placed on its start day - set them in the agent settings, for example 08:00:00 and 17:00:00.",
        FlowSearchFailureReason.InvalidSlidingWindowTimeSpan => "the partial interval's 'Time span - Sliding Window' is missing or is not a valid time span, so its rolling window has no length to roll over - set it in the agent settings, for example 01:00:00 for one hour.",
        FlowSearchFailureReason.InvalidMonthlyIntervalDay => "the monthly interval's Start day or End day is set to 0, which is not a day of the month - use a positive day (1 = the first) or a negative day (-1 = the last) in the agent settings.",
        FlowSearchFailureReason.ImpersonationSettingsIncomplete => "Windows Impersonation is selected but the 'Domain User' and/or 'Password' are missing, so the agent will not connect - complete the view's Authentication settings.",
        FlowSearchFailureReason.OAuth2SettingsIncomplete => "OAuth 2.0 Client Credentials is selected but the 'Token URL', 'Client ID' and/or 'Client Secret' are missing, so the agent will not connect - complete the view's Authentication settings.",
        FlowSearchFailureReason.PresetTimeInterval => "the configured Log View API URI targets a Log View configured with \"Time Interval Configuration\" (Search criteria tab), which is incompatible as a source for the Non-Events agent.",
        _ => null
    };

    /// <summary>
    /// Gets the failure reason carried by a search exception, or null when the exception is not one the search client throws.
    /// </summary>
    public static FlowSearchFailureReason? ReasonOf(Exception? exception) => exception is FlowSearchRequestException requestException ? requestException.Reason : null;

    /// <summary>
    /// Gets the error message read from the Gallerel API response body inside an exception, or null when the response carried none or the exception was not one the search client throws.
    /// </summary>
    public static string? LogApiMessageOf(Exception? exception) => exception?.InnerException is LogApiResponseException logApiException ? logApiException.ApiErrorMessage : null;

    /// <summary>
    /// Composes a failure sentence from a specific failure <paramref name="reason"/>, falling back to the raw API
    /// <paramref name="logApiMessage"/>, and finally to <paramref name="genericTrailer"/>.
    /// </summary>
    /// <param name="leadIn">The evaluation specific lead-in, for example "Could not complete the search".</param>
    /// <param name="genericTrailer">The sentence used when neither a specific reason nor a Gallerel API response body is available.</param>
    /// <param name="reason">The overall classification of the failure, or null when no specific cause was identified.</param>
    /// <param name="logApiMessage">The error message read from the Gallerel API response body, or null when the response carried none.</param>
    /// <returns>A complete, sentence cased log text.</returns>
    public static string Compose(string leadIn, string genericTrailer, FlowSearchFailureReason? reason, string? logApiMessage = null)
    {
        // A reason with a detail wins over any API message, so a NotFound failure with a body
        // message still yields only "Could not complete the search: the Gallerel Web API returned
        // 404 Not Found - ...".
        var detail = Detail(reason);

        if (detail is not null)
        {
            return $"{leadIn}: {detail}";
        }

        // With the message "Invalid field", the ACK/NAK lead-in and SeeDiagnostics, the result is
        // "<leadIn>: the Gallerel Web API returned 400 Bad Request with the message 'Invalid
        // field'. See the agent diagnostics for details."
        if (logApiMessage is not null)
        {
            // The platform's message is the actionable part, so it is quoted as the Web API returned it.
            return $"{leadIn}: the Gallerel Web API returned 400 Bad Request with the message '{logApiMessage}'. {genericTrailer}";
        }

        // With no detail and no API message, MonthlyLeadIn and MonthlyTrailer give "Could not
        // complete the monthly evaluation. Review the diagnostics files for more information."
        return $"{leadIn}. {genericTrailer}";
    }
}
