/*
 * AssignLayout returns nothing, so positions can only reach callers through the node and boundary
 * lists passed in, with the diagram type passed alongside them.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core.Interfaces;

/// <summary>
/// Assigns initial (x,y) positions to C4 diagram nodes, boundaries and lane elements.
/// Called after Clone() and after Generate() creates nodes without positions.
/// </summary>
public interface IC4LayoutService
{
    void AssignLayout(
        List<C4DiagramNodeModel> nodes,
        List<C4DiagramBoundaryModel> boundaries,
        C4DiagramType diagramType);
}
