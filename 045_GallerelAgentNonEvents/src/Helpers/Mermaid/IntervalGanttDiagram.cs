using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using Gallerel.Agent.NonEvents.Models;

namespace Gallerel.Agent.NonEvents.Helpers.Mermaid;

/// <summary>
/// One row of an interval diagram.
/// </summary>
/// <remarks>
/// A <see langword="null" /> end is a moment rather than an interval. Rows are grouped by <see cref="Section" /> and drawn in the order given, so the
/// caller deals with the order.
/// </remarks>
public sealed record IntervalGanttRow(
	string Section,
	string Label,
	DateTimeOffset From,
	DateTimeOffset? To = null,
	bool Critical = false);

/// <summary>
/// Gantt diagrams of when something was expected to happen and when it really did.
/// </summary>
/// <remarks>
/// Every moment of the window is drawn in the cycle's clock zone rather than in UTC, which is what an operator looking at the report expects. The zone
/// is given in the title instead, and Mermaid is not given a time zone at all. A fixed date format is used in the input, and an axis format that names
/// the day where a span is longer than a day, and the hour where it is not.
/// </remarks>
public static class IntervalGanttDiagram
{
	/// <summary>
	/// The title is cut here, and the offset that shows the zone it is in fits inside it.
	/// </summary>
	private const int MaxTitleLength = 120;

	/// <summary>
	/// A task name is cut here, which leaves a task near a moment of the window with a recognisable name.
	/// </summary>
	private const int MaxLabelLength = 60;
	/// <summary>
	/// Has to match the dateFormat line of the source, which is the same layout in Mermaid's own
	/// tokens.
	/// </summary>
	private const string DateFormat = "yyyy-MM-ddTHH:mm:ss";

	/// <summary>
	/// The section of the task that marks the moment of the diagram.
	/// </summary>
	private const string NowSection = "Now";

	/// <summary>
	/// Creates a diagram of <paramref name="rows" /> over the window of <paramref name="clock" />.
	/// </summary>
	/// <remarks>
	/// Rows whose end is not after their start are left out. Where there are more rows than Mermaid can draw, a note is shown instead; the rows are
	/// shown in full in the table, which is not limited by this.
	/// </remarks>
	public static MermaidDiagram Create(
		string title,
		CycleClock clock,
		IReadOnlyList<IntervalGanttRow> rows)
	{
		ArgumentNullException.ThrowIfNull(rows);

		// A row that ends at or before its start has no length to draw; a row with no end is a
		// moment and is kept.
		var drawable = rows
			.Where(row => row.To is not { } end || (end > row.From))
			.ToList();

		if (drawable.Count == 0)
		{
			return MermaidDiagram.None;
		}

		//	Every row and the "now" task each count as an item.

		return MermaidDiagram.CreateCapped(
			drawable.Count + 1,
			() => CreateSource(title, clock, drawable));
	}

	/// <summary>
	/// The clock's offset from UTC as it is at the clock's instant, which is what a gantt axis is in since dateFormat and axisFormat are not given a time
	/// zone of their own.
	/// </summary>
	public static string DescribeZone(CycleClock clock)
	{
		// The offset is taken at the clock's instant, so a window across a daylight saving change
		// is labelled with the offset in force now.
		var offset = clock.Zone.GetUtcOffset(clock.Utc);

		return "UTC" +
			(offset < TimeSpan.Zero ? "-" : "+") +
			offset.Duration().ToString("hh\\:mm", CultureInfo.InvariantCulture);
	}

	private static string CreateSource(
		string title,
		CycleClock clock,
		List<IntervalGanttRow> rows)
	{
		// Compared against row times, which are instants, so the task states below do not depend
		// on the clock's zone.
		var now = new DateTimeOffset(clock.Utc, TimeSpan.Zero);

		//	The moment marker is part of the window even where every task lies in the past.

		var from = rows
			.Select(row => clock.InstantToLocal(row.From))
			.Append(clock.Local)
			.Min();

		// A moment counts by its start, since it has no end of its own.
		var to = rows
			.Select(row => clock.InstantToLocal(row.To ?? row.From))
			.Append(clock.Local)
			.Max();

		var builder = new StringBuilder("gantt");

		AppendLine(builder, "dateFormat YYYY-MM-DDTHH:mm:ss");
		// The span includes the moment marker, so the axis format fits everything drawn.
		AppendLine(builder, "axisFormat " + AxisFormat(to - from));
		// Mermaid's own today marker would be placed by the browser's clock and zone, which differ
		// from the agent's local times drawn here.
		AppendLine(builder, "todayMarker off");

		AppendLine(builder, "title " + MermaidText.GanttText(title + " (agent time, " + DescribeZone(clock) + ")", MaxTitleLength));

		string? section = null;

		var index = 0;

		foreach (var row in rows)
		{
			// Rows are not sorted, so a section that comes back after another one gets a second
			// heading.
			if (row.Section != section)
			{
				section = row.Section;

				AppendLine(builder, "section " + MermaidText.GanttText(section, MaxLabelLength));
			}

			AppendLine(builder, CreateTask(row, clock, now, index++));
		}

		//	A point in time is a milestone, which is drawn as a line and shows no duration, so the one showing the moment carries one.

		AppendLine(
			builder,
			"section " + MermaidText.GanttText(NowSection));
        // The now task takes the index after the last row, so its id is never used by a row.
        AppendLine(
            builder,
			CreateTask(new IntervalGanttRow(
                    NowSection,
					"now " + clock.Local.ToString("ddd dd MMM HH:mm", CultureInfo.InvariantCulture),
					now,
					null,
					false),
				clock,
				now,
				index));

		return builder.ToString();
	}

	private static string CreateTask(
		IntervalGanttRow row,
		CycleClock clock,
		DateTimeOffset now,
		int index)
	{
		var tokens = new List<string>();

		if (row.Critical)
		{
			tokens.Add("crit");
		}

		string end;

		if (row.To is { } to)
		{
			//	A task that has happened is greyed out, so the diagram reads as what was expected against what did happen.

			if (now >= to)
			{
				// A task that ends exactly now counts as done rather than active.
				tokens.Add("done");
			}
			else if (now >= row.From)
			{
				tokens.Add("active");
			}

			end = FormatEnd(clock.InstantToLocal(to));
		}
		else
		{
			tokens.Add("milestone");

			// A milestone is given no length, so it is drawn as a single line at its start.
			end = "0d";
		}

		// Each task gets its own id, so two tasks with the same label stay apart.
		tokens.Add(MermaidText.Id(index));
		tokens.Add(FormatStart(clock.InstantToLocal(row.From)));
		tokens.Add(end);

		return MermaidText.GanttText(row.Label, MaxLabelLength) + " :" + string.Join(", ", tokens);
	}

	/// <summary>
	/// A task is drawn from the whole second it starts in.
	/// </summary>
	private static string FormatStart(
		DateTime local)
	{
		// Cuts the fraction of a second: 10:15:30.7 starts at 10:15:30.
		var whole = new DateTime(local.Ticks - (local.Ticks % TimeSpan.TicksPerSecond));

		return whole.ToString(DateFormat, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// A task is drawn up to the first whole second that is not before its end, so a task that has really ended is still drawn.
	/// </summary>
	private static string FormatEnd(
		DateTime local)
	{
		var remainder = local.Ticks % TimeSpan.TicksPerSecond;

		// Rounds up: an end at 10:15:30.2 is drawn to 10:15:31, so a task shorter than a second
		// still gets a second's width.
		var whole = remainder == 0 ? local : new DateTime(local.Ticks - remainder + TimeSpan.TicksPerSecond);

		return whole.ToString(DateFormat, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Days need the day name to be readable, and hours need the date, so the format names what changes across the span.
	/// </summary>
	private static string AxisFormat(
		TimeSpan span)
	{
		// Up to two days the hour is what changes; up to three weeks the day name helps; longer
		// spans only need the date.
		if (span <= TimeSpan.FromDays(2))
		{
			return "%H:%M";
		}

		return span <= TimeSpan.FromDays(21) ? "%a %d %b" : "%d %b";
	}

	//	Every statement goes on a line of its own, indented under the diagram type.
	private static void AppendLine(
		StringBuilder source,
		string line) => source.Append('\n').Append("    ").Append(line);
}
