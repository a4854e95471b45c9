/*
 * Describes one integration with a name, optional description and web link, and activity and
 * deletion flags. Its collections attach contracts, custom fields, field values, flows,
 * landscapes, message views, services, metadata values and sources, each starting as an empty list
 * on a new instance. FromSystem, FromService, ToSystem and ToService hold the ends of the
 * integration as bare nullable ids with no navigation properties here, so the related rows are not
 * reachable from this class directly.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class Integration
{
    public int IntegrationId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public string? WebSite { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual ICollection<ContractsInIntegration> ContractsInIntegrations { get; set; } = new List<ContractsInIntegration>();

    public virtual ICollection<CustomFieldsInIntegration> CustomFieldsInIntegrations { get; set; } = new List<CustomFieldsInIntegration>();

    /// <summary>
    /// Values of the generic integration fields, one row per field value for this integration.
    /// </summary>
    public virtual ICollection<IntegrationFieldValue> IntegrationFieldValues { get; set; } = new List<IntegrationFieldValue>();

    public virtual ICollection<IntegrationFlow> IntegrationFlows { get; set; } = new List<IntegrationFlow>();

    public virtual ICollection<IntegrationLandscape> IntegrationLandscapes { get; set; } = new List<IntegrationLandscape>();

    public virtual ICollection<IntegrationsInMessageView> IntegrationsInMessageViews { get; set; } = new List<IntegrationsInMessageView>();

    public virtual ICollection<ServicesInIntegration> ServicesInIntegrations { get; set; } = new List<ServicesInIntegration>();

    public virtual ICollection<MetadataValuesOnIntegration> MetadataValuesOnIntegrations { get; set; } = new List<MetadataValuesOnIntegration>();

    public int? FromSystem { get; set; }

    public int? FromService { get; set; }

    public int? ToSystem { get; set; }

    public int? ToService { get; set; }

    public virtual ICollection<IntegrationSource> Sources { get; set; } = new List<IntegrationSource>();

    /// <summary>
    /// Navigation only; this class declares no id property for it.
    /// </summary>
    public virtual RuntimeIntegrationType? RuntimeIntegrationType { get; set; }
}
