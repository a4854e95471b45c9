/*
 * Per-logic-app settings; ViewModelLogicAppRuns parses ClearDateTime with DateTime.Parse when it
 * is not blank.
 */
namespace Gallerel.MonitoringAgent.LogicApps.Models.Settings
{
    public class LogicAppSettings
    {
        public string Name { get; set; }
        public string ClearDateTime { get; set; }
    }
}
