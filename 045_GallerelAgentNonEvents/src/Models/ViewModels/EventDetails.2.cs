/*
 * Display data for one event row, mostly preformatted strings such as icon, log times, the search
 * field value and the time difference.
 */
namespace Gallerel.Agent.NonEvents.Models.ViewModels;

public class EventDetails
{
    public string EventIcon { get; set; } = string.Empty;
    public string EventIconTitle { get; set; } = string.Empty;
    /// <summary>
    /// The default! initialiser still gives null, so MessageType and EndPoint start null, while
    /// every string property starts empty.
    /// </summary>
    public object? MessageType { get; set; } = default!;
    public object? EndPoint { get; set; } = default!;
    public string LogDateTime { get; set; } = string.Empty;
    public string LogDateTimeUTC { get; set; } = string.Empty;
    public string SearchFieldValue { get; set; } = string.Empty;
    public string IsMissing { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;
    public string EventTimeDifference { get; set; } = string.Empty;
}
