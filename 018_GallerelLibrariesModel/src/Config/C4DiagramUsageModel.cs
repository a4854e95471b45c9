using System;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Lightweight usage reference for a diagram.
/// Contains only the identifiers and display names needed for citation links.
/// </summary>
[Serializable]
public class C4DiagramUsageModel
{
    /// <summary>Diagram primary key.</summary>
    public int C4DiagramId { get; set; }

    public int C4DiagramSetId { get; set; }

    /// <summary>Display name of the diagram.</summary>
    public string DiagramName { get; set; } = string.Empty;

    /// <summary>Display name of the boundary in the diagram (maps to C4DiagramBoundary.DisplayName).</summary>
    public string? BoundaryName { get; set; }

    /// <summary>Display name of the parent diagram set (System Landscape dispatcher).</summary>
    public string DiagramSetName { get; set; } = string.Empty;
}
