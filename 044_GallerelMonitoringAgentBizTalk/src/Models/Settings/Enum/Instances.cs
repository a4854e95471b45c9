/*
 * Supplies fixed lowercase text labels for six instance states, each a read-only static property
 * returning the same string literal on every call.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.Settings.Enum
{
    public static class Instances
    {
        public static string Suspended
        {
            get { return "suspended instances"; }
        }

        public static string Active
        {
            get { return "active instances"; }
        }

        public static string Dehydrated
        {
            get { return "dehydrated instances"; }
        }

        public static string Scheduled
        {
            get { return "scheduled instances"; }
        }

        /// <summary>
        /// Unlike the property name, the returned label splits the words with spaces, giving "ready
        /// to run instances".
        /// </summary>
        public static string ReadyToRun
        {
            get { return "ready to run instances"; }
        }

        public static string Retrying
        {
            get { return "retrying instances"; }
        }
    }
}
