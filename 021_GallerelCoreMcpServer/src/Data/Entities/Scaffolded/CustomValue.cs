/*
 * Holds one stored value for a custom field: text in Value, an optional description and web link,
 * and optionally raw bytes in File, with activity and deletion flags and audit stamps.
 * CustomFieldId and CustomMetaDataId are nullable and match nullable navigation properties, so a
 * value may exist without either parent. The eight link collections tie the same value to
 * articles, contracts, end points, integrations, message types, resources, services and systems
 * through join rows, so one value can be shared by many items.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class CustomValue
{
    public int CustomValueId { get; set; }

    public int? CustomFieldId { get; set; }

    public int? CustomMetaDataId { get; set; }

    public string? Value { get; set; }

    public string? Description { get; set; }

    public string? WebSite { get; set; }

    public byte[]? File { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    /// <summary>
    /// Declared non-nullable but initialised with null!, which only silences the compiler warning;
    /// the property holds null until something assigns it.
    /// </summary>
    public byte[] Timestamp { get; set; } = null!;

    public virtual CustomField? CustomField { get; set; }

    public virtual CustomMetaData? CustomMetaData { get; set; }

    public virtual ICollection<CustomFieldsInArticle> CustomFieldsInArticles { get; set; } = new List<CustomFieldsInArticle>();

    public virtual ICollection<CustomFieldsInContract> CustomFieldsInContracts { get; set; } = new List<CustomFieldsInContract>();

    public virtual ICollection<CustomFieldsInEndPoint> CustomFieldsInEndPoints { get; set; } = new List<CustomFieldsInEndPoint>();

    public virtual ICollection<CustomFieldsInIntegration> CustomFieldsInIntegrations { get; set; } = new List<CustomFieldsInIntegration>();

    public virtual ICollection<CustomFieldsInMessageType> CustomFieldsInMessageTypes { get; set; } = new List<CustomFieldsInMessageType>();

    public virtual ICollection<CustomFieldsInResource> CustomFieldsInResources { get; set; } = new List<CustomFieldsInResource>();

    public virtual ICollection<CustomFieldsInService> CustomFieldsInServices { get; set; } = new List<CustomFieldsInService>();

    public virtual ICollection<CustomFieldsInSystem> CustomFieldsInSystems { get; set; } = new List<CustomFieldsInSystem>();
}
