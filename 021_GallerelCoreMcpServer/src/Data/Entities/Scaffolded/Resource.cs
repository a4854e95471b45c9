/*
 * Holds one resource: its current and previous status codes, an error code, log text, and the
 * codes expected for ok, warning, error and unavailable states. It links optionally to a source,
 * application, category and process log. Its collections tie it to services, contracts, articles,
 * message views, dynamic values, custom fields and auto healing entries.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class Resource
{
    public int ResourceId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public string? WebSite { get; set; }

    public int? SourceId { get; set; }

    public int? ApplicationId { get; set; }

    public int? CategoryId { get; set; }

    public int StatusCode { get; set; }

    /// <summary>
    /// Nullable, so it stays null until an earlier status is stored, while StatusCode and ErrorCode
    /// are plain ints starting at 0.
    /// </summary>
    public int? PreviousStatusCode { get; set; }

    public int ErrorCode { get; set; }

    public string? LogText { get; set; }

    /// <summary>
    /// A nullable bool here, unlike IsActive on this class, so it has three states including null.
    /// </summary>
    public bool? IsDeleted { get; set; }

    /// <summary>
    /// The four expected codes are optional ints; nothing in this class compares them with
    /// StatusCode.
    /// </summary>
    public int? ExpectedOkStatusCode { get; set; }

    public int? ExpectedWarningStatusCode { get; set; }

    public int? ExpectedErrorStatusCode { get; set; }

    public int? ExpectedUnavailableStatusCode { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string? ChangedBy { get; set; }

    public DateTime Changed { get; set; }

    /// <summary>
    /// Unlike most entities beside it, Resource has no Timestamp property.
    /// </summary>
    public virtual ICollection<AutoHealing> AutoHealings { get; set; } = new List<AutoHealing>();

    public virtual Application? Application { get; set; }

    public virtual Category? Category { get; set; }

    public virtual ICollection<CustomFieldsInResource> CustomFieldsInResources { get; set; } = new List<CustomFieldsInResource>();

    public virtual ICollection<ResourcesExcludedFromMessageView> ResourcesExcludedFromMessageViews { get; set; } = new List<ResourcesExcludedFromMessageView>();

    public virtual ICollection<ResourcesInArticle> ResourcesInArticles { get; set; } = new List<ResourcesInArticle>();

    public virtual ICollection<ResourcesInContract> ResourcesInContracts { get; set; } = new List<ResourcesInContract>();

    public virtual ICollection<ResourcesInMessageView> ResourcesInMessageViews { get; set; } = new List<ResourcesInMessageView>();

    public virtual ICollection<ResourcesInResourceDynamicValue> ResourcesInResourceDynamicValues { get; set; } = new List<ResourcesInResourceDynamicValue>();

    public virtual ICollection<ResourcesInService> ResourcesInServices { get; set; } = new List<ResourcesInService>();

    public virtual Source? Source { get; set; }

    /// <summary>
    /// A single ServiceId sits here, while services are also linked through ResourcesInServices;
    /// the class keeps the two separately.
    /// </summary>
    public int ServiceId { get; set; }

    public bool IsActive { get; set; }

    /// <summary>
    /// An optional single navigation with no matching id property in this class.
    /// </summary>
    public virtual ProcessLog? ProcessLog { get; set; }

    /// <summary>
    /// PickUpFrom and DeliverTo are nullable ints with no navigation properties here.
    /// </summary>
    public int? PickUpFrom { get; set; }

    public int? DeliverTo { get; set; }

    public string? EndpointCategory { get; set; }
}
