/*
 * Wraps one date to be ignored, stored as text.
 */
namespace Gallerel.MonitoringAgent.NonEvents.Models
{
    public class IgnoreDate
    {
        public string Date { get; set; }
    }
}
