/*
 * Configures a BizTalk log agent tied to one LogAgentSource. It holds management and DTA database
 * and server names, polling intervals and a tracking flag for endpoint sync, caps on copied events
 * and data rows, active and deleted flags and audit fields.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class BizTalkLogAgent
{
    public int BizTalkLogAgentId { get; set; }

    public int LogAgentSourceId { get; set; }

    public string MgmtDatabaseName { get; set; } = null!;

    public string MgmtServerName { get; set; } = null!;

    public string DTADatabaseName { get; set; } = null!;

    public string DTAServerName { get; set; } = null!;

    public int SyncEndPointsPollingInterval { get; set; }

    public bool SyncEndPointsTracking { get; set; }

    public int CopyTrackedEventsAndDataPollingInterval { get; set; }

    /// <summary>
    /// These are plain ints with no range checks here, so callers must enforce any limits on these
    /// counts.
    /// </summary>
    public int MaxNumberOfEvents { get; set; }

    public int MaxNumberOfDataRows { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public DateTime Changed { get; set; }

    public string ChangedBy { get; set; } = null!;

    public byte[] Timestamp { get; set; } = null!;

    public virtual LogAgentSource LogAgentSource { get; set; } = null!;
}
