/*
 * Definition of a named extra field for integrations; IntegrationFieldValues holds the values
 * stored for it, each tied to an integration, so the field is defined once and filled in per
 * integration.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class IntegrationField
{
    public int IntegrationFieldId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual ICollection<IntegrationFieldValue> IntegrationFieldValues { get; set; } = new List<IntegrationFieldValue>();
}
