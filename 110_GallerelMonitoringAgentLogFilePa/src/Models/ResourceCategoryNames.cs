/*
 * Category names for log file event resources and content file resources.
 */
namespace Gallerel.MonitoringAgent.LogFileParser.Models
{
    public static class ResourceCategoryNames
    {
        public const string LOGFILEEVENTS = "Log File Events";

        public const string CONTENTFILE = "Content File";
    }
}
