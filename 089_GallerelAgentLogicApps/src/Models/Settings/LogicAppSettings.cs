/*
 * Pairs a Logic App name with its configured clear date-time text.
 */
namespace Gallerel.Agent.LogicApps.Models.Settings
{
    public class LogicAppSettings
    {
        public string Name { get; set; }

        public string ClearDateTime { get; set; }
    }
}
