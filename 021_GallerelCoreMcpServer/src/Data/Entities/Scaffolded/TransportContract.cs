using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Transport contract that contracts, endpoints and message types hang on.
/// </summary>
public class TransportContract
{
    public int TransportContractId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }
}
