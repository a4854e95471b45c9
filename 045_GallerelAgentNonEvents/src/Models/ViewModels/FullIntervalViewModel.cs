/*
 * Extends the monthly view page with clear-date text, ignore dates, and counts of evaluated events
 * and of events excluded by clear time. The constructor resets Schedules to a fresh empty list,
 * repeating the base initializer.
 */
namespace Gallerel.Agent.NonEvents.Models.ViewModels
{
    public class FullIntervalViewModel : MonthlyIntervalViewModel
    {
        public FullIntervalViewModel()
        {
            Schedules = new List<ScheduleViewModel>();
        }

        public string ClearDate { get; set; } = string.Empty;

        public string ClearDateUntilMidnight { get; set; } = string.Empty;

        public List<EventGroupListResult.IgnoreDate> IgnoreDates { get; set; } = new List<EventGroupListResult.IgnoreDate>();

        public string NonEventView { get; set; } = string.Empty;

        public long NumberOfEvaluatedEvents { get; set; }

        public long NumberOfEventsExcludedByClearTime { get; set; }
    }
}
