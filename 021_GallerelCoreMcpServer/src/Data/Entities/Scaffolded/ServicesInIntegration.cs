using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Links a service to an integration.
/// </summary>
public class ServicesInIntegration
{
    public int IntegrationId { get; set; }

    public int ServiceId { get; set; }

    public virtual Service Service { get; set; } = null!;
}
