using System.CodeDom.Compiler;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Gallerel.Agent.NonEvents.Models;

namespace Gallerel.Agent.NonEvents.Helpers.Mermaid;

public static partial class QueryDurationChart
{
    private const int MaxLabelWidth = 58;
    private const int EncodedCharacterWidth = 7;
    private const int WideCharacterWidth = 2;
    private const int SupplementaryCharacterWidth = 3;
    private const string WideAscii = "MWmw@";

    private const int Width = 980;
    private const int MinHeight = 240;
    private const int BaseHeight = 110;
    private const int HeightPerBar = 30;
    private const int PlotReservedSpacePercent = 30;
    private const string PlotColors = "#FFA873,#6BB8E4";
    private const string BlankCategoryBefore = "\"#160;#160;\"";
    private const string BlankCategoryAfter = "\"#160;#160;#160;\"";
    public static MermaidDiagram Create(
        IEnumerable<DurationStatistic> statistics,
        bool warningEnabled,
        int thresholdSeconds)
    {
        ArgumentNullException.ThrowIfNull(statistics);
        List<DurationStatistic> measured = [.. statistics.Where(statistic => statistic.Measured)];
        return measured.Count == 0
            ? MermaidDiagram.None
            : MermaidDiagram.CreateCapped(
                measured.Count,
                () => CreateSource(measured, warningEnabled, thresholdSeconds),
                40);
    }
    private static string CreateSource(
        List<DurationStatistic> measured,
        bool warningEnabled,
        int thresholdSeconds)
    {
        var useThreshold = warningEnabled && thresholdSeconds >= 0;
        List<decimal> durations = [.. measured.Select(statistic => statistic.MaxDuration / 1000m)];
        var upper = Math.Max(1m, Math.Ceiling(durations.Max()));
        if (useThreshold)
            upper = Math.Max(upper, thresholdSeconds);
        var height = Math.Max(MinHeight, BaseHeight + HeightPerBar * measured.Count);
        List<string> categories = Categories(measured);
        List<string> data = [.. durations.Select(Format)];
        if (useThreshold && measured.Count == 1)
        {
            var lower = Format(-upper);
            categories = [BlankCategoryBefore, categories[0], BlankCategoryAfter];
            data = [lower, data[0], lower];
        }
        StringBuilder source = new();
        _ = source
            .Append(CultureInfo.InvariantCulture, $"%%{{init: {{\"xyChart\": {{\"width\": {Width}, \"height\": {height}, \"plotReservedSpacePercent\": {PlotReservedSpacePercent}}}, \"themeVariables\": {{\"xyChart\": {{\"plotColorPalette\": \"{PlotColors}\"}}}}}}}}%%")
            .Append('\n')
            .Append("xychart-beta horizontal");
        AppendLine(source, "title " + MermaidText.XyChartLabel(Title(warningEnabled, thresholdSeconds), 120));
        AppendLine(source, "x-axis [" + string.Join(", ", categories) + "]");
        AppendLine(source, "y-axis " + MermaidText.XyChartLabel("Seconds") + " 0 --> " + Format(upper));
        AppendLine(source, "bar [" + string.Join(", ", data) + "]");
        if (useThreshold)
            AppendLine(
                source,
                "line [" + string.Join(", ", Enumerable.Repeat(Format(thresholdSeconds), categories.Count)) + "]");
        return source.ToString();
    }
    private static string Title(bool warningEnabled, int thresholdSeconds) =>
        warningEnabled
            ? thresholdSeconds >= 0
                ? string.Create(
                    CultureInfo.InvariantCulture,
                    $"Max query duration (seconds), warning above {thresholdSeconds} s")
                : string.Create(
                    CultureInfo.InvariantCulture,
                    $"Max query duration (seconds), warning above {thresholdSeconds} s: below zero, not drawn")
            : "Max query duration (seconds), long-running warning off";
    private static List<string> Categories(List<DurationStatistic> measured)
    {
        HashSet<string> seen = new(StringComparer.Ordinal);
        List<string> categories = [];
        foreach (DurationStatistic statistic in measured)
        {
            var category = Category(statistic.Name, "");
            for (var uniqueness = 2; !seen.Add(category); ++uniqueness)
                category = Category(statistic.Name, " " + MermaidText.SequenceText(string.Create(CultureInfo.InvariantCulture, $"({uniqueness})")));
            categories.Add(category);
        }
        return categories;
    }
    private static string Category(string name, string suffix)
    {
        var suffixWidth = LabelWidth(suffix);
        var limit = MaxLabelWidth;
        var label = MermaidText.XyChartLabel(name, limit);
        while (limit > 1 && LabelWidth(label[1..^1]) + suffixWidth > MaxLabelWidth)
            label = MermaidText.XyChartLabel(name, --limit);
        return label[..^1] + suffix + "\"";
    }
    private static int LabelWidth(string encoded)
    {
        var encodedCount = EncodedCharacter().Count(encoded);
        var literal = EncodedCharacter().Replace(encoded, string.Empty);
        return literal.EnumerateRunes().Sum(CharacterWidth) + encodedCount * EncodedCharacterWidth;
    }
    private static int CharacterWidth(Rune rune) => rune.IsAscii
        ? WideAscii.Contains((char)rune.Value) ? WideCharacterWidth : 1
        : rune.IsBmp
            ? WideCharacterWidth
            : SupplementaryCharacterWidth;
    [GeneratedRegex("#\\d+;")]
    private static partial Regex EncodedCharacter();
    private static string Format(decimal value) =>
        value.ToString("0.###", CultureInfo.InvariantCulture);
    private static void AppendLine(StringBuilder source, string line) =>
        _ = source.Append('\n').Append("    ").Append(line);
}
