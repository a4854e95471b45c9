/*
 * Adds an evaluation type to the thresholds inherited from Limit.
 */
namespace Gallerel.MonitoringAgent.DataPower.Models.Settings
{
    public class FreeLimit : Limit
    {
        public FreeEvaluationType EvaluationType { get; set; }
    }
}
