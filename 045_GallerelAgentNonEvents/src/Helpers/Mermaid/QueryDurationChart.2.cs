using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Gallerel.Agent.NonEvents.Models;

namespace Gallerel.Agent.NonEvents.Helpers.Mermaid;

/// <summary>
/// Charts maximum query duration for one non-event monitor.
/// </summary>
public static partial class QueryDurationChart
{
    private const int MaxLabelLength = 30;
    private const int MaxLabelWidth = 48;
    private const int EncodedCharacterWidth = 7;
    private const int MinHeight = 240;
    private const int BaseHeight = 110;
    private const int HeightPerBar = 30;
    private const int PlotReservedSpacePercent = 30;

    /// <summary>
    /// Builds the chart, or <see cref="MermaidDiagram.None"/> when no observation was measured.
    /// </summary>
    /// <param name="statistics">The observations; only measured ones are drawn.</param>
    /// <param name="warningEnabled">Whether the Monitor has one query-time warning.</param>
    /// <param name="thresholdSeconds">The warning, in seconds; negative disables drawing it.</param>
    /// <exception cref="ArgumentNullException"><paramref name="statistics"/> is null.</exception>
    public static MermaidDiagram Create(IEnumerable<DurationStatistic> statistics,
        bool warningEnabled, int thresholdSeconds)
    {
        ArgumentNullException.ThrowIfNull(statistics);

        var measured = statistics.Where(statistic => statistic.Measured).ToList();
        if (measured.Count is 0) return MermaidDiagram.None;

        return MermaidDiagram.CreateCapped(measured.Count,
            () => CreateSource(measured, warningEnabled, thresholdSeconds), 40);
    }

    /// <summary>
    /// Writes the chart's Mermaid source.
    /// </summary>
    private static string CreateSource(List<DurationStatistic> measured,
        bool warningEnabled, int thresholdSeconds)
    {
        var alerted = warningEnabled && thresholdSeconds >= 0;
        var values = measured.Select(statistic => (decimal)statistic.MaxDuration / 1000m).ToList();

        var maximum = Math.Max(1m, Math.Ceiling(values.Max()));
        if (alerted) maximum = Math.Max(maximum, thresholdSeconds);

        var height = Math.Max(MinHeight, BaseHeight + (HeightPerBar * measured.Count));

        var source = new StringBuilder();
        source.Append(string.Create(CultureInfo.InvariantCulture,
            $"%%{{init: {{\"xyChart\": {{\"height\": {height}, \"plotReservedSpacePercent\": {PlotReservedSpacePercent}}}}}}}%%")).Append('\n');
        source.Append("xychart-beta horizontal");
        AppendLine(source, "title " + MermaidText.XyChartLabel(Title(warningEnabled, thresholdSeconds), 120));
        AppendLine(source, "x-axis [" + string.Join(", ", Categories(measured)) + "]");
        AppendLine(source, "y-axis " + MermaidText.XyChartLabel("Seconds", 80) + " 0 --> " + Format(maximum));
        AppendLine(source, "bar [" + string.Join(", ", values.Select(Format)) + "]");

        if (alerted)
        {
            AppendLine(source, "line [" + string.Join(", ",
                Enumerable.Repeat(Format(thresholdSeconds), measured.Count)) + "]");
        }

        return source.ToString();
    }

    private static string Title(bool warningEnabled, int thresholdSeconds)
    {
        if (warningEnabled)
        {
            return thresholdSeconds < 0
                ? string.Create(CultureInfo.InvariantCulture,
                    $"Max query duration (seconds), warning above {thresholdSeconds} s: below zero, not drawn")
                : string.Create(CultureInfo.InvariantCulture,
                    $"Max query duration (seconds), warning above {thresholdSeconds} s");
        }

        return "Max query duration (seconds), long-running warning off";
    }

    private static List<string> Categories(List<DurationStatistic> measured)
    {
        var used = new HashSet<string>(StringComparer.Ordinal);
        var results = new List<string>();

        foreach (var statistic in measured)
        {
            var category = Category(statistic.Name, string.Empty);
            var suffix = 2;

            while (!used.Add(category))
            {
                category = Category(statistic.Name,
                    " " + MermaidText.SequenceText(
                        string.Create(CultureInfo.InvariantCulture, $"({suffix})"), MaxLabelLength));
                suffix++;
            }

            results.Add(category);
        }

        return results;
    }

    private static string Category(string name, string suffix)
    {
        var suffixWidth = LabelWidth(suffix);

        for (var length = MaxLabelLength; length > 1; length--)
        {
            var quoted = MermaidText.XyChartLabel(name, length);
            if (LabelWidth(quoted[1..^1]) + suffixWidth > MaxLabelWidth) continue;

            return quoted[..^1] + suffix + "\"";
        }

        var shortest = MermaidText.XyChartLabel(name, 1);
        return shortest[..^1] + suffix + "\"";
    }

    /// <summary>
    /// Measures a label as the chart reserves space for it: an encoded character counts
    /// seven times as much as one shown as itself.
    /// </summary>
    private static int LabelWidth(string encoded)
    {
        var encodedCharacters = EncodedCharacter().Count(encoded);
        return encoded.EnumerateRunes().Count()
            - EncodedCharacter().Matches(encoded).Sum(match => match.Length)
            + (encodedCharacters * EncodedCharacterWidth);
    }

    [GeneratedRegex(@"#\d+;")]
    private static partial Regex EncodedCharacter();

    private static string Format(decimal value)
    {
        return value.ToString("0.###", CultureInfo.InvariantCulture);
    }

    private static void AppendLine(StringBuilder source, string line)
    {
        source.Append('\n').Append("    ").Append(line);
    }
}
