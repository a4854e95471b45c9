using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Kind of runtime an integration runs on.
/// </summary>
public class RuntimeIntegrationType
{
    public int RuntimeIntegrationTypeId { get; set; }

    public string Name { get; set; } = null!;
}
