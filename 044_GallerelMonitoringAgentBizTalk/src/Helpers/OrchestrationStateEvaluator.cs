/*
 * Turns a BizTalkOrchestration into a status code and a log text by running checks in a fixed
 * order, where the first match wins: a null orchestration, then a host id with no host name, then
 * a missing host or unbound ports, and only then the Status value together with the host instance
 * count. BuildUnboundText writes the text for the binding case, naming each problem found.
 */
using Microsoft.BizTalk.ExplorerOM;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    // Maps the BizTalk orchestration state to a resource status.
    internal static class OrchestrationStateEvaluator
    {
        /// <summary>
        /// Shared fixed texts returned for the plain outcomes; the enlisted and unenlisted texts
        /// may get a host-instance note appended.
        /// </summary>
        internal const string StartedText = "Started";
        internal const string EnlistedText = "Orchestration is enlisted/Stopped. Orchestration does not currently process any messages";
        internal const string UnenlistedText = "Orchestration is unenlisted. It has no subscriptions, so messages for it fail routing";
        internal const string UnknownText = "Orchestration state is unknown";

        /// <summary>
        /// Because the missing-host check comes first, an orchestration with both a dangling host
        /// id and unbound ports reports only the missing host.
        /// </summary>
        public static (ResourceStatusCode StatusCode, string LogText) Evaluate(BizTalkOrchestration orchestration)
        {
            if (orchestration == null)
            {
                return (ResourceStatusCode.UnAvailable, UnknownText);
            }

            // A host id that no longer resolves to an existing host is an error: BizTalk cannot run the orchestration.
            if (orchestration.HostId.HasValue && string.IsNullOrWhiteSpace(orchestration.HostName))
            {
                return (ResourceStatusCode.Error,
                    $"Orchestration is bound to a host that does not exist (host id {orchestration.HostId.Value}). " +
                    "BizTalk cannot run it. Bind it to an existing host, in the BizTalk Administration Console or with corrected bindings");
            }

            // Without a host binding, or with unbound logical ports, the orchestration cannot be enlisted or started.
            var noHostBinding = !orchestration.HostId.HasValue;
            // Either signal is enough: a positive PortStatus count or a non-blank list of port
            // names.
            var unboundPorts = orchestration.PortStatus > 0 || !string.IsNullOrWhiteSpace(orchestration.UnboundPorts);

            if (noHostBinding || unboundPorts)
            {
                return (ResourceStatusCode.Error, BuildUnboundText(orchestration, noHostBinding, unboundPorts));
            }

            // The note starts with ". " so it closes the preceding constant text; it is empty when
            // the host has at least one instance.
            var noHostInstanceNote = orchestration.HostInstanceCount > 0
                ? string.Empty
                : $". Host '{orchestration.HostName}' has no host instances, so nothing can process its messages";

            switch (orchestration.Status)
            {
                case (int)OrchestrationStatus.Started:
                    // Started with zero host instances is raised to Error, because no instance can
                    // process the orchestration's messages.
                    if (orchestration.HostInstanceCount <= 0)
                    {
                        return (ResourceStatusCode.Error,
                            $"Orchestration is started, but host '{orchestration.HostName}' has no host instances, so nothing processes its messages. " +
                            "Add a host instance or bind it to another host");
                    }

                    return (ResourceStatusCode.OK, StartedText);

                case (int)OrchestrationStatus.Enlisted:
                    // Enlisted stays a Warning even with no host instances; only the note is
                    // added.
                    return (ResourceStatusCode.Warning, EnlistedText + noHostInstanceNote);

                case (int)OrchestrationStatus.Unenlisted:
                    return (ResourceStatusCode.Error, UnenlistedText + noHostInstanceNote);

                // Any Status value other than the three handled ones, including unexpected
                // integers, is reported as UnAvailable.
                default:
                    return (ResourceStatusCode.UnAvailable, UnknownText);
            }
        }

        /// <summary>
        /// Example: noHost true, PortStatus 2 and no port names give "…until it is bound: no host
        /// is selected; 2 logical port(s) not bound to a physical port".
        /// </summary>
        private static string BuildUnboundText(BizTalkOrchestration orchestration, bool noHost, bool unboundPorts)
        {
            var text = "Orchestration is unenlisted (Unbound) and cannot be enlisted or started until it is bound:";

            if (noHost)
            {
                text += " no host is selected";
            }

            if (unboundPorts)
            {
                var port = string.IsNullOrWhiteSpace(orchestration.UnboundPorts)
                    ? $"{orchestration.PortStatus} logical port(s)"
                    : $"logical port(s) {orchestration.UnboundPorts}";

                // The semicolon appears only when the host part was already written, so a text
                // with only the port part has no stray separator.
                text += (noHost ? ";" : string.Empty) + $" {port} not bound to a physical port";
            }

            return text;
        }
    }
}
