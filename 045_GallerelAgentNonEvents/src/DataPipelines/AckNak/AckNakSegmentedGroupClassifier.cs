/*
 * Turns one correlated group's verdict and segmented evaluation into a single SegmentedGroupClass
 * that both the statistics and the drill-down read. Classify either returns early with the
 * verdict's own status for a date-ignored failing group, or combines the group-size limit with the
 * evaluation, keeping the higher status. The Missing, Late and TooMany flags come from the finding
 * kinds. DescribeExclusion sets the exclusion reason and text that decide Counts. CreateItems
 * flattens findings from the group, its segments, instances and definitions into ordered rows.
 */
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Services;
namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak;
/// <summary>
/// Maps the group verdict and segmented evaluation onto one publishable class of (group, event type) - the shared shape the
/// statistics groups and the segmented drill-down both build from, so the two views cannot disagree on a group's status or a row's
/// finding.
/// </summary>
internal static class AckNakSegmentedGroupClassifier
{
	/// <summary>
	/// Classifies the group, or stays silent when it says nothing: still waiting for an expected segment that has not produced an
	/// instance yet, or - unless group-too-early matching applies - a late segment the group has not reached the lateness bound of
	/// yet. A missing segment or a too many check publishes regardless of those waits, since that is per-group new/old also in
	/// Sequential group mode.
	/// </summary>
	public static SegmentedGroupClass Classify(AckNackView view, AckNakCorrelationGroup group, AckNakGroupVerdict verdict, AckNakSegmentedEvaluation evaluation, CycleClock clock, bool beyondMonitoredGroups = false)
	{
		// Taken only for a failing date-ignored group that is inside the monitored set and not
		// wholly before the Clear Time. The result carries the verdict's status and text flagged
		// TooMany, with no Items and no Exclusion text.
		if (verdict.Outcome == AckNakGroupOutcome.IgnoredByDate && verdict.StatusCode != ResourceStatusCodeDto.OK && !beyondMonitoredGroups && !PredatesClearTime(view, group.LastLogDateTime))
		{
			return new SegmentedGroupClass
			{
				Status = verdict.StatusCode,
				Text = verdict.LogText,
				TooMany = true,
			};
		}
		// Checks the group's event count against the view's per-group limit, keyed by the group-by
		// values, and gives a status plus its log text.
		var (groupLimit, groupLimitText) = AckNakEvaluator.EvaluateMaxEventsInGroup(view, group.EventCount, AckNakHelper.GetGroupByValues(group));
		var status = groupLimit;
		var logText = groupLimitText;
		// Strictly greater, so on equal statuses the group-limit text is kept; the comparison
		// relies on the enum's numeric order.
		if (evaluation.Status > status)
		{
			status = evaluation.Status;
			logText = evaluation.LogText;
		}

		// Waiting and Ok are mutually exclusive and both false whenever the status is not OK.
		// TooMany is also set by a failing group limit without any too-many finding. Missing, Late
		// and TooMany are set independently, so one group can carry several of them.
		return new SegmentedGroupClass
		{
			Status = status,
			Text = logText,
			Missing = evaluation.Findings.Any(finding => finding.Kind is SegmentFindingKind.TooFewInstances or SegmentFindingKind.Missing or SegmentFindingKind.TooFewOccurrences),
			Late = evaluation.Findings.Any(finding => finding.Kind is SegmentFindingKind.LateStart or SegmentFindingKind.Late),
			TooMany = groupLimit != ResourceStatusCodeDto.OK || evaluation.Findings.Any(finding => finding.Kind is SegmentFindingKind.TooManyEvents or SegmentFindingKind.TooManyInstances or SegmentFindingKind.TooManyOccurrences),
			Waiting = status == ResourceStatusCodeDto.OK && evaluation.Pending,
			Ok = status == ResourceStatusCodeDto.OK && !evaluation.Pending,
			Exclusion = DescribeExclusion(view, group, verdict, evaluation, clock, beyondMonitoredGroups, out var reason),
			ExclusionReason = reason,
			Items = CreateItems(evaluation),
		};
	}

	/// <summary>
	/// True when the group's newest event was written before the excluded period's point - the Clear Time - which is always the start
	/// of today, yesterday, or the custom From Date. Such a group is ignored like an event logged before the Clear Time.
	/// </summary>
	public static bool PredatesClearTime(AckNackView view, DateTimeOffset? lastLogDateTime)
		=> view.ClearDateTimeUTC is { } clearTime
			&& lastLogDateTime is { } newest
			&& newest < clearTime;

	/// <summary>
	/// Checks run in order and the first match wins: a group that predates the Clear Time and is
	/// also beyond the cap reports ClearTime. The out reason is set on every path.
	/// </summary>
	private static string DescribeExclusion(AckNackView view, AckNakCorrelationGroup group, AckNakGroupVerdict verdict, AckNakSegmentedEvaluation evaluation, CycleClock clock, bool beyondMonitoredGroups, out SegmentedGroupExclusion reason)
	{
		if (PredatesClearTime(view, group.LastLogDateTime))
		{
			reason = SegmentedGroupExclusion.ClearTime;

			// ClearDateTimeUTC holds a value here because PredatesClearTime returns true only when
			// it does.
			return $"every event in it was logged before the Clear Time {clock.LocalOf(view.ClearDateTimeUTC!.Value):yyyy-MM-dd HH:mm:ss}";
		}

		if (beyondMonitoredGroups)
		{
			reason = SegmentedGroupExclusion.BeyondMonitoredGroups;

			return $"it is not among the first {view.SearchMaxNumberOfGroups} groups monitoring evaluates since the Clear Time {clock.LocalOf(view.ClearDateTimeUTC!.Value):yyyy-MM-dd HH:mm:ss}";
		}

		// Needs an evaluation Start and a matching ignore date. An IgnoredByDate group without a
		// Start falls through to None and still counts.
		if (verdict.Outcome == AckNakGroupOutcome.IgnoredByDate
			&& evaluation.Start is { } when
			&& NonEventsHelper.MatchIgnoredDate(view.IgnoreDates, clock.LocalNow, clock.LocalOf(when)) is { } match)
		{
			reason = SegmentedGroupExclusion.IgnoreDate;

			return $"it starts on the ignored date {NonEventsHelper.DescribeIgnoreDate(match)}";
		}

		reason = SegmentedGroupExclusion.None;

		return string.Empty;
	}

	/// <summary>
	/// Row order is group-level too-many-events findings first, then for each segment its findings,
	/// its waiting findings, and then each instance's definitions, with findings before waiting
	/// ones.
	/// </summary>
	private static List<SegmentedGroupItem> CreateItems(AckNakSegmentedEvaluation evaluation)
	{
		List<SegmentedGroupItem> items = [];

		// Only TooManyEvents findings are taken from the group-level list; these rows have no
		// Segment, so their SegmentName is empty.
		foreach (var finding in evaluation.Findings.Where(finding => finding.Kind == SegmentFindingKind.TooManyEvents))
		{
			items.Add(new SegmentedGroupItem
			{
				Finding = finding,
			});
		}

		foreach (var segment in evaluation.Segments)
		{
			items.AddRange(segment.Findings.Select(finding => new SegmentedGroupItem
			{
				Segment = segment,
				Finding = finding,
			}));

			// Waiting rows keep the same Segment but are flagged IsWaiting so they can be told
			// apart from findings.
			items.AddRange(segment.Waiting.Select(finding => new SegmentedGroupItem
			{
				Segment = segment,
				Finding = finding,
				IsWaiting = true,
			}));

			foreach (var instance in segment.Instances)
			{
				foreach (var definition in instance.Definitions)
				{
					items.AddRange(definition.Findings.Select(finding => new SegmentedGroupItem
					{
						Segment = segment,
						Instance = instance,
						Definition = definition,
						Finding = finding,
					}));

					items.AddRange(definition.Waiting.Select(finding => new SegmentedGroupItem
					{
						Segment = segment,
						Instance = instance,
						Definition = definition,
						Finding = finding,
						IsWaiting = true,
					}));
				}
			}
		}

		return items;
	}
}

/// <summary>
/// Status and Text hold the winning status and its log text; Exclusion is empty when
/// ExclusionReason is None.
/// </summary>
internal sealed class SegmentedGroupClass
{
	public bool Missing { get; init; }

	public bool Late { get; init; }

	public bool TooMany { get; init; }

	public bool Waiting { get; init; }

	public bool Ok { get; init; }

	public ResourceStatusCodeDto Status { get; init; }

	public string Text { get; init; } = string.Empty;

	public string Exclusion { get; init; } = string.Empty;

	/// <summary>
	/// Why the group is excluded from the statistics - None when it counts.
	/// </summary>
	public SegmentedGroupExclusion ExclusionReason { get; init; }

	/// <summary>
	/// True when the group counts into the group statistics - not excluded by date or by the monitored-groups cap.
	/// </summary>
	public bool Counts
		=> ExclusionReason == SegmentedGroupExclusion.None;

	/// <summary>
	/// The offending segments, instances, occurrences and too many events findings the message is rendered from.
	/// </summary>
	public List<SegmentedGroupItem> Items { get; init; } = [];
}

/// <summary>
/// One rendered row; Segment, Instance and Definition are null above the level the finding came
/// from.
/// </summary>
internal sealed class SegmentedGroupItem
{
	public SegmentOutcome? Segment { get; init; }

	public InstanceOutcome? Instance { get; init; }

	public DefinitionOutcome? Definition { get; init; }

	public required SegmentFinding Finding { get; init; }

	public bool IsWaiting { get; init; }

	public string SegmentName
		=> Segment?.Name ?? string.Empty;

	/// <summary>
	/// Empty for rows that were not built from a definition, such as group-level and segment-level
	/// findings.
	/// </summary>
	public string EventIdentification
		=> Definition is null ? string.Empty : AckNakSegmentEvaluator.EventIdentification(Definition.Definition);
}
