using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Comment on a logged event.
/// </summary>
public class EventComment
{
    public int EventCommentId { get; set; }
}
