using System;
using System.Collections.Generic;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent;

namespace Gallerel.Agent.NonEvents.Helpers.Mermaid;

/// <summary>
/// Immutable decision gate.
/// </summary>
/// <param name="Question">Question text of the gate, e.g. "incomingCount = 0?"</param>
/// <param name="StopText">Text used when the gate stops evaluation.</param>
/// <param name="Stops">True if reaching this gate ends the chart.</param>
/// <param name="StopsOnYes">If true, the Yes-answer stops evaluation; if false, the No-answer does.</param>
public sealed record NonEventDecisionGate(
    string Question,
    string StopText,
    bool Stops,
    bool StopsOnYes = true);

/// <summary>
/// Parameter bundle for rendering a decision chart. Carries both the gate list and the
/// values used when the chart is built.
/// </summary>
/// <param name="Title">Flowchart title.</param>
/// <param name="Gates">Ordered gate list.</param>
/// <param name="Count">Number of messages observed.</param>
/// <param name="Thresholds">Resolved thresholds.</param>
/// <param name="WindowEndUtc">Window end anchor.</param>
/// <param name="Now">Wall-clock evaluation time.</param>
/// <param name="WindowEnd">Human-readable window-end label (e.g. "Now").</param>
public sealed record NonEventDecisionInput(
    string Title,
    IReadOnlyList<NonEventDecisionGate> Gates,
    long? Count,
    NonEventThresholds Thresholds,
    DateTimeOffset WindowEndUtc,
    DateTimeOffset Now,
    string WindowEnd);
