/*
 * Join row linking an endpoint to a transport contract; unlike the other join rows it records only
 * who created it and when, with no changed stamps.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class EndPointsInTransportContract
{
    public int EndPointId { get; set; }

    public int TransportContractId { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual EndPoint EndPoint { get; set; } = null!;

    public virtual TransportContract TransportContract { get; set; } = null!;
}
