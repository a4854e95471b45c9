/*
 * Describes one BizTalk host on a server: its identity, type, tracking and state, the applications
 * it serves, and counts of its orchestrations, receive locations and send ports.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

using System.Collections.Generic;

public class BizTalkServiceHost : ServerScoped
{
    public List<BizTalkApplication> Applications { get; set; }

    public string ClusterName { get; set; }

    public string Description { get; set; }

    public string Host { get; set; }

    public int HostId { get; set; }

    public int HostTracking { get; set; }

    public int HostType { get; set; }

    public bool IsDisabled { get; set; }

    public bool IsHost32BitOnly { get; set; }

    /// <summary>
    /// Nullable, so a null here is distinct from false.
    /// </summary>
    public bool? IsRunning { get; set; }

    public string NTGroupName { get; set; }

    public int NumberOfOrchestrations { get; set; }

    public int NumberOfReceiveLocations { get; set; }

    public int NumberOfSendPorts { get; set; }
}
