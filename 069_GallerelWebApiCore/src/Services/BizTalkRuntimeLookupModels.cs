/*
 * Records that describe the outcome of a runtime activity lookup bounded by a time window and an
 * entry cap. A query result is built through WithActivity, when flows were found, or through
 * Skipped, with a reason. Each result keeps its bounds and can be flattened by ToStatusDto, which
 * copies the bounds' dates and cap next to its status fields. Each flow summary counts traffic
 * from one source to one target for a message type.
 */
using System.Globalization;

namespace Gallerel.WebAPICore.Services;

public sealed record BizTalkRuntimeEvidenceStatusDto(
	string Status,
	bool HasActivity,
	DateTimeOffset ResolvedFromDate,
	DateTimeOffset ResolvedToDate,
	int MaxEntries,
	int SampledEntryCount,
	bool HitEntryLimit,
	string SkipReason);

public sealed record BizTalkRuntimeEvidenceBounds(
	DateTimeOffset FromDate,
	DateTimeOffset ToDate,
	int MaxEntries)
{
	/// <summary>
	/// Uses invariant formatting and appends a literal Z without converting the offset; MaxEntries
	/// 1 gives "max 1 entry", any other value "entries".
	/// </summary>
	public string ToWindowSummary()
		=> string.Create(CultureInfo.InvariantCulture, $"{FromDate:yyyy-MM-dd HH:mm:ss}Z to {ToDate:yyyy-MM-dd HH:mm:ss}Z (max {MaxEntries} entr{(MaxEntries == 1 ? "y" : "ies")})");
}

public sealed record BizTalkRuntimeEvidenceQueryResult(
	BizTalkRuntimeEvidenceBounds Bounds,
	bool HasActivity,
	int SampledEntryCount,
	bool HitEntryLimit,
	string Status,
	string SkipReason)
{
	/// <summary>
	/// Starts as an empty array, so results from Skipped never expose null flows.
	/// </summary>
	public IReadOnlyList<BizTalkRuntimeFlowSummary> RuntimeFlows { get; init; } = Array.Empty<BizTalkRuntimeFlowSummary>();

	/// <summary>Flows found in the window; reaching the bound's maximum marks the result truncated.</summary>
	public static BizTalkRuntimeEvidenceQueryResult WithActivity(BizTalkRuntimeEvidenceBounds bounds, IReadOnlyList<BizTalkRuntimeFlowSummary> flows)
	{
		// Reaching the cap counts as truncation: with a cap of 50, 50 flows give "Truncated" and
		// 49 give "Available".
		var hitEntryLimit = flows.Count >= bounds.MaxEntries;
		return new(bounds, true, flows.Count, hitEntryLimit, hitEntryLimit ? "Truncated" : "Available", null) { RuntimeFlows = flows };
	}

	/// <summary>
	/// Reports no activity and zero sampled entries, and is never marked truncated.
	/// </summary>
	public static BizTalkRuntimeEvidenceQueryResult Skipped(BizTalkRuntimeEvidenceBounds bounds, string skipReason)
		=> new(bounds, false, 0, false, "Skipped", skipReason);

	public BizTalkRuntimeEvidenceStatusDto ToStatusDto()
		=> new BizTalkRuntimeEvidenceStatusDto(
			Status,
			HasActivity,
			Bounds.FromDate,
			Bounds.ToDate,
			Bounds.MaxEntries,
			SampledEntryCount,
			HitEntryLimit,
			SkipReason);
}

public sealed record BizTalkRuntimeFlowSummary(
	string SourceName,
	string SourceKind,
	string TargetName,
	string TargetKind,
	string MessageType,
	int InstanceCount,
	int ObservedCount,
	DateTimeOffset FirstSeenUtc,
	DateTimeOffset LastSeenUtc);
