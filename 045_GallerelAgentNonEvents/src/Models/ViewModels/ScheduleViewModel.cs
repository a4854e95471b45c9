/*
 * One schedule row for the pages: its position, name, display name and interval text.
 */
namespace Gallerel.Agent.NonEvents.Models.ViewModels
{
    public class ScheduleViewModel
    {
        public int Index { get; set; }
        public string DisplayName { get; set; } = string.Empty;
        public string Interval { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
    }
}
