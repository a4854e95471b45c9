/*
 * Holds the integer warning and error limits that the settings models inherit.
 */
namespace Gallerel.MonitoringAgent.WebServices.Models.Data
{
    public class CountThreshold
    {
        public int WarningLimit { get; set; }
        public int ErrorLimit { get; set; }
    }
}
