namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Service for evaluating Web Site and Web App monitoring data and determining monitoring status.
/// </summary>
public class WebSiteEvaluationService : IWebSiteEvaluationService
{
    /// <summary>
    /// Represents the running state value for web site evaluation.
    /// </summary>
    private const string RunningStateValue = "Running";

    /// <summary>
    /// Represents the stopped state value for web site evaluation.
    /// </summary>
    private const string StoppedStateValue = "Stopped";

    /// <summary>
    /// Represents the normal availability state value.
    /// </summary>
    private const string NormalAvailabilityState = "Normal";

    /// <summary>
    /// Represents the limited availability state value.
    /// </summary>
    private const string LimitedAvailabilityState = "Limited";

    /// <summary>
    /// Represents the disaster recovery mode availability state value.
    /// </summary>
    private const string DisasterRecoveryModeAvailabilityState = "DisasterRecoveryMode";

    /// <summary>
    /// Represents the normal usage state value.
    /// </summary>
    private const string NormalUsageState = "Normal";

    /// <summary>
    /// Represents the exceeded usage state value.
    /// </summary>
    private const string ExceededUsageState = "Exceeded";

    /// <summary>
    /// Evaluates Web Site monitoring data and returns a comprehensive result with status details.
    /// </summary>
    /// <param name="siteName">The name of the web site.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="state">The state of the web site (e.g., Running, Stopped).</param>
    /// <param name="availabilityState">The availability state (e.g., Normal, Limited, DisasterRecoveryMode).</param>
    /// <param name="usageState">The usage state (e.g., Normal, Exceeded).</param>
    /// <param name="hasException">A value indicating whether an exception occurred while retrieving the site.</param>
    /// <param name="exceptionMessage">The exception message if an exception occurred.</param>
    /// <param name="clearDateTime">The override date/time. If set and still in the future, the service will report OK regardless of site state.</param>
    /// <returns>A <see cref="WebSiteEvaluationResult"/> containing the evaluated status and detailed information.</returns>
    public WebSiteEvaluationResult EvaluateWebSite(
        string siteName,
        string resourceGroupName,
        string state,
        string? availabilityState = null,
        string? usageState = null,
        bool hasException = false,
        string? exceptionMessage = null,
        DateTimeOffset? clearDateTime = null)
    {
        // Check if override is active
        if (clearDateTime.HasValue && DateTimeOffset.UtcNow < clearDateTime.Value)
        {
            // The mute check runs before the exception check, so even a failed retrieval reports
            // OK until the clear time passes.
            return WebSiteEvaluationResult.Ok(siteName, resourceGroupName, state, availabilityState, usageState);
        }

        // Handle exceptions
        if (hasException)
        {
            var exceptionStatusReason = $"Failed to retrieve web site '{siteName}': {exceptionMessage ?? "Unknown error"}";
            // A retrieval failure gives an Unavailable result rather than Error, and a null
            // message reads "Unknown error".
            return WebSiteEvaluationResult.Unavailable(exceptionStatusReason, siteName, resourceGroupName, exceptionMessage);
        }

        // Check if site is stopped
        if (string.Equals(state, StoppedStateValue, StringComparison.OrdinalIgnoreCase))
        {
            var stoppedStatusReason = $"Web site '{siteName}' is stopped";
            return WebSiteEvaluationResult.Error(stoppedStatusReason, siteName, resourceGroupName, state, availabilityState, usageState, false, true);
        }

        // Check if site is in disaster recovery mode
        if (string.Equals(availabilityState, DisasterRecoveryModeAvailabilityState, StringComparison.OrdinalIgnoreCase))
        {
            var drStatusReason = $"Web site '{siteName}' is in disaster recovery mode";
            // The flag passed here is true only when the state is Running, ignoring case.
            return WebSiteEvaluationResult.Warning(drStatusReason, siteName, resourceGroupName, state, availabilityState, usageState, string.Equals(state, RunningStateValue, StringComparison.OrdinalIgnoreCase), false);
        }

        // Check if site has limited availability
        if (string.Equals(availabilityState, LimitedAvailabilityState, StringComparison.OrdinalIgnoreCase))
        {
            var limitedStatusReason = $"Web site '{siteName}' has limited availability";
            return WebSiteEvaluationResult.Warning(limitedStatusReason, siteName, resourceGroupName, state, availabilityState, usageState, string.Equals(state, RunningStateValue, StringComparison.OrdinalIgnoreCase), false);
        }

        // Check if site has exceeded usage limits
        if (string.Equals(usageState, ExceededUsageState, StringComparison.OrdinalIgnoreCase))
        {
            var usageStatusReason = $"Web site '{siteName}' has exceeded usage limits";
            return WebSiteEvaluationResult.Warning(usageStatusReason, siteName, resourceGroupName, state, availabilityState, usageState, string.Equals(state, RunningStateValue, StringComparison.OrdinalIgnoreCase), false);
        }

        // Site is running normally
        if (string.Equals(state, RunningStateValue, StringComparison.OrdinalIgnoreCase))
        {
            return WebSiteEvaluationResult.Ok(siteName, resourceGroupName, state, availabilityState, usageState);
        }

        // Unknown state
        if (string.IsNullOrWhiteSpace(state))
        {
            var unknownStatusReason = $"Web site '{siteName}' has unknown state";
            return WebSiteEvaluationResult.Warning(unknownStatusReason, siteName, resourceGroupName, state, availabilityState, usageState, false, false);
        }

        // Default to OK for any other state
        return WebSiteEvaluationResult.Ok(siteName, resourceGroupName, state, availabilityState, usageState);
    }

    /// <summary>
    /// Evaluates Web App monitoring data and returns a comprehensive result with status details.
    /// </summary>
    /// <param name="siteName">The name of the web app.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="state">The state of the web app (e.g., Running, Stopped).</param>
    /// <returns>A <see cref="WebAppEvaluationResult"/> containing the evaluated status and detailed information.</returns>
    public WebAppEvaluationResult EvaluateWebApp(
        string siteName,
        string resourceGroupName,
        string state)
    {
        // Web apps use a strict rule: any state other than Running, ignoring case, including null,
        // gives Error.
        if (string.Equals(state, RunningStateValue, StringComparison.OrdinalIgnoreCase))
        {
            return WebAppEvaluationResult.Ok(siteName, resourceGroupName, state);
        }

        return WebAppEvaluationResult.Error(siteName, resourceGroupName, state);
    }
}
