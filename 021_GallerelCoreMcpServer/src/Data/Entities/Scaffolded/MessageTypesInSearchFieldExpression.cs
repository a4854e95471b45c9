/*
 * Joins a message type to a search field expression by their ids, recording only the creator,
 * creation time and a timestamp, with navigations to both sides.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class MessageTypesInSearchFieldExpression
{
    public int MessageTypeId { get; set; }

    public int SearchFieldExpressionId { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public byte[]? Timestamp { get; set; }

    public virtual MessageType MessageType { get; set; } = null!;

    public virtual SearchFieldExpression SearchFieldExpression { get; set; } = null!;
}
