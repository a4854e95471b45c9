/*
 * Turns an artifact's flags and runtime evidence into four text labels: configuration (deleted,
 * active or inactive), tracking (tracked or not-tracked), runtime state (passed through, or
 * "unknown"), and presence (present or absent). ArtifactAddresses picks the addresses to look up
 * for an artifact type, and WithGallerelEvidence then recomputes tracking and presence from
 * endpoints whose URI matches one of those addresses. All members are pure functions with no
 * shared state.
 */
namespace Gallerel.Core.McpServer.Features.BizTalk.Application;


/// <summary>
/// Evaluates BizTalk configuration state, tracking evidence, and Gallerel runtime-signal
/// to produce a four-dimensional status indicator per artifact.
/// </summary>
public sealed class BizTalkArtifactStatusService : IBizTalkArtifactStatusService
{
    /// <inheritdoc />
    public BizTalkArtifactStatusDto ComputeStatus(
        bool isActive,
        bool isDeleted,
        int bizTalkTrackingFlags,
        LogPointRollupDto? logPointRollup,
        string? runtimeState = null)
    {
        string configurationState = DeriveConfigurationState(isActive, isDeleted);
        string trackingState = DeriveTrackingState(bizTalkTrackingFlags);
        string gallerelPresence = DeriveGallerelPresence(logPointRollup);

        // A null runtime state becomes "unknown"; any other string is kept as given.
        string resolvedRuntimeState = runtimeState ?? "unknown";

        return new BizTalkArtifactStatusDto(
            ConfigurationState: configurationState,
            TrackingState: trackingState,
            RuntimeState: resolvedRuntimeState,
            GallerelPresence: gallerelPresence);
    }

    /// <inheritdoc />
    public bool IsPossiblyDead(int bizTalkTrackingFlags, LogPointRollupDto? logPointRollup)
    {
        // An artifact is possibly dead when either signal is missing, not only when both are; for
        // example, tracking flags 4 with a null rollup still returns true.
        bool hasNoActivity = logPointRollup is null || logPointRollup.Count == 0;
        bool hasNoTracking = bizTalkTrackingFlags == 0;

        return hasNoActivity || hasNoTracking;
    }

    /// <summary>
    /// Derives configuration state from BizTalk artifact flags.
    /// </summary>
    public static string DeriveConfigurationState(bool isActive, bool isDeleted) =>
        isDeleted ? "deleted" : isActive ? "active" : "inactive";

    /// <summary>
    /// Derives tracking state from BizTalk endpoint tracking flags.
    /// </summary>
    public static string DeriveTrackingState(int bizTalkTrackingFlags) =>
        bizTalkTrackingFlags != 0 ? "tracked" : "not-tracked";

    /// <summary>
    /// Derives Gallerel presence from endpoint log-point rollup.
    /// </summary>
    internal static string DeriveGallerelPresence(LogPointRollupDto? logPointRollup) =>
        logPointRollup is not null && logPointRollup.Count > 0 ? "present" : "absent";

    /// <summary>
    /// Extracts relevant address(es) from a BizTalk artifact detail for correlation.
    /// </summary>
    public static IReadOnlyList<string> ArtifactAddresses(
        string artifactType,
        BizTalkArtifactDetailDto? detail,
        IEnumerable<BizTalkReceiveLocationDto>? receiveLocations = null)
    {
        // Type names are lower-cased and accepted with or without a space, so "Send Port" and
        // "sendport" both match. A send port yields both its primary and secondary addresses, and
        // a receive port yields the addresses of the locations whose port name equals its name,
        // ignoring case. Unknown types give an empty list.
        IEnumerable<string> addresses = artifactType.ToLowerInvariant() switch
        {
            "receive location" or "receivelocation" => new[] { detail?.Address },
            "send port" or "sendport" => new[] { detail?.PrimaryTransportAddress, detail?.SecondaryTransportAddress },
            "receive port" or "receiveport" => detail is null
                ? Array.Empty<string>()
                : (receiveLocations ?? Array.Empty<BizTalkReceiveLocationDto>())
                    .Where(location => string.Equals(location.ReceivePortName, detail.Name, StringComparison.OrdinalIgnoreCase))
                    .Select(location => location.Address),
            _ => Array.Empty<string>()
        };

        // Null or blank addresses are dropped, and duplicates differing only in case are collapsed
        // to the first one.
        return addresses
            .Where(address => !string.IsNullOrWhiteSpace(address))
            .Select(address => address!)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Populates runtime tracking/presence evidence from exact BizTalk endpoint address matches.
    /// </summary>
    public static BizTalkArtifactStatusDto WithGallerelEvidence(
        BizTalkArtifactStatusDto status,
        IReadOnlyCollection<string> addresses,
        IEnumerable<EnrichedEndPointDto> endPoints)
    {
        // With no addresses the status is returned unchanged, whereas addresses that match no
        // endpoint force presence to "absent" and leave tracking as it was.
        if (addresses.Count == 0)
            return status;

        HashSet<string> addressSet = new(addresses, StringComparer.OrdinalIgnoreCase);
        List<EnrichedEndPointDto> matches = endPoints
            .Where(endPoint => addressSet.Contains(endPoint.URI))
            .ToList();
        if (matches.Count == 0)
            return status with { GallerelPresence = DeriveGallerelPresence(null) };

        // Matches without a rollup are skipped; if none has one, presence becomes absent even
        // though tracking may still read tracked. Counts are summed across matches, so counts 2
        // and 7 give 9.
        List<LogPointRollupDto> rollups = matches
            .Select(endPoint => endPoint.LogPointsRollup)
            .OfType<LogPointRollupDto>()
            .ToList();
        LogPointRollupDto? logPointRollup = rollups.Count == 0
            ? null
            : new LogPointRollupDto(
                rollups.Sum(r => r.Count),
                rollups.Min(r => r.FirstSeen),
                rollups.Max(r => r.LastSeen));

        // Tracking uses the largest flag among the matches, so one tracked endpoint is enough for
        // the artifact to report tracked.
        return status with
        {
            TrackingState = DeriveTrackingState(matches.Max(endPoint => endPoint.BizTalkTrackingFlags)),
            GallerelPresence = DeriveGallerelPresence(logPointRollup)
        };
    }
}
