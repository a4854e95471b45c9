using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Groups the action containers that collect for a client.
/// </summary>
public class CollectionGrouping
{
    public int Id { get; set; }

    public int ClientInformationId { get; set; }

    public virtual ClientInformation? ClientInformation { get; set; }

    public int ActionContainerGroupId { get; set; }
}
