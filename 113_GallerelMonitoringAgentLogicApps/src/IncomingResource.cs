/*
 * Carries a resource name together with its category and application names.
 */
namespace Gallerel.MonitoringAgent.LogicApps
{
    public class IncomingResource
    {
        public string resourceName { get; set; }
        public string categoryName { get; set; }
        public string applicationName { get; set; }
    }
}
