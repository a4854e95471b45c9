/*
 * Turns a parsed import model into a diagram model and renders it to Mermaid text, so the import
 * page can show a preview before anything is saved. One pass over the model assigns sequential
 * ids. Actors and containers share one node counter, with actors numbered first. Boundaries use
 * their own counter and connectors a third. Alias-to-id dictionaries tie later items back to
 * earlier ones, so the order of the loops matters. Any exception returns null instead of a
 * diagram.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Builds a read-only Mermaid preview from an in-memory C4Import model
/// for display on Import pages before data is committed to the repository.
/// </summary>
public static class C4ImportMermaidPreviewBuilder
{
    /// <summary>
    /// Converts the import model into a C4DiagramModel and generates Mermaid syntax.
    /// Returns null if the diagram cannot be rendered (e.g. parse error).
    /// </summary>
    public static string? BuildPreview(C4ImportModel importModel)
    {
        try
        {
            // Ids start at 1 and only exist within this preview. For example, two actors get nodes
            // 1 and 2, and the first container then gets node 3.
            int idCounter = 1;
            int boundaryIdCounter = 1;
            int connectorIdCounter = 1;

            // Aliases are matched case-insensitively. If two items share an alias, the later one
            // wins the lookup, but both still become nodes.
            var aliasToNodeId = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var aliasToBoundaryId = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            var diagramModel = new C4DiagramModel
            {
                DiagramType = importModel.DiagramType,
                Name = importModel.DiagramTitle
            };

            // Map actors → nodes
            foreach (var actor in importModel.Actors)
            {
                // Actors are mapped before boundaries, so their boundary link is left null here
                // and filled in by the later actor loop.
                var nodeId = idCounter++;
                aliasToNodeId[actor.Alias] = nodeId;

                diagramModel.Nodes.Add(new C4DiagramNodeModel
                {
                    C4DiagramNodeId = nodeId,
                    Alias = actor.Alias,
                    DisplayName = actor.Name,
                    Description = actor.Description,
                    C4ElementKind = MapActorKindToElementKind(actor.ActorKind),
                    RepositoryEntityId = null,
                    C4DiagramBoundaryId = null
                });
            }

            // Map boundaries
            foreach (var boundary in importModel.Boundaries)
            {
                var boundaryId = boundaryIdCounter++;
                // The dictionary is filled while iterating, so a parent is only found if it
                // appears earlier in the list. Otherwise the boundary is treated as top level.
                aliasToBoundaryId[boundary.Alias] = boundaryId;

                int? parentBoundaryId = null;
                if (!string.IsNullOrEmpty(boundary.ParentAlias) &&
                    aliasToBoundaryId.TryGetValue(boundary.ParentAlias, out var pid))
                {
                    parentBoundaryId = pid;
                }

                diagramModel.Boundaries.Add(new C4DiagramBoundaryModel
                {
                    C4DiagramBoundaryId = boundaryId,
                    Alias = boundary.Alias,
                    DisplayName = boundary.Name,
                    Description = boundary.Description,
                    BoundaryType = (int)boundary.BoundaryType,
                    ParentC4DiagramBoundaryId = parentBoundaryId
                });
            }

            // Map containers → nodes
            foreach (var container in importModel.Containers)
            {
                var nodeId = idCounter++;
                aliasToNodeId[container.Alias] = nodeId;

                // If the boundary alias is unknown, the container is placed outside any boundary
                // rather than causing a failure.
                int? boundaryId = null;
                if (!string.IsNullOrEmpty(container.BoundaryAlias) &&
                    aliasToBoundaryId.TryGetValue(container.BoundaryAlias, out var bid))
                {
                    boundaryId = bid;
                }

                // In context-level diagrams (C1/C2), promote container kinds to system level.
                var elementKind = IsContextLevel(importModel.DiagramType)
                    ? PromoteToSystemLevel(container.C4ElementKind)
                    : container.C4ElementKind;

                diagramModel.Nodes.Add(new C4DiagramNodeModel
                {
                    C4DiagramNodeId = nodeId,
                    Alias = container.Alias,
                    DisplayName = container.Name,
                    Technology = container.Technology,
                    Description = container.Description,
                    C4ElementKind = elementKind,
                    C4DiagramBoundaryId = boundaryId,
                    RepositoryEntityId = null
                });
            }

            // Assign boundary IDs to actor nodes
            foreach (var actor in importModel.Actors)
            {
                // This loop runs only after all boundaries are registered, so actors can point at
                // any boundary regardless of declaration order.
                if (!string.IsNullOrEmpty(actor.BoundaryAlias) &&
                    aliasToBoundaryId.TryGetValue(actor.BoundaryAlias, out var boundaryId) &&
                    aliasToNodeId.TryGetValue(actor.Alias, out var actorNodeId))
                {
                    // The lookup uses the id stored for the alias, so if aliases are duplicated,
                    // only the node mapped last is updated.
                    diagramModel.Nodes.First(n => n.C4DiagramNodeId == actorNodeId).C4DiagramBoundaryId = boundaryId;
                }
            }

            // Map relationships → connectors
            foreach (var relationship in importModel.Relationships)
            {
                // Relationships whose source or target alias matches no actor or container are
                // silently dropped. The connector counter is not advanced for them, so connector
                // ids stay contiguous.
                if (!aliasToNodeId.TryGetValue(relationship.SourceAlias, out var sourceId) ||
                    !aliasToNodeId.TryGetValue(relationship.TargetAlias, out var targetId))
                {
                    continue;
                }

                diagramModel.Connectors.Add(new C4DiagramConnectorModel
                {
                    C4DiagramConnectorId = connectorIdCounter++,
                    SourceC4DiagramNodeId = sourceId,
                    TargetC4DiagramNodeId = targetId,
                    Label = relationship.Label,
                    Protocol = relationship.Technology,
                    IsBidirectional = relationship.IsBidirectional,
                    Direction = (int)relationship.Direction,
                    RelOrder = relationship.RelOrder
                });
            }

            // A null import model throws when its properties are read, and this catch then turns
            // that into a null result as well.
            return C4MermaidGenerator.Generate(diagramModel);
        }
        catch
        {
            // Preview is best-effort; don't break the import page.
            return null;
        }
    }

    /// <summary>
    /// Actor kinds with no matching case fall back to a plain System element.
    /// </summary>
    private static C4ElementKind MapActorKindToElementKind(C4ImportActorKind actorKind) => actorKind switch
    {
        C4ImportActorKind.Person => C4ElementKind.Person,
        C4ImportActorKind.PersonExt => C4ElementKind.PersonExt,
        C4ImportActorKind.System => C4ElementKind.System,
        C4ImportActorKind.SystemExt => C4ElementKind.SystemExt,
        C4ImportActorKind.SystemDb => C4ElementKind.SystemDb,
        C4ImportActorKind.SystemDbExt => C4ElementKind.SystemDbExt,
        C4ImportActorKind.SystemQueue => C4ElementKind.SystemQueue,
        C4ImportActorKind.SystemQueueExt => C4ElementKind.SystemQueueExt,
        _ => C4ElementKind.System
    };

    /// <summary>
    /// Returns true for diagram types shown at context level (C1/C2).
    /// </summary>
    private static bool IsContextLevel(C4DiagramType diagramType) =>
        diagramType is C4DiagramType.SystemLandscape or C4DiagramType.SystemContext;

    /// <summary>
    /// Maps container-kind elements to their system-level equivalent for context diagrams.
    /// </summary>
    private static C4ElementKind PromoteToSystemLevel(C4ElementKind kind) => kind switch
    {
        C4ElementKind.Container => C4ElementKind.System,
        C4ElementKind.ContainerDb => C4ElementKind.SystemDb,
        C4ElementKind.ContainerQueue => C4ElementKind.SystemQueue,
        C4ElementKind.ContainerExt => C4ElementKind.SystemExt,
        C4ElementKind.ContainerDbExt => C4ElementKind.SystemDbExt,
        C4ElementKind.ContainerQueueExt => C4ElementKind.SystemQueueExt,
        _ => kind // all other kinds unchanged
    };
}
