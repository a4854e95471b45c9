using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Links a source to a message view.
/// </summary>
public class SourcesInMessageView
{
    public int SourceId { get; set; }

    public int MessageViewId { get; set; }
}
