using Gallerel.Libraries.Model.Config.Types;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// A relationship parsed from imported markup, between two element aliases.
/// </summary>
[Serializable]
public class C4ImportRelationship
{
    public string SourceAlias { get; set; } = string.Empty;

    public string TargetAlias { get; set; } = string.Empty;

    public string Label { get; set; } = string.Empty;

    public string Technology { get; set; } = string.Empty;

    public C4RelationshipDirection Direction { get; set; }

    public bool IsBidirectional { get; set; }

    public bool IsDashed { get; set; }

    public int? RelOrder { get; set; }

    /// <summary>
    /// Message type resolved from the technology text; null when none was found.
    /// </summary>
    public int? MessageTypeId { get; set; }

    public string? MessageTypeName { get; set; }

    public string? MessageTypeText { get; set; }

    /// <summary>
    /// Bend points of the drawn line, when the source format has them.
    /// </summary>
    public IReadOnlyList<(double X, double Y)>? Waypoints { get; set; }
}
