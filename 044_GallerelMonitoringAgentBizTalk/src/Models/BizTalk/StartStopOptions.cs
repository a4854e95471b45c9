/*
 * Groups boolean switches into three sets by name prefix: application start options, partial stop
 * options and a single full stop terminate option. Every switch defaults to false, and nothing in
 * this class acts on them.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.BizTalk
{
    public class StartStopOptions
    {
        public bool ApplicationStartOrchestrations { get; set; }
        public bool ApplicationStartSendPorts { get; set; }
        public bool ApplicationStartSendPortGroups { get; set; }
        public bool ApplicationStartReceiveLocations { get; set; }
        public bool ApplicationDeployPolicies { get; set; }
        public bool ApplicationHostInstances { get; set; }
        public bool ApplicationResumeSuspended { get; set; }

        public bool PartialStopAllowRunning { get; set; }
        public bool PartialSuspendRunning { get; set; }

        public bool FullStopTerminate { get; set; }
    }
}
