/*
 * Date format strings with seven fractional-second digits; the second adds a 'T' separator and
 * time zone information.
 */
namespace Gallerel.MonitoringAgent.LogicApps.Models
{
    public class Constants
    {
        public const string DATEFORMAT = "yyyy-MM-dd HH:mm:ss.fffffff";
        public const string DATEFORMATWITHZONE = "yyyy-MM-ddTHH:mm:ss.fffffff%K";
    }
}
