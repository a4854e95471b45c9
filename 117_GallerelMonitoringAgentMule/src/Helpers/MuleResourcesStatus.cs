/*
 * Maps Mule status strings onto the agent's ResourceStatusCode, with one method for applications
 * and one for servers, and sets the status and a log text through ref parameters. Branches are
 * tested in order and the first match wins. When no listed state matches, both ref values keep
 * whatever the caller passed in.
 */
namespace Gallerel.MonitoringAgent.Mule.Helpers
{
    using Gallerel.Libraries.Common.Generic;
    using Gallerel.Libraries.Contracts.DataContracts;
    using Gallerel.MonitoringAgent.Mule.Models;

    public class MuleResourcesStatus
    {
        /// <summary>
        /// The first branch can fire only when the caller supplies DEPLOYMENT_FAILED as the
        /// previous state; without it, a STOPPED application falls through to the general error
        /// branch.
        /// </summary>
        public static void GetMuleApplicationStatus(string applicationStatus, ref ResourceStatusCode status, ref string logText, string lastReportedStatus = "")
        {
            // Error
            if (Strings.Compare(applicationStatus, ApplicationStates.STOPPED, true) && Strings.Compare(lastReportedStatus, ApplicationStates.DEPLOYMENT_FAILED, true))
            {
                // This check must stay before the general error branch, which also matches STOPPED
                // and would then report the raw state instead of "Deployment failed".
                status = ResourceStatusCode.Error;
                logText = "Deployment failed";
            }
            else if (
                Strings.Compare(applicationStatus, ApplicationStates.STOPPED, true) ||
                Strings.Compare(applicationStatus, ApplicationStates.DESTROYED, true) ||
                Strings.Compare(applicationStatus, ApplicationStates.DEPLOYMENT_FAILURE, true) ||
                Strings.Compare(applicationStatus, ApplicationStates.NOT_Running, true) ||
                Strings.Compare(applicationStatus, ApplicationStates.Undeployed, true))
            {
                status = ResourceStatusCode.Error;
                // The raw state becomes the log text, so a DESTROYED application, for example, is
                // reported as Error with its state string.
                logText = applicationStatus;
            }
            // Unknown
            else if (
                Strings.Compare(applicationStatus, ApplicationStates.STARTING, true) ||
                Strings.Compare(applicationStatus, ApplicationStates.STOPPING, true) ||
                Strings.Compare(applicationStatus, ApplicationStates.Deploying, true))
            {
                // Transitional states map to Initializing rather than Error, so a start, stop or
                // deployment that is still in progress is not reported as a fault.
                status = ResourceStatusCode.Initializing;
                logText = applicationStatus;
            }
            // Ok
            else if (
                Strings.Compare(applicationStatus, ApplicationStates.STARTED, true) ||
                Strings.Compare(applicationStatus, ApplicationStates.RUNNING, true) ||
                Strings.Compare(applicationStatus, ApplicationStates.UPDATED, true))
            {
                status = ResourceStatusCode.Ok;
                // Healthy states clear any earlier log text.
                logText = "";
            }
        }

        /// <summary>
        /// Here Connected counts as Initializing, not Ok, and only Running clears the log text;
        /// states not listed leave both status and logText untouched.
        /// </summary>
        public static void GetMuleServerStatus(string applicationStatus, ref ResourceStatusCode status, ref string logText)
        {
            // Error
            if (Strings.Compare(applicationStatus, ServerStates.Disconnected, true))
            {
                status = ResourceStatusCode.Error;
                logText = applicationStatus;
            }
            // Unknown, initializing
            else if (
                Strings.Compare(applicationStatus, ServerStates.Created, true) ||
                Strings.Compare(applicationStatus, ServerStates.Connected, true))
            {
                status = ResourceStatusCode.Initializing;
                logText = applicationStatus;
            }
            // Ok
            else if (
                Strings.Compare(applicationStatus, ServerStates.Running, true))
            {
                status = ResourceStatusCode.Ok;
                logText = "";
            }
        }
    }
}
