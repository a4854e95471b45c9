/*
 * Adds the partial-interval type, weekdays, floating span and a sliding-window flag to the full
 * interval page. Each can only be set inside the assembly.
 */
namespace Gallerel.Agent.NonEvents.Models.ViewModels
{
    public class PartialIntervalViewModel : FullIntervalViewModel
    {
        public string FloatingTimeSpan { get; internal set; } = String.Empty;
        public string PartialIntervalType { get; internal set; } = String.Empty;
        public string SelectedWeekdays { get; internal set; } = String.Empty;
        public bool IsSlidingWindow { get; internal set; }
    }
}
