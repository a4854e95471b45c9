/*
 * A named queue that carries its own quota and time limits for validation.
 */
namespace Gallerel.MonitoringAgent.IBMMQ.Models.Settings
{
    public class SpecificQueue : QuotaTimeLimit
    {
        public string Name { get; set; }

        public string Description { get; set; }
    }
}
