using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using Gallerel.Agent.NonEvents.DataPipelines.AckNak;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.NonEvents.Helpers.Mermaid;

/// <summary>
/// One stage of a message chain seen by <see cref="AckNakSequenceDiagram" />.
/// </summary>
/// <remarks>
/// The stage <i>measured from</i> is the one an arrow is drawn from, which is what the timeouts the stage is checked against are measured from. A stage
/// a later one depends on comes earlier in the chain, which is the order a sequence diagram reads in.
/// </remarks>
public sealed record AckNakSequenceStep(
	string Label,
	DateTimeOffset? LogDateTime,
	int? MeasuredFrom,
	TimeSpan WarningTimeSpan,
	TimeSpan ErrorTimeSpan);

/// <summary>
/// A sequence diagram of the stages of a message chain: when each arrived, and how long it took.
/// </summary>
/// <remarks>
/// Every time is drawn in UTC, since that is what a log timestamp is in and what the table shows alongside. A stage that has not arrived is shown as a
/// note saying whether it is pending or missing, measured against the moment the check is made.
/// </remarks>
public static class AckNakSequenceDiagram
{
	/// <summary>
	/// Cut short so a message type name does not take over its column.
	/// </summary>
	private const int MaxParticipantLabelLength = 60;

	/// <summary>
	/// The message on an arrow, which is where a late stage and its timespan is named.
	/// </summary>
	private const int MaxMessageLength = 120;
	/// <summary>
	/// Always given a UTC time, so it carries no offset and the text adds " UTC".
	/// </summary>
	private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

	/// <summary>
	/// A diagram of the stages in <paramref name="steps" />.
	/// </summary>
	/// <remarks>
	/// Where there are more stages than Mermaid can draw, a note is shown instead. A chain whose first stage has no log time is not drawn, since there is
	/// nothing on it to show.
	/// </remarks>
	public static MermaidDiagram Create(
		IReadOnlyList<AckNakSequenceStep> steps,
		DateTimeOffset? utcNow)
	{
		ArgumentNullException.ThrowIfNull(steps);

		// The chain start note reads the first stage's time, so a chain without it is not drawn.
		if (steps.Count == 0 || steps[0].LogDateTime is null)
		{
			return MermaidDiagram.None;
		}

		// One participant per stage, so the stage count is the item count.
		return MermaidDiagram.CreateCapped(
			steps.Count,
			() => CreateSource(steps, utcNow));
	}

	/// <summary>
	/// What one stage of a chain is expected to be, as the name it is shown by: its message types, and its Endpoint Id where the check matches it.
	/// </summary>
	public static string DescribeStep(
		ExpectedEvent expectedEvent,
		bool endPointMatching)
	{
		ArgumentNullException.ThrowIfNull(expectedEvent);

		var messageTypes = AckNakHelper.JoinMessageTypeNames(expectedEvent, ", ");

		if (messageTypes.Length == 0)
		{
			//	A stage without a Message Type still needs a name.

			messageTypes = "(no Message Type)";
		}

		return endPointMatching && !String.IsNullOrWhiteSpace(expectedEvent.EndPointId)
			? messageTypes + " (Endpoint Id " + expectedEvent.EndPointId + ")"
			: messageTypes;
	}

	private static string CreateSource(
		IReadOnlyList<AckNakSequenceStep> steps,
		DateTimeOffset? utcNow)
	{
		var builder = new StringBuilder("sequenceDiagram");

		for (var index = 0; index < steps.Count; index++)
		{
			AppendLine(builder, "participant " + MermaidText.Id(index) + " as " + MermaidText.SequenceText(steps[index].Label, MaxParticipantLabelLength));
		}

		//	The first stage is where the chain started, so it is noted there rather than being drawn as an arrow from nothing.

		AppendLine(builder, "Note over " + MermaidText.Id(0) + ": " + Text("chain start, " + FormatLogTime(steps[0].LogDateTime!.Value)));

		for (var index = 1; index < steps.Count; index++)
		{
			var step = steps[index];

			// A stage not measured from anything gets no arrow or note.
			if (step.MeasuredFrom is not { } fromIndex)
			{
				continue;
			}

			// Without the earlier stage's time neither the lateness nor the pending state can be
			// worked out, so the stage is left out.
			if (steps[fromIndex].LogDateTime is not { } fromTime)
			{
				continue;
			}

			if (step.LogDateTime is { } logTime)
			{
				// The arrow runs from the stage it is measured from, which need not be the one
				// just before it.
				AppendLine(builder, $"{MermaidText.Id(fromIndex)}->>{MermaidText.Id(index)}: {Text(DescribeArrival(step, fromTime, logTime))}");
			}
			else
			{
				AppendLine(builder, "Note over " + MermaidText.Id(index) + ": " + Text(DescribeMissing(step, fromTime, utcNow)));
			}
		}

		return builder.ToString();
	}

	private static string DescribeArrival(
		AckNakSequenceStep step,
		DateTimeOffset fromTime,
		DateTimeOffset logTime)
	{
		// The error limit is checked first, so a stage past both limits is reported as an error;
		// arriving exactly on a limit is not late.
		var assessment = logTime > fromTime + step.ErrorTimeSpan
				? "late, error after " + FormatSpan(step.ErrorTimeSpan)
				: logTime > fromTime + step.WarningTimeSpan
					? "late, warning after " + FormatSpan(step.WarningTimeSpan)
					: "on time";

		return $"{FormatElapsed(logTime - fromTime)}, {FormatLogTime(logTime)}, {assessment}";
	}

	private static string DescribeMissing(
		AckNakSequenceStep step,
		DateTimeOffset fromTime,
		DateTimeOffset? utcNow)
	{
		// Without the moment of the check, a stage that has not arrived cannot be told pending
		// from late.
		if (utcNow is not { } now)
		{
			return "missing";
		}

		if (now > fromTime + step.ErrorTimeSpan)
		{
			return "missing, error after " + FormatSpan(step.ErrorTimeSpan);
		}

		return now > fromTime + step.WarningTimeSpan
			? "missing, warning after " + FormatSpan(step.WarningTimeSpan)
			: "pending, warning after " + FormatSpan(step.WarningTimeSpan);
	}

	private static string FormatElapsed(
		TimeSpan elapsed) => (elapsed < TimeSpan.Zero ? "-" : "+") + FormatSpan(elapsed.Duration());

	private static string FormatSpan(
		TimeSpan span) => span.ToReadableString(displayFormat: TimeSpans.DisplayFormat.HoursHoursMinutesOrDaysHoursOrDayMinutes);

	private static string FormatLogTime(
		DateTimeOffset logTime) => logTime.ToUniversalTime().ToString(DateTimeFormat, CultureInfo.InvariantCulture) + " UTC";

	private static string Text(
		string text) => MermaidText.SequenceText(text, MaxMessageLength);

	private static void AppendLine(
		StringBuilder source,
		string line) => source.Append('\n').Append("    ").Append(line);
}
