/*
 * Links a source service to a destination service within an integration; both service ids and the
 * integration id are nullable, and both service navigations point at Service. IsInitiatingService
 * is a flag kept on the flow row itself.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class IntegrationFlow
{
    public int IntegrationFlowId { get; set; }

    public int? SourceServiceId { get; set; }

    public int? DestinationServiceId { get; set; }

    public int? IntegrationId { get; set; }

    public bool IsInitiatingService { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual Service? DestinationService { get; set; }

    public virtual Integration? Integration { get; set; }

    public virtual Service? SourceService { get; set; }
}
