/*
 * Pairs a message type with a log database by id, recording creator and creation time. The
 * LogDatabase navigation is typed LogTable, although its id is named LogDatabaseId.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class MessageTypesInLogDatabasesToReindex
{
    public int MessageTypeId { get; set; }

    public int LogDatabaseId { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public byte[]? Timestamp { get; set; }

    public virtual LogTable LogDatabase { get; set; } = null!;

    public virtual MessageType MessageType { get; set; } = null!;
}
