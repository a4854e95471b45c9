/*
 * Gathers fixed strings used as configuration keys and labels; because they are const, their
 * values are compiled into callers, so changing one needs every referencing assembly rebuilt.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.Constants
{
    public static class ConfigurationConstants
    {
        public const string HEALTH_CHECK_CONFIGURATION = "HealthCheckConfiguration";
        public const string ASSEMBLIES = "Assemblies";
        public const string EXCEPTION_TEMPLATE = "Exception";
        public const string MISSING_APPLICATION_NAME = "Missing Application Name";
        public const string SUSPENDED = "Suspended";
    }
}
