using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Application a monitor view watches, linked to its client information.
/// </summary>
public class Information
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;

    public int? ClientInformationId { get; set; }
}
