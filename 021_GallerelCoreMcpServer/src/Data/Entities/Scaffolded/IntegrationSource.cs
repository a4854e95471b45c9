using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Service an integration takes its messages from.
/// </summary>
public class IntegrationSource
{
    public int IntegrationSourceId { get; set; }

    public int IntegrationId { get; set; }

    public int ServiceId { get; set; }
}
