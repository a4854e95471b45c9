/*
 * Builds the Mermaid source of a top-down flowchart that replays one non-event monitor decision
 * and highlights the path it took. CreateSource lays out a chain of gate questions, then the
 * count-query check, then a fixed ladder of seven threshold checks that AppendThresholdChecks
 * draws. The private Chart collects node and edge lines in the order they are added and records
 * which ones are taken or reached, so every node and edge must be added before ToSource is called.
 * A single active-path flag carries across the gates and the query, and the threshold part follows
 * the checks returned by NonEventThresholdEvaluation.Evaluate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.NonEvents.Helpers.Mermaid;

/// <summary>
/// Draws, as a Mermaid flowchart, the decision made for one non-event monitor, with the path taken.
/// </summary>
public static class NonEventDecisionFlowchart
{
    /// <summary>
    /// Nodes drawn whatever the gates are: the start node, the query node and its failure outcome,
    /// and seven threshold decisions with seven outcomes, so 1 + 2 + 14 = 17.
    /// </summary>
    private const int FixedNodeCount = 17;
    private const int MaxTitleLength = 120;
    private const string TakenStyle = "stroke:#1f6feb,stroke-width:3px";
    private const string Yes = "Yes";
    private const string No = "No";

    /// <summary>
    /// Returns the diagram's Mermaid source and the statuses its nodes are drawn in.
    /// </summary>
    /// <param name="input">The gates taken and the threshold evaluation that followed.</param>
    /// <exception cref="ArgumentNullException"><paramref name="input"/> is null.</exception>
    public static MermaidDiagram Create(NonEventDecisionInput input)
    {
        ArgumentNullException.ThrowIfNull(input);
        // Each gate adds a question and a stop outcome, so three gates give 17 + 6 = 23 nodes; the
        // source is passed as a delegate rather than built here.
        return MermaidDiagram.CreateCapped(FixedNodeCount + (2 * input.Gates.Count),
            () => CreateSource(input), 40);
    }

    private static string CreateSource(NonEventDecisionInput input)
    {
        var chart = new Chart();

        var start = chart.Node(input.Title, NodeShape.Start, MaxTitleLength);
        chart.Taken(start);

        // Stays true while the decision path is still live; once a gate stops it, later nodes and
        // edges are still drawn but none is marked taken.
        var onActive = true;
        var previousOutcome = start;
        string? previousLabel = null;

        foreach (var gate in input.Gates)
        {
            var gateNode = chart.Node(gate.Question, NodeShape.Decision);
            var stopNode = chart.Node(gate.StopText, NodeShape.Outcome);

            // The incoming edge carries the answer that let the previous gate continue; the edge
            // from the start node has no label.
            chart.Edge(previousOutcome, gateNode, previousLabel, onActive);

            // The stop edge is highlighted only when this gate is on the live path and actually
            // stopped it; its label is the stopping answer.
            var taken = onActive && gate.Stops;
            chart.Edge(gateNode, stopNode, gate.StopsOnYes ? Yes : No, taken);

            if (onActive) chart.Taken(gateNode);
            if (taken) chart.Reached(stopNode, "ok");

            onActive = onActive && !gate.Stops;

            previousOutcome = gateNode;
            // The continuing answer is the opposite of the stopping one, e.g. a gate that stops on
            // Yes leads onward on No.
            previousLabel = gate.StopsOnYes ? No : Yes;
        }

        // Count query.

        var query = chart.Node("Count query succeeded?", NodeShape.Decision);
        var queryFailed = chart.Node("UNAVAILABLE: the search failed", NodeShape.Outcome);
        chart.Edge(previousOutcome, query, previousLabel, onActive);

        if (onActive) chart.Taken(query);
        // A null count means the search failed; the failure edge and outcome are highlighted only
        // when the path reached the query.
        chart.Edge(query, queryFailed, No, onActive && input.Count is null);
        if (onActive && input.Count is null) chart.Reached(queryFailed, "unavailable");

        // No evaluation when a gate stopped the path or the count is missing, which leaves the
        // whole threshold ladder unhighlighted.
        var evaluation = onActive && input.Count is { } count
            ? NonEventThresholdEvaluation.Evaluate(count, input.Thresholds, input.WindowEndUtc, input.Now)
            : null;

        // The threshold checks, one after the other.

        AppendThresholdChecks(chart, input, query, evaluation);

        return chart.ToSource();
    }

    private static void AppendThresholdChecks(Chart chart, NonEventDecisionInput input,
        string query, NonEventThresholdEvaluation? evaluation)
    {
        var thresholds = input.Thresholds;
        var count = input.Count;
        var windowClosed = "Window closed? It ends " + input.WindowEnd;

        var allDisabled = chart.Node("All thresholds disabled?", NodeShape.Decision);
        var errorMax = chart.Node(MaxQuestion("Error", thresholds.ErrorMax, count), NodeShape.Decision);
        var windowForErrorMin = chart.Node(windowClosed, NodeShape.Decision);
        var errorMin = chart.Node(MinQuestion("Error", thresholds.ErrorMin, count), NodeShape.Decision);
        var warningMax = chart.Node(MaxQuestion("Warning", thresholds.WarningMax, count), NodeShape.Decision);
        var windowForWarningMin = chart.Node(windowClosed, NodeShape.Decision);
        var warningMin = chart.Node(MinQuestion("Warning", thresholds.WarningMin, count), NodeShape.Decision);

        var okAllDisabled = chart.Node("OK: all thresholds are disabled", NodeShape.Outcome);
        var errorAboveMax = chart.Node("ERROR: too many events", NodeShape.Outcome);
        var errorBelowMin = chart.Node("ERROR: too few events", NodeShape.Outcome);
        var warningAboveMax = chart.Node("WARNING: too many events", NodeShape.Outcome);
        var underMinWindowOpen = chart.Node("OK: too few is judged once the window has closed", NodeShape.Outcome);
        var warningBelowMin = chart.Node("WARNING: too few events", NodeShape.Outcome);
        var withinThresholds = chart.Node("OK: within the thresholds", NodeShape.Outcome);

        // Maps each check to its decision node and the nodes its Yes and No answers lead to; a No
        // from either window check moves on, to the warning max or to the open-window OK outcome.
        var checks = new[]
        {
            new CheckNode(NonEventCheck.AllThresholdsDisabled, allDisabled, okAllDisabled, errorMax),

            new CheckNode(NonEventCheck.ErrorMaxExceeded, errorMax, errorAboveMax, windowForErrorMin),
            new CheckNode(NonEventCheck.WindowClosedForErrorMin, windowForErrorMin, errorMin,
                warningMax),
            new CheckNode(NonEventCheck.ErrorMinNotMet, errorMin, errorBelowMin, warningMax),

            new CheckNode(NonEventCheck.WarningMaxExceeded, warningMax, warningAboveMax, windowForWarningMin),
            new CheckNode(NonEventCheck.WindowClosedForWarningMin, windowForWarningMin, warningMin,
                underMinWindowOpen),
            new CheckNode(NonEventCheck.WarningMinNotMet, warningMin, warningBelowMin, withinThresholds),
        };

        // Without an evaluation this list is empty, so the loop below draws every check with
        // nothing taken.
        var definedResults = evaluation?.Checks ?? Array.Empty<NonEventCheckResult>();

        // A known count is shown on the entry edge, e.g. a count of 12 gives "Yes: 12 events as of
        // this Details query".
        var replay = count is { } observed
            ? string.Format(CultureInfo.InvariantCulture,
                "Yes: {0} events as of this Details query", observed)
            : Yes;
        chart.Edge(query, allDisabled, replay, definedResults.Count > 0);

        foreach (var check in checks)
        {
            // Only checks the evaluation reported are marked; if a check appears more than once,
            // its first result is used.
            var evaluated = definedResults.Any(result => result.Check == check.Check);
            NonEventCheckResult? result = evaluated
                ? definedResults.First(result => result.Check == check.Check)
                : null;

            if (result is not null) chart.Taken(check.Node);

            // Yes is taken when the check passed and No when it failed; an unevaluated check has a
            // null result and gets neither.
            chart.Edge(check.Node, check.OnYes, Yes, result?.Passed == true);
            chart.Edge(check.Node, check.OnNo, No, result?.Passed == false);
        }

        // The final step: the check that settled the status.

        if (evaluation is not null && definedResults.Count > 0)
        {
            // The last reported check settled the status: a pass picks its OnYes node, a failure
            // its OnNo node, coloured by the status code. E.g. results [AllThresholdsDisabled
            // failed, ErrorMaxExceeded passed] reach "ERROR: too many events".
            var last = definedResults[^1];
            var to = checks.First(check => check.Check == last.Check);
            chart.Reached(last.Passed ? to.OnYes : to.OnNo, StatusClass(evaluation.StatusCode));
        }
    }

    /// <summary>A threshold check and where it leads.</summary>
    private sealed record CheckNode(NonEventCheck Check, string Node, string OnYes, string OnNo);

    /// <summary>
    /// Fills in the current count, e.g. count 12 and error max 10 give "Count 12 &gt; Error max
    /// 10?"; a disabled max is labelled as such instead.
    /// </summary>
    private static string MaxQuestion(string family, int max, long? count)
    {
        if (!NonEventThresholds.IsMaxEnabled(max))
            return family + " max exceeded? Disabled";

        return string.Format(CultureInfo.InvariantCulture,
            "{0} > {1} max {2}?", CountText(count), family, max);
    }

    private static string MinQuestion(string family, int min, long? count)
    {
        if (!NonEventThresholds.IsMinEnabled(min))
            return family + " min not met? Disabled";

        return string.Format(CultureInfo.InvariantCulture,
            "{0} < {1} min {2}?", CountText(count), family, min);
    }

    /// <summary>
    /// Without a count the label is just "Count".
    /// </summary>
    private static string CountText(long? count)
    {
        return count is { } known
            ? "Count " + known.ToString(CultureInfo.InvariantCulture)
            : "Count";
    }

    /// <summary>
    /// Any status other than error, warning or unavailable is drawn with the ok class.
    /// </summary>
    private static string StatusClass(ResourceStatusCodeDto status)
    {
        return status switch
        {
            ResourceStatusCodeDto.Error => "error",
            ResourceStatusCodeDto.Warning => "warning",
            ResourceStatusCodeDto.Unavailable => "unavailable",
            _ => "ok",
        };
    }

    /// <summary>
    /// A flowchart under construction: its nodes and its edges, with the taken ones.
    /// </summary>
    private sealed class Chart
    {
        private readonly List<string> _nodes = [];
        private readonly List<string> _edges = [];
        private readonly List<int> _takenEdges = [];
        private readonly List<string> _takenNodes = [];
        private readonly Dictionary<string, string> _reached = [];

        public string Node(string label, NodeShape shape, int maxLength = 80)
        {
            // Ids come from the node's position in the list, so they follow creation order; labels
            // are cut to maxLength, 80 unless given.
            var id = MermaidText.Id(_nodes.Count);
            var text = MermaidText.FlowchartLabel(label, maxLength);

            // Start nodes use Mermaid's stadium shape, decisions a rhombus, and all others a
            // rectangle.
            _nodes.Add(shape switch
            {
                NodeShape.Start => id + "([" + text + "])",
                NodeShape.Decision => id + "{" + text + "}",
                _ => id + "[" + text + "]",
            });

            return id;
        }

        public void Edge(string from, string to, string? label, bool taken)
        {
            // Records the index this edge will have, which matches Mermaid's linkStyle numbering
            // because edges are written in the order added.
            if (taken) _takenEdges.Add(_edges.Count);

            _edges.Add(label is null
                ? from + " --> " + to
                : $"{from} -->|{MermaidText.FlowchartLabel(label, 80)}| {to}");
        }

        public void Taken(string node)
        {
            _takenNodes.Add(node);
        }

        public void Reached(string node, string statusClass)
        {
            // A later call for the same node replaces its status class.
            _reached[node] = statusClass;
        }

        public string ToSource()
        {
            var source = new StringBuilder("flowchart TD");

            // Nodes come before edges, and edges keep their insertion order, so the stored taken
            // indices line up with the link numbers.
            foreach (var line in _nodes.Concat(_edges))
                AppendLine(source, line);

            AppendLine(source, "classDef taken " + TakenStyle);
            AppendLine(source, "classDef ok fill:#d4edda,stroke:#28a745,stroke-width:3px,color:#155724");
            AppendLine(source, "classDef warning fill:#fff3cd,stroke:#e0a800,stroke-width:3px,color:#856404");
            AppendLine(source, "classDef error fill:#f8d7da,stroke:#dc3545,stroke-width:3px,color:#721c24");
            AppendLine(source,
                "classDef unavailable fill:#e2e3e5,stroke:#6c757d,stroke-width:3px,color:#383d41");

            // Written only when something was taken, so no empty class list is emitted.
            if (_takenNodes.Count > 0)
                AppendLine(source, "class " + string.Join(",", _takenNodes) + " taken");

            foreach (var (node, statusClass) in _reached)
                AppendLine(source, "class " + node + " " + statusClass);

            if (_takenEdges.Count > 0)
            {
                AppendLine(source, "linkStyle "
                    + string.Join(",", _takenEdges.Select(i =>
                        i.ToString(CultureInfo.InvariantCulture)))
                    + " " + TakenStyle);
            }

            return source.ToString();
        }

        private static void AppendLine(StringBuilder source, string line)
        {
            // Each line starts with a newline and a four-space indent, so the source opens with
            // the header and ends without a trailing newline.
            source.Append('\n').Append("    ").Append(line);
        }
    }

    private enum NodeShape
    {
        Start,
        Decision,
        Outcome,
    }
}
