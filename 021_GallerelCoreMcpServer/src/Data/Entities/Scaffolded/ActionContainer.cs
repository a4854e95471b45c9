using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Container that picks up files for a group, from a drop folder or a port.
/// </summary>
public class ActionContainer
{
    public int Id { get; set; }

    public int ActionContainerGroupId { get; set; }

    public bool Online { get; set; }

    public int? Port { get; set; }

    public string? Dropfolder { get; set; }
}
