/*
 * Names application state strings as static read-only properties, with each getter returning the
 * same string literal on every call.
 */
namespace Gallerel.MonitoringAgent.Mule.Models
{
    public static class ApplicationStates
    {
        public static string CREATED { get { return "CREATED"; } }
        public static string INITIALISED { get { return "INITIALISED"; } }
        public static string DESTROYED { get { return "DESTROYED"; } }
        public static string DEPLOYMENT_FAILURE { get { return "DEPLOYMENT_FAILURE"; } }
        public static string DEPLOYMENT_FAILED { get { return "DEPLOYMENT_FAILED"; } }
        /// <summary>
        /// This value, like Undeploying and Deploying, is mixed case, so a case-sensitive
        /// comparison with an upper-case status string will not match it.
        /// </summary>
        public static string Undeployed { get { return "Undeployed"; } }
        public static string STARTED { get { return "STARTED"; } }
        public static string RUNNING { get { return "RUNNING"; } }
        public static string UPDATED { get { return "UPDATED"; } }
        public static string STARTING { get { return "STARTING"; } }
        public static string STOPPING { get { return "STOPPING"; } }
        public static string Undeploying { get { return "Undeploying"; } }
        public static string Deploying { get { return "Deploying"; } }
        public static string STOPPED { get { return "STOPPED"; } }
        /// <summary>
        /// The returned text has a space and differs from the property name, unlike the other
        /// properties.
        /// </summary>
        public static string NOT_Running { get { return "Not Running"; } }
    }
}
