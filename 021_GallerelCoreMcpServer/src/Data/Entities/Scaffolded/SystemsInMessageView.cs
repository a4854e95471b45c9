using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Links a system to a message view.
/// </summary>
public class SystemsInMessageView
{
    public int SystemId { get; set; }

    public int MessageViewId { get; set; }
}
