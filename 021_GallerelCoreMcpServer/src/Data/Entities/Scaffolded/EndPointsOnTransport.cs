using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Endpoint used by a transport contract.
/// </summary>
public class EndPointsOnTransport
{
    public int TransportContractId { get; set; }

    public int EndPointId { get; set; }

    public virtual EndPoint EndPoint { get; set; } = null!;
}
