namespace Gallerel.Libraries.Core.Interfaces;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Dynamically assigns positions and sizes for C4 diagram nodes and boundaries
/// at generation time. See ADR-030 for architectural context.
/// </summary>
/// <remarks>
/// Layout is computed whenever the diagram HTML is generated — no positions are
/// stored in the database. The algorithm is diagram-level and considers all nodes
/// and boundaries together to produce collision-free layouts.
/// </remarks>
public interface IC4LayoutService
{
    /// <summary>
    /// Assigns X/Y positions to all nodes and boundaries in the given collections
    /// based on the diagram type. Existing positions in the models are overwritten.
    /// </summary>
    /// <param name="nodes">Nodes to position (mutated in place).</param>
    /// <param name="boundaries">Boundaries to position (mutated in place).</param>
    /// <param name="diagramType">Diagram type determines which layout pattern is applied.</param>
    void AssignLayout(
        List<C4DiagramNodeModel> nodes,
        List<C4DiagramBoundaryModel> boundaries,
        C4DiagramType diagramType);
}
