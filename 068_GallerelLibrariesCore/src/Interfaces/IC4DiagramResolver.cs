namespace Gallerel.Libraries.Core.Interfaces;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Resolves actionable C4 navigation targets for a diagram set (TC-42).
/// Given a set, the resolver determines what should be clickable per element and which diagram view should open.
/// </summary>
public interface IC4DiagramResolver
{
    /// <summary>
    /// Resolves the target diagram for a given set, optional diagram type, and scope entity.
    /// Returns the active diagram of the set, or <c>null</c> when the set has no active diagram.
    /// </summary>
    Task<C4DiagramModel> ResolveNavigationTargetAsync(
        int c4DiagramSetId,
        C4DiagramType diagramType,
        int? scopeEntityType,
        int? scopeEntityId);

    /// <summary>
    /// Resolves navigation targets for all contexts within a set (T-003 set-grouped drilldown).
    /// Returns all active diagrams in the set, with boundaries and visible behaviors populated.
    /// </summary>
    Task<IReadOnlyList<C4DiagramModel>> ResolveNavigationTargetsAsync(int c4DiagramSetId);
}
