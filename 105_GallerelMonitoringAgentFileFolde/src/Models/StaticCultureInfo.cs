/*
 * Holds the "sv-SE" culture name in a read-only static field.
 */
namespace Gallerel.MonitoringAgent.FileFolder.Models
{
    public static class StaticCultureInfo
    {
        public static readonly string svSE = "sv-SE";
    }
}
