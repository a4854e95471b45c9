/*
 * Describes one schedule for display: its index, names and interval text.
 */
namespace Gallerel.MonitoringAgent.NonEvents.Models.ViewModels
{
    public class ScheduleViewModel
    {
        public string DisplayName { get; set; }
        
        public int Index { get; set; }
        
        public string Interval { get; set; }
        
        public string Name { get; set; }
    }
}
