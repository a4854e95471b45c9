/*
 * Caller input for saving a monthly interval, shaped like MonthlyInterval but with a clear date
 * string and nullable thresholds.
 */
using Gallerel.Agent.NonEvents.Models.Settings;

namespace Gallerel.Agent.NonEvents.Models.Requests;

public class MonthlyIntervalSaveData
{
    public string? NameFromView { get; set; }
    public string? Description { get; set; }
    public int StartDay { get; set; }
    public int EndDay { get; set; }
    public MinMax? Warning { get; set; }
    public MinMax? Error { get; set; }
    public string? ClearDateTime { get; set; }
}
