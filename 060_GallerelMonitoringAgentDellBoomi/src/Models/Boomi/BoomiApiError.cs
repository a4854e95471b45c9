/*
 * Exposes two fixed string codes as static read-only properties.
 */
namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi
{
    public class BoomiApiError
    {
        public static string HighApiError => "0";

        public static string SeverApiError => "1";
    }
}
