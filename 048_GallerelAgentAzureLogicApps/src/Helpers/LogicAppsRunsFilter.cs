/*
 * Holds one settable Filter string and nothing else.
 */
namespace Gallerel.Agent.AzureLogicApps.Helpers
{
    public class LogicAppsRunsFilter
    {
        public string Filter { get; set; }
    }
}
