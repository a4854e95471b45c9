/*
 * Fixed template names as constants; a lookup by name must use these exact strings, including the
 * leading underscore.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.Constants
{
    public static class TemplateConstants
    {
        public const string COMMON_SCRIPTS = "_CommonScripts";
        public const string TRACKING = "Tracking";
        public const string DETAILS = "Details";
        public const string MANAGE_INSTANCES = "ManageInstances";
        public const string ERROR = "Error";
    }
}
