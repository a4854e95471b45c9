/*
 * Holds the two HTML boolean attribute names, disabled and checked, as constants.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.Constants
{
    public static class HtmlConstants
    {
        public const string DISABLED = "disabled";
        public const string CHECKED = "checked";
    }
}
