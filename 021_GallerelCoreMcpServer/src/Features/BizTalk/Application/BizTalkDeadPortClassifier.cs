namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Pure helper that classifies a send port into one of 5 mutually-exclusive state labels.
/// No I/O — safe to unit test with no SQL setup required.
/// </summary>
public static class BizTalkDeadPortClassifier
{
    /// <summary>
    /// Port is not deployed (disabled or unenlisted/stopped).
    /// </summary>
    public const string NotDeployed = "not-deployed";

    /// <summary>
    /// Port is deployed but its BizTalk tracking flags are missing or zero.
    /// </summary>
    public const string DeployedTrackingDisabled = "deployed-tracking-disabled";

    /// <summary>
    /// Port is deployed with tracking enabled, but zero messages logged.
    /// </summary>
    public const string DeployedTrackingEnabledNoTraffic = "deployed-tracking-enabled-no-traffic";

    /// <summary>
    /// Logged messages exist and latest occurrence &gt; <see cref="StaleDays"/> days.
    /// </summary>
    public const string StaleTrafficOnly = "stale-traffic-only";

    /// <summary>
    /// Logged messages exist and latest occurrence within <see cref="StaleDays"/> days.
    /// </summary>
    public const string ActiveRecently = "active-recently";

    internal const int StaleDays = 90;

    public static string Classify(
        bool isDeployed,
        int? bizTalkTrackingFlags,
        LogPointRollupDto? logPointRollup,
        DateTime referenceDate)
    {
        // Checks run in this order and the first match wins, which keeps the labels exclusive. For
        // example, an undeployed port with recent traffic is still not-deployed.
        if (!isDeployed)
            return NotDeployed;

        // Null and 0 both mean disabled. Any other value, even a negative one, counts as enabled.
        if (bizTalkTrackingFlags is null or 0)
            return DeployedTrackingDisabled;

        // A zero count means no traffic, even if LastSeen is set.
        if (logPointRollup is null || logPointRollup.Count == 0)
            return DeployedTrackingEnabledNoTraffic;

        // With traffic counted but no LastSeen, age cannot be measured and the port falls through
        // to active.
        if (logPointRollup.LastSeen.HasValue)
        {
            // Age is fractional, so exactly 90.0 days is still active and 90.5 days is stale. A
            // LastSeen after the reference date gives a negative age, which counts as active.
            var ageDays = (referenceDate - logPointRollup.LastSeen.Value).TotalDays;
            if (ageDays > StaleDays)
                return StaleTrafficOnly;
        }

        return ActiveRecently;
    }

    /// <summary>
    /// Unrecognised labels, including null, yield "Unknown state." instead of throwing.
    /// </summary>
    public static string GetExplanation(string stateLabel) => stateLabel switch
    {
        NotDeployed                     => "Port is not deployed (disabled or unenlisted/stopped).",
        DeployedTrackingDisabled        => "Port is deployed but BizTalk tracking is not configured (flags = 0).",
        DeployedTrackingEnabledNoTraffic => "Port is deployed with tracking enabled but no message activity has been recorded in Gallerel.",
        StaleTrafficOnly                => $"Port has recorded activity but the most recent traffic is older than {StaleDays} days.",
        ActiveRecently                  => $"Port has recent activity within the last {StaleDays} days.",
        _                               => "Unknown state."
    };
}
