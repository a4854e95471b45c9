/*
 * Describes one log database: a required Server and Database, an optional Host, flags for cloud,
 * remote and read-only, and a StartDate with a nullable EndDate, so a row may have no end date.
 * MessageTypesInLogDatabasesToReindices lists message types linked to this database for
 * reindexing.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class LogTable
{
    public int LogTableId { get; set; }

    public string Server { get; set; } = null!;

    public string? Host { get; set; }

    public bool IsCloudServer { get; set; }

    public bool IsRemoteServer { get; set; }

    public string Database { get; set; } = null!;

    public bool IsReadOnly { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime? EndDate { get; set; }

    public string? Description { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual ICollection<MessageTypesInLogDatabasesToReindex> MessageTypesInLogDatabasesToReindices { get; set; } = new List<MessageTypesInLogDatabasesToReindex>();
}
