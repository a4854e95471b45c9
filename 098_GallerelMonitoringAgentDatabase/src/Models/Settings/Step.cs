/*
 * Holds one job step's name, number, outcome flags and last-run text values as plain settable
 * properties, with no logic of its own.
 */
namespace Gallerel.MonitoringAgent.Database.Models.Settings
{
    public class Step
    {
        public string Name { get; set; }
        public int StepNumber { get; set; }
        public bool OutcomeFailed { get; set; }
        public bool OutcomeSucceeded { get; set; }
        public bool OutcomeRetry { get; set; }
        public bool OutcomeCanceled { get; set; }
        public bool OutcomeUnknow { get; set; }
        public string Lastrun { get; set; }

        public string RunDateUtc { get; set; }
    }
}
