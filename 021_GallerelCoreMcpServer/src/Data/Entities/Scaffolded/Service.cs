/*
 * Entity for a service that may belong to a system, with its integration flows, service relations
 * and integrations as navigation collections.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Service of a system; integration flows and service relations point at it from both ends.
/// </summary>
public class Service
{
    public int ServiceId { get; set; }

    /// <summary>
    /// SystemId is nullable, so a service can exist without a system, and System is then null.
    /// </summary>
    public int? SystemId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public int Direction { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public DateTime Created { get; set; }

    public virtual System? System { get; set; }

    /// <summary>
    /// Integration flows and services relations each point at a service twice, so each gets two
    /// collections here: one for rows where this service is the destination or receiver, one for
    /// rows where it is the source or sender.
    /// </summary>
    public virtual ICollection<IntegrationFlow> IntegrationFlowDestinationServices { get; set; } = new List<IntegrationFlow>();

    public virtual ICollection<IntegrationFlow> IntegrationFlowSourceServices { get; set; } = new List<IntegrationFlow>();

    public virtual ICollection<ServicesRelation> ServicesRelationReceiveServices { get; set; } = new List<ServicesRelation>();

    public virtual ICollection<ServicesRelation> ServicesRelationSendServices { get; set; } = new List<ServicesRelation>();

    public virtual ICollection<Integration> Integrations { get; set; } = new List<Integration>();
}
