using System.Collections.Generic;

namespace Gallerel.Agent.NonEvents.Models.ViewModels;

public class FullIntervalViewModel : MonthlyIntervalViewModel
{
    public string ClearDate { get; set; } = string.Empty;
    public List<EventGroupListResult.IgnoreDate> IgnoreDates { get; set; } = new();
    public string NonEventView { get; set; } = string.Empty;
    public FullIntervalViewModel() : base()
    {
        // Runs after the base constructor and resets Schedules to an empty collection, so a full
        // interval starts with no schedules.
        Schedules = [];
    }

    /// <summary>
    /// The number of monitored events after ignore dates and clear time filtering.
    /// </summary>
    public long NumberOfEvaluatedEvents { get; set; }

    /// <summary>
    /// The number of events excluded because their timestamp falls before the clear date/time.
    /// </summary>
    public long NumberOfEventsExcludedByClearTime { get; set; }
}
