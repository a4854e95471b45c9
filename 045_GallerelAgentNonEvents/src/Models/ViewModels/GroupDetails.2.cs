/*
 * Display data for one group: its field names and values as text, its events, time-difference
 * text, icon, exclusion markers, index and diagram.
 */
using Gallerel.Agent.NonEvents.Helpers.Mermaid;
using System.Collections.Generic;

namespace Gallerel.Agent.NonEvents.Models.ViewModels;

public class GroupDetails
{
    public string Fields { get; set; } = string.Empty;
    public string Values { get; set; } = string.Empty;
    public List<EventDetails> Events { get; set; } = new();
    public string TimeDifference { get; set; } = string.Empty;
    public string Icon { get; set; } = string.Empty;
    public string IconTitle { get; set; } = string.Empty;
    /// <summary>
    /// ExcludedByClearTime is a flag but ExcludedByIgnoreDate is text. Diagram starts as
    /// MermaidDiagram.None rather than null.
    /// </summary>
    public bool ExcludedByClearTime { get; set; }
    public string ExcludedByIgnoreDate { get; set; } = string.Empty;
    public string TimeDifferenceTotal { get; set; } = string.Empty;
    public int Index { get; set; }
    public MermaidDiagram Diagram { get; set; } = MermaidDiagram.None;
}
