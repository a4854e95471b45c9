/*
 * Type codes for pipeline configuration properties; each code is kept as a string, not a number.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    public static class PiplelineConfigurationPropertyType
    {
        public const string STRING = "8";
        public const string INTEGER = "3";
        public const string BOOLEAN = "11";
    }
}
