/*
 * Says how one imported element, named by ImportAlias, is resolved: the resolution type and an
 * optional existing entity id. It also holds optional values to apply, such as target name,
 * container type, technology, component and C4 type ids, person role, description, icon, position
 * hint, entity type override and default boundary type and label.
 */
using System;
using Gallerel.Libraries.Model.Config.Types;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class C4ImportConflictResolution
{
    public string ImportAlias { get; set; } = string.Empty;
    public C4ImportConflictResolutionType Resolution { get; set; }
    public int? ExistingEntityId { get; set; }
    public string? TargetName { get; set; }
    public int? ContainerType { get; set; }
    public string? C4Technology { get; set; }
    public int? ComponentTypeId { get; set; }
    public int? C4Type { get; set; }
    public string? C4PersonRole { get; set; }
    public string? Description { get; set; }
    public int? IconSource { get; set; }
    public string? IconReference { get; set; }
    public int? C4PositionHint { get; set; }
    public C4NodeEntityType? EntityTypeOverride { get; set; }
    public int? DefaultBoundaryType { get; set; }
    public string? DefaultTypeLabel { get; set; }
}
