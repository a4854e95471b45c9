using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Carries identity and display metadata for a single C4 entity row so that repository
/// paths (/Repository/{Type}/{Id}) can be built without hardcoding type strings.
///
/// This is a lightweight in-process value object.
/// </summary>
public sealed class NodeEntityInfo
{
    /// <summary>C4 level type of the scoped entity.</summary>
    public C4NodeEntityType Type { get; set; }

    /// <summary>Database primary key of the entity.</summary>
    public int Id { get; set; }

    /// <summary>Machine-friendly name of the entity (e.g. "MyIntegration").</summary>
    public string? Name { get; set; }

    /// <summary>Human-friendly display name / sentence-style description of the entity.</summary>
    public string? Description { get; set; }

    /// <summary>Component type name associated with this entity (nullable).</summary>
    public string? ComponentTypeName { get; set; }

    /// <summary>Icon source type for the entity's component type.</summary>
    public IconSourceType ComponentTypeIconSource { get; set; }

    /// <summary>Icon reference of the entity's component type (nullable).</summary>
    public string? ComponentTypeIconReference { get; set; }

    /// <summary>Repository path for this entity, e.g. "/Repository/System/42".</summary>
    public string RepositoryPath => $"/Repository/{Type}/{Id}";

    /// <summary>
    /// Builds a NodeEntityInfo from a System entity.
    /// </summary>
    public static NodeEntityInfo From(Model.Config.System entity)
        => Create(C4NodeEntityType.System, entity.SystemId, entity.Name, entity.Description, entity.ComponentTypeName, entity.ComponentTypeIconSource, entity.ComponentTypeIconReference);

    /// <summary>
    /// Builds a NodeEntityInfo from a Service entity.
    /// </summary>
    public static NodeEntityInfo From(Model.Config.Service entity)
        => Create(C4NodeEntityType.Service, entity.ServiceId, entity.Name, entity.Description, entity.ComponentTypeName, entity.ComponentTypeIconSource, entity.ComponentTypeIconReference);

    /// <summary>
    /// Builds a NodeEntityInfo from an Integration entity.
    /// </summary>
    public static NodeEntityInfo From(Model.Config.Integration entity)
        => Create(C4NodeEntityType.Integration, entity.IntegrationId, entity.Name, entity.Description, entity.ComponentTypeName, entity.ComponentTypeIconSource, entity.ComponentTypeIconReference);

    /// <summary>
    /// Builds a NodeEntityInfo from a Contract entity.
    /// </summary>
    public static NodeEntityInfo From(Model.Config.Contract entity)
        => Create(C4NodeEntityType.Contract, entity.ContractId, entity.Name, entity.Description, entity.ComponentTypeName, entity.ComponentTypeIconSource, entity.ComponentTypeIconReference);

    /// <summary>
    /// Builds a NodeEntityInfo from a MessageType entity.
    /// </summary>
    public static NodeEntityInfo From(Model.Config.MessageType entity)
        => Create(C4NodeEntityType.MessageType, entity.MessageTypeId, entity.Name, entity.Description, entity.ComponentTypeName, entity.ComponentTypeIconSource, entity.ComponentTypeIconReference);

    /// <summary>
    /// A null id becomes 0, so the RepositoryPath becomes e.g. "/Repository/System/0". A null icon
    /// source is cast to the IconSourceType value 0.
    /// </summary>
    private static NodeEntityInfo Create(C4NodeEntityType type, int? id, string? name, string? description, string? componentTypeName, int? iconSource, string? iconReference)
        => new()
        {
            Type = type,
            Id = id ?? 0,
            Name = name,
            Description = description,
            ComponentTypeName = componentTypeName,
            ComponentTypeIconSource = (IconSourceType)(iconSource ?? 0),
            ComponentTypeIconReference = iconReference
        };
}
