/*
 * Caller input for saving a partial interval. It mirrors PartialInterval, except that Type is a
 * plain int, the clear date is a string, and every reference is nullable.
 */
using Gallerel.Agent.NonEvents.Models.Settings;

namespace Gallerel.Agent.NonEvents.Models.Requests;

public class PartialIntervalSaveData
{
    public string? NameFromView { get; set; }
    public string? DisplayName { get; set; }
    public string? FloatingTimeSpan { get; set; }
    public DayTime? Start { get; set; }
    public DayTime? End { get; set; }
    public MinMax? Warning { get; set; }
    public MinMax? Error { get; set; }
    public DaysOfWeek? DaysOfWeek { get; set; }
    public int Type { get; set; }
    public string? ClearDate { get; set; }
}
