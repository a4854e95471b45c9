using Gallerel.Agent.NonEvents.Services;

namespace Gallerel.Agent.NonEvents.DataPipelines.Abstractions;

/// <summary>
/// Names the reason a collector could not collect: when the outcome carries a
/// <see cref="MonitoringResultBase.EvaluationErrorReason"/>, the returned message and the log entry name the precise cause
/// instead of the generic suggestion (ADR-050). Fails soft -
/// an unknown or missing reason leaves the generic suggestion (ADR-081).
/// </summary>
internal static class EvaluationErrorText
{
	// The generic suggestion appended when no specific reason is known (ADR-050). Also the marker
	// AcknowledgementMonitoringValidator keys on to drop the advanced-mapping sentences, which would
	// mislead on a connectivity or authorization failure (ADR-053). A reason-attributed message never
	// contains it.
	internal const string SeeDiagnostics = "See the agent diagnostics for details.";

	// The sentence describing the specific cause, or null when the reason carries no extra detail
	// (None, missing or unknown - the generic trailer is appended instead).
	private static string? Detail(FlowSearchFailureReason? reason) => reason switch
	{
		FlowSearchFailureReason.HostNameNotResolved => "the Gallerel Log API host name could not be resolved - check the Log API URL in the agent settings.",
		FlowSearchFailureReason.ConnectionFailed => "a connection to the Gallerel Log API could not be established - check the Log API URL in the agent settings, and that the Log API is running.",
		FlowSearchFailureReason.Unauthorized => "the Gallerel Log API returned 401 Unauthorized - check the agent's Authentication settings, and that the account the agent connects as is a registered Gallerel user whose Roles grant access to the Log View.",
		FlowSearchFailureReason.OAuthTokenRequestFailed => "the OAuth 2.0 token request failed, so the Log API was never queried - check the Token URL, Client ID, Client Secret and Scope in the agent's Authentication settings.",
		FlowSearchFailureReason.Forbidden => "the Gallerel Log API returned 403 Forbidden - the account the agent connects as was authenticated but not authorized. Check that it is a registered Gallerel user whose Roles grant access to the Log View, and any access restrictions in front of the Gallerel Log API.",
		FlowSearchFailureReason.RefererRequired => "the configured Log View API URI is a Gallerel Web Client url, not the Log API URI - paste the URI from the Log View's 'Copy API URI' dialog into the agent settings.",
		FlowSearchFailureReason.NotFound => "the Gallerel Log API returned 404 Not Found - check the Log View API URI, and that its Log View id still exists.",
		FlowSearchFailureReason.LogViewPageUrl => "the configured Log View API URI is the Log View web page url, not the Log API URI - paste the URI from the Log View's 'Copy API URI' dialog into the agent settings.",
		FlowSearchFailureReason.MissingSearchJson => "the configured Log View API URI is not a Log API search URI - paste the URI from the Log View's 'Copy API URI' dialog into the agent settings.",
		FlowSearchFailureReason.InvalidSearchTimeSpan => "the configured 'Search time span' is missing or is not a valid time span, so no evaluation window can be resolved - set it in the agent settings, for example 1.00:00:00 for one day.",
		FlowSearchFailureReason.InvalidIntervalTime => "the partial interval's 'Start time' and/or 'End time' is missing or is not a valid time span, so no evaluation window can be placed on its start day - set them in the agent settings, for example 08:00:00 and 17:00:00.",
		FlowSearchFailureReason.InvalidSlidingWindowTimeSpan => "the partial interval's 'Time span - Sliding Window' is missing or is not a valid time span, so its rolling window has no length to roll over - set it in the agent settings, for example 01:00:00 for one hour.",
		FlowSearchFailureReason.InvalidMonthlyIntervalDay => "the monthly interval's Start day or End day is set to 0, which is not a day of the month - use a positive day (1 = the first) or a negative day (-1 = the last) in the agent settings.",
		FlowSearchFailureReason.ImpersonationSettingsIncomplete => "Windows Impersonation is selected but the 'Domain User' and/or 'Password' are missing, so the agent will not connect - complete the view's Authentication settings.",
		FlowSearchFailureReason.OAuth2SettingsIncomplete => "OAuth 2.0 Client Credentials is selected but the 'Token URL', 'Client ID' and/or 'Client Secret' are missing, so the agent will not connect - complete the view's Authentication settings.",
		_ => null,
	};

	/// <summary>The reason carried by a flow-search request failure, else null.</summary>
	public static FlowSearchFailureReason? ReasonOf(Exception? exception) =>
		(exception as FlowSearchRequestException)?.Reason;

	/// <summary>Composes the lead-in plus the specific cause when the reason carries one, else plus the generic suggestion.</summary>
	public static string Compose(string leadIn, string genericTrailer, FlowSearchFailureReason? reason)
	{
		// Detail returns null for None, for a missing reason and for any reason without a case
		// below. All of these fall back to the generic trailer.
		var detail = Detail(reason);
		// The two shapes are exclusive. With a reason: "Collection failed: the Gallerel Log API
		// returned 404 Not Found - ...". Without one: "Collection failed. See the agent
		// diagnostics for details.". Because the reason-attributed form never contains the
		// trailer, the trailer can act as a marker.
		return detail is null ? $"{leadIn}. {genericTrailer}" : $"{leadIn}: {detail}";
	}
}
