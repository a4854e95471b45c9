using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Status code a log agent source reports.
/// </summary>
public class LogStatusCode
{
    public int LogStatusCodeId { get; set; }
}
