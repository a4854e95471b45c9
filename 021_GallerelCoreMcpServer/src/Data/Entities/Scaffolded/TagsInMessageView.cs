using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Links a tag to a message view.
/// </summary>
public class TagsInMessageView
{
    public int TagId { get; set; }

    public int MessageViewId { get; set; }
}
