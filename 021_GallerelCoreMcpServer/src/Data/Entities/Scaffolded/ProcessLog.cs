using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Process log of a resource, naming its application and category.
/// </summary>
public class ProcessLog
{
    public int ProcessLogId { get; set; }

    public virtual Application? Application { get; set; }

    public virtual Category? Category { get; set; }
}
