using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models;

/// <summary>
/// Track Suppress and Comment for a suspended instance.
/// </summary>
public class SuspendedInstanceMgmtInfo
{
    public bool HasComments { get; set; }
    public bool Suppress { get; set; }
    public Guid SuspendedInstanceId { get; set; }
}
