/*
 * Entity for the transport of a contract through a service; it holds a single TransportContractId
 * and also a TransportContracts collection.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Transport of a contract through a service.
/// </summary>
public class Transport
{
    public int TransportId { get; set; }

    public int ContractId { get; set; }

    public int ServiceId { get; set; }

    public virtual Service Service { get; set; } = null!;

    public int TransportContractId { get; set; }

    public virtual ICollection<TransportContract> TransportContracts { get; set; } = new List<TransportContract>();
}
