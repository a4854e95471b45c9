/*
 * Threshold values for a full interval as a caller sends them. The time span and clear date stay
 * unparsed strings, and the text fields default to empty rather than null.
 */
namespace Gallerel.Agent.NonEvents.Models.Requests;

public class FullIntervalThresholdData
{
    public string TimeSpan { get; set; } = string.Empty;
    public int WarningMin { get; set; }
    public int WarningMax { get; set; }
    public int ErrorMin { get; set; }
    public int ErrorMax { get; set; }
    public string Description { get; set; } = string.Empty;
    public string ClearDateTimeUTC { get; set; } = string.Empty;
    public string WarningLogText { get; set; } = string.Empty;
    public string ErrorLogText { get; set; } = string.Empty;
}
