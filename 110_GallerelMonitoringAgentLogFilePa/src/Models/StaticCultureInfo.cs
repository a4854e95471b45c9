/*
 * Holds the culture name "sv-SE" as one shared, read-only string.
 */
namespace Gallerel.MonitoringAgent.LogFileParser.Models
{
    public static class StaticCultureInfo
    {
        public static readonly string svSE = "sv-SE";
    }
}
