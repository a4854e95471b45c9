/*
 * Holds the display data for one change-summary segment as plain settable members. Every string
 * starts empty and the event list starts as an empty list, so a view can read any member without
 * null checks.
 */
namespace Gallerel.Agent.NonEvents.Models.ViewModels;

/// <summary>
/// One configured segment (existing-event or non-event) for a change summary.
/// </summary>
public class NonEventDiagnosticsSegment
{
    public string VerdictLabel { get; set; } = string.Empty;

    public string Reason { get; set; } = string.Empty;

    public string Icon { get; set; } = string.Empty;

    /// <summary>Localised count display (e.g. "2 400 events"); empty when not counted.</summary>
    public string CountDisplay { get; set; } = string.Empty;

    /// <summary>Localised "and n more events." notice; empty when not applicable.</summary>
    public string MoreNotice { get; set; } = string.Empty;

    public bool Counted { get; set; }

    public long Count { get; set; }

    /// <summary>Event rows; never null.</summary>
    public List<NonEventDiagnosticsEvent> Events { get; set; } = [];

    /// <summary>
    /// This flag is stored on its own rather than computed from Events, so whoever fills the
    /// segment must keep the two in agreement.
    /// </summary>
    public bool HasEvents { get; set; }

    /// <summary>The report variable name being built for this segment.</summary>
    public string LinkVariable { get; set; } = string.Empty;

    /// <summary>Log View query suffix; empty when not applicable.</summary>
    public string LogViewIdHrefQuery { get; set; } = string.Empty;

    /// <summary>Per-event Log View link HTML; empty when not applicable.</summary>
    public string LogViewIdHref { get; set; } = string.Empty;
}
