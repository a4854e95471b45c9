/*
 * Prepares and carries out the step from one C4 diagram to a diagram one layer deeper.
 * BuildNextLayerPreview starts from a chosen source node or boundary on the existing diagram. It
 * works out which scope entity type the target diagram type needs, tries to infer one matching
 * scope entity, and returns either a preview DTO (with warnings and a CanGenerate flag) or an
 * error message. Small helpers turn diagram types and node entity types into int scope codes,
 * names and status text. The draft name and description builders label the new diagram.
 * EnsureProjectedSeedNodeAsync copies source nodes into it, reusing already-seeded nodes through
 * the dictionary and list the caller passes in and shares across calls.
 */
#nullable enable

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Gallerel.WebAPICore.ApiControllers.Dtos;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Gallerel.WebApiCore.ApiControllers
{
    public partial class C4DiagramsController
    {
        /// <summary>
        /// Returns exactly one non-null half of the tuple: a preview with a null error, or a null
        /// preview with an error message when the referenced node or boundary is not on the
        /// diagram. A source node id takes precedence; the boundary id is only looked at when no
        /// node id is given.
        /// </summary>
        private static ValueTuple<C4GenerateNextLayerPreviewResponseDto?, string?> BuildNextLayerPreview(
            Gallerel.Libraries.Model.Config.C4DiagramModel diagram,
            Gallerel.Libraries.Model.Config.Types.C4DiagramType targetDiagramType,
            int? requestedSourceNodeId,
            int? requestedSourceBoundaryId,
            bool useContractsEnabled)
        {
            // The requirement starts from the target type alone (L2 needs System, L3 needs
            // Service, other types need nothing). For L3 it may later be switched to Contract or
            // System depending on what the source offers.
            var requiredScopeEntityType = GetRequiredScopeEntityType(targetDiagramType);
            var requiredScopeEntityTypeName = GetScopeEntityTypeName(requiredScopeEntityType);
            var warnings = new List<string>();

            // Both branches assign these before the DTO is built, so no default is needed.
            String sourceFocusKind;
            String sourceFocusName;
            int? inferredSuggestedScopeEntityType = null;
            int? inferredSuggestedScopeEntityId = null;
            string? inferredSuggestedScopeEntityName = null;

            if (requestedSourceNodeId.HasValue)
            {
                var selectedNode = diagram.Nodes.FirstOrDefault(node => node.C4DiagramNodeId == requestedSourceNodeId.Value);
                if (selectedNode is null)
                {
                    return (null, $"The provided source node id '{requestedSourceNodeId.Value}' does not exist on diagram '{diagram.C4DiagramId}'.");
                }

                sourceFocusKind = "Node";
                sourceFocusName = selectedNode.DisplayName ?? $"Node {selectedNode.C4DiagramNodeId}";

                // Gives null for Contract nodes when contracts are disabled and for any type
                // outside System, Service and Contract. The check at the end then clears the
                // suggestion if it doesn't match the requirement.
                inferredSuggestedScopeEntityType = MapRepositoryEntityTypeToScopeEntityType(selectedNode.RepositoryEntityType, useContractsEnabled);
                // With contracts enabled, a selected Contract node may satisfy an L3 target in
                // place of a Service. Without this switch the type mismatch would clear the
                // suggestion and block generation.
                if (targetDiagramType == Gallerel.Libraries.Model.Config.Types.C4DiagramType.L3ProcessView && useContractsEnabled && inferredSuggestedScopeEntityType == (int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Contract)
                {
                    requiredScopeEntityType = (int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Contract;
                    requiredScopeEntityTypeName = GetScopeEntityTypeName(requiredScopeEntityType);
                }
                // The node may have no repository id; the final check then treats the scope as
                // unresolved.
                inferredSuggestedScopeEntityId = selectedNode.RepositoryEntityId;
                inferredSuggestedScopeEntityName = selectedNode.DisplayName;
            }
            else
            {
                var sourceBoundary = diagram.Boundaries.FirstOrDefault(boundary => boundary.C4DiagramBoundaryId == requestedSourceBoundaryId);
                if (sourceBoundary is null)
                {
                    return (null, $"The provided source boundary id '{requestedSourceBoundaryId}' does not exist on diagram '{diagram.C4DiagramId}'.");
                }

                sourceFocusKind = "Boundary";
                sourceFocusName = sourceBoundary.DisplayName ?? $"Boundary {sourceBoundary.C4DiagramBoundaryId}";

                // Only nodes bound to a repository entity can supply a scope, so unbound nodes in
                // the boundary are ignored.
                var boundaryNodes = diagram.Nodes
                    .Where(node => node.C4DiagramBoundaryId == sourceBoundary.C4DiagramBoundaryId && node.RepositoryEntityId.HasValue)
                    .ToList();

                // For L3 targets the fallback order is Service, then Contract (only when contracts
                // are enabled), then System. Each candidate list is grouped by RepositoryEntityId,
                // so several nodes pointing at the same entity count as one candidate.
                if (targetDiagramType == Gallerel.Libraries.Model.Config.Types.C4DiagramType.L3ProcessView)
                {
                    var serviceNodes = boundaryNodes
                        .Where(node => MapRepositoryEntityTypeToScopeEntityType(node.RepositoryEntityType, useContractsEnabled) == (int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Service)
                        .GroupBy(node => node.RepositoryEntityId)
                        .Select(group => group.First())
                        .ToList();

                    // Example: two nodes in the boundary both bound to service 7 collapse to one
                    // group, so service 7 is suggested with no warning.
                    if (serviceNodes.Count == 1)
                    {
                        inferredSuggestedScopeEntityType = (int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Service;
                        inferredSuggestedScopeEntityId = serviceNodes[0].RepositoryEntityId;
                        inferredSuggestedScopeEntityName = serviceNodes[0].DisplayName;
                    }
                    else if (serviceNodes.Count > 1)
                    {
                        // No suggestion is made here; the requirement stays Service, so the final
                        // check adds a second warning and CanGenerate ends up false.
                        warnings.Add($"Boundary '{sourceFocusName}' contains multiple candidate {GetScopeEntityTypeName((int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Service)} nodes. Select the required scope explicitly.");
                    }
                    else
                    {
                        var contractNodes = useContractsEnabled
                            ? boundaryNodes
                                .Where(node => MapRepositoryEntityTypeToScopeEntityType(node.RepositoryEntityType, useContractsEnabled) == (int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Contract)
                                .GroupBy(node => node.RepositoryEntityId)
                                .Select(group => group.First())
                                .ToList()
                            : new List<Gallerel.Libraries.Model.Config.C4DiagramNodeModel>();

                        // A single distinct Contract switches the requirement to Contract and
                        // suggests it, with a warning that the Service fallback was used.
                        if (contractNodes.Count == 1)
                        {
                            requiredScopeEntityType = (int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Contract;
                            requiredScopeEntityTypeName = GetScopeEntityTypeName(requiredScopeEntityType);
                            inferredSuggestedScopeEntityType = (int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Contract;
                            inferredSuggestedScopeEntityId = contractNodes[0].RepositoryEntityId;
                            inferredSuggestedScopeEntityName = contractNodes[0].DisplayName;
                            warnings.Add($"Boundary '{sourceFocusName}' has no bound Service scope; using its bound Contract scope instead.");
                        }
                        else if (contractNodes.Count > 1)
                        {
                            // The requirement still moves to Contract so the wizard asks for a
                            // Contract, but nothing is suggested because the choice is ambiguous.
                            requiredScopeEntityType = (int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Contract;
                            requiredScopeEntityTypeName = GetScopeEntityTypeName(requiredScopeEntityType);
                            warnings.Add($"Boundary '{sourceFocusName}' has no bound Service scope and contains multiple candidate {GetScopeEntityTypeName((int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Contract)} nodes. Select the required scope explicitly.");
                        }
                        else
                        {
                            var systemNodes = boundaryNodes
                                .Where(node => MapRepositoryEntityTypeToScopeEntityType(node.RepositoryEntityType, useContractsEnabled) == (int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.System)
                                .GroupBy(node => node.RepositoryEntityId)
                                .Select(group => group.First())
                                .ToList();

                            // With no Service or usable Contract, the requirement becomes System
                            // whether or not any System node exists, so the status and warnings
                            // name System.
                            requiredScopeEntityType = (int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.System;
                            requiredScopeEntityTypeName = GetScopeEntityTypeName(requiredScopeEntityType);

                            if (systemNodes.Count == 1)
                            {
                                inferredSuggestedScopeEntityType = (int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.System;
                                inferredSuggestedScopeEntityId = systemNodes[0].RepositoryEntityId;
                                inferredSuggestedScopeEntityName = systemNodes[0].DisplayName;
                                warnings.Add($"Boundary '{sourceFocusName}' has no bound Service scope; using its bound System scope instead.");
                            }
                            else if (systemNodes.Count > 1)
                            {
                                warnings.Add($"Boundary '{sourceFocusName}' has no bound Service scope and contains multiple candidate {requiredScopeEntityTypeName} nodes. Select the required scope explicitly.");
                            }
                            else
                            {
                                warnings.Add($"Boundary '{sourceFocusName}' does not contain a bound Service or {requiredScopeEntityTypeName} node that can be used as the required scope.");
                            }
                        }
                    }
                }
                else
                {
                    // Covers L2 and any type without a special fallback. The HasValue guard leaves
                    // the list empty when no scope is required.
                    var candidateNodes = boundaryNodes
                        .Where(node => requiredScopeEntityType.HasValue && MapRepositoryEntityTypeToScopeEntityType(node.RepositoryEntityType, useContractsEnabled) == requiredScopeEntityType)
                        .GroupBy(node => node.RepositoryEntityId)
                        .Select(group => group.First())
                        .ToList();

                    if (candidateNodes.Count == 1)
                    {
                        inferredSuggestedScopeEntityType = requiredScopeEntityType;
                        inferredSuggestedScopeEntityId = candidateNodes[0].RepositoryEntityId;
                        inferredSuggestedScopeEntityName = candidateNodes[0].DisplayName;
                    }
                    else if (candidateNodes.Count > 1)
                    {
                        warnings.Add($"Boundary '{sourceFocusName}' contains multiple candidate {requiredScopeEntityTypeName} nodes. Select the required scope explicitly.");
                    }
                    else
                    {
                        warnings.Add($"Boundary '{sourceFocusName}' does not contain a bound {requiredScopeEntityTypeName} node that can be used as the required scope.");
                    }
                }
            }

            // A suggestion is kept only when its type equals the final required type and it has an
            // id. Example: an L3 target where the selected node is a System gives suggested System
            // against required Service, so the suggestion is cleared and the wizard must resolve
            // the scope.
            if (requiredScopeEntityType.HasValue && (inferredSuggestedScopeEntityType != requiredScopeEntityType || inferredSuggestedScopeEntityId is null))
            {
                warnings.Add($"Target {targetDiagramType} diagrams require a {requiredScopeEntityTypeName} scope. The wizard must resolve that scope before generation.");
                inferredSuggestedScopeEntityType = null;
                inferredSuggestedScopeEntityId = null;
                inferredSuggestedScopeEntityName = null;
            }

            // After the block above, CanGenerate is true either when no scope is required or when
            // a matching suggestion with an id survived.
            var previewResponse = new C4GenerateNextLayerPreviewResponseDto
            {
                SourceDiagramId = diagram.C4DiagramId,
                SourceDiagramType = (int)diagram.DiagramType,
                TargetDiagramType = (int)targetDiagramType,
                TargetDiagramTypeName = targetDiagramType.ToString(),
                SourceFocusKind = sourceFocusKind,
                SourceFocusName = sourceFocusName,
                RequiredScopeEntityType = requiredScopeEntityType,
                RequiredScopeEntityTypeName = requiredScopeEntityTypeName,
                SuggestedScopeEntityType = inferredSuggestedScopeEntityType,
                SuggestedScopeEntityId = inferredSuggestedScopeEntityId,
                SuggestedScopeEntityName = inferredSuggestedScopeEntityName,
                CanGenerate = !requiredScopeEntityType.HasValue || (inferredSuggestedScopeEntityType == requiredScopeEntityType && inferredSuggestedScopeEntityId.HasValue),
                ScopeStatus = BuildNextLayerScopeStatus(requiredScopeEntityTypeName, inferredSuggestedScopeEntityId, inferredSuggestedScopeEntityName),
                Warnings = warnings
            };

            return (previewResponse, null);
        }

        /// <summary>
        /// Returns the scope code as an int from C4NodeEntityType, so it compares directly with
        /// values from MapRepositoryEntityTypeToScopeEntityType.
        /// </summary>
        private static int? GetRequiredScopeEntityType(Gallerel.Libraries.Model.Config.Types.C4DiagramType diagramType)
        {
            return diagramType switch
            {
                Gallerel.Libraries.Model.Config.Types.C4DiagramType.L2SolutionView => (int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.System,
                Gallerel.Libraries.Model.Config.Types.C4DiagramType.L3ProcessView => (int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Service,
                _ => null
            };
        }

        /// <summary>
        /// Gives null for null or unrecognised codes; BuildNextLayerScopeStatus reads a null or
        /// blank name as "no scope required".
        /// </summary>
        private static string? GetScopeEntityTypeName(int? scopeEntityType)
        {
            return scopeEntityType switch
            {
                (int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.System => "System",
                (int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Service => "Service",
                (int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Contract => "Contract",
                _ => null
            };
        }

        /// <summary>
        /// Contract maps to itself only when contracts are enabled; otherwise, like every type
        /// besides System and Service, it yields null and never matches a requirement.
        /// </summary>
        private static int? MapRepositoryEntityTypeToScopeEntityType(Gallerel.Libraries.Model.Config.Types.C4NodeEntityType repositoryEntityType, bool useContractsEnabled)
        {
            return repositoryEntityType switch
            {
                Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.System => (int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.System,
                Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Service => (int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Service,
                Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Contract when useContractsEnabled => (int)Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Contract,
                _ => null
            };
        }

        /// <summary>
        /// Chooses one of three messages in order: no requirement, requirement without a suggested
        /// id, or a resolved scope.
        /// </summary>
        private static string BuildNextLayerScopeStatus(string? requiredScopeEntityTypeName, int? suggestedScopeEntityId, string? suggestedScopeEntityName)
        {
            if (string.IsNullOrWhiteSpace(requiredScopeEntityTypeName))
            {
                return "No additional mandatory scope is required for this preview.";
            }

            if (!suggestedScopeEntityId.HasValue)
            {
                return $"Missing required {requiredScopeEntityTypeName} scope.";
            }

            // Falls back to the type name plus id when the suggestion has no usable display name.
            // Example: "Service", id 12 and a blank name give "Uses Service 'Service #12' as
            // required scope."
            var scopeLabel = !string.IsNullOrWhiteSpace(suggestedScopeEntityName)
                ? suggestedScopeEntityName
                : $"{requiredScopeEntityTypeName} #{suggestedScopeEntityId}";

            return $"Uses {requiredScopeEntityTypeName} '{scopeLabel}' as required scope.";
        }

        private static String BuildNextLayerDraftName(Gallerel.Libraries.Model.Config.Types.C4DiagramType targetDiagramType, string scopeEntityLabel)
        {
            // Any target other than L2 gets the "L3" prefix. Example: L2 with label "Billing"
            // gives "L2 Draft - Billing".
            var layerPrefix = targetDiagramType == Gallerel.Libraries.Model.Config.Types.C4DiagramType.L2SolutionView ? "L2" : "L3";
            return $"{layerPrefix} Draft - {scopeEntityLabel}";
        }

        private static String BuildNextLayerDraftDescription(Gallerel.Libraries.Model.Config.C4DiagramModel sourceDiagram, C4GenerateNextLayerPreviewResponseDto previewResponse, string scopeEntityLabel)
        {
            // SourceFocusKind is always "Node" or "Boundary" in previews from
            // BuildNextLayerPreview, so this produces "node" or "boundary".
            return $"Auto-created Draft {previewResponse.TargetDiagramTypeName} diagram from {previewResponse.SourceFocusKind.ToLowerInvariant()} '{previewResponse.SourceFocusName}' on diagram #{sourceDiagram.C4DiagramId}. Scope: {scopeEntityLabel}.";
        }

        /// <summary>
        /// Returns the node in the new diagram that stands for sourceNode, inserting it only when
        /// no equivalent exists yet. It returns null for unbound nodes that are neither Person nor
        /// Process. nextNodeOrder is invoked only when a node is actually built, so reused nodes
        /// use up no order value. Inserted nodes are appended to seedNodes, and bound ones also go
        /// into seededByRepository, so later calls in the same run reuse them.
        /// </summary>
        private async Task<Gallerel.Libraries.Model.Config.C4DiagramNodeModel?> EnsureProjectedSeedNodeAsync(
            bool isInsideBoundary,
            Gallerel.Libraries.Model.Config.C4DiagramNodeModel sourceNode,
            Int32 createdDiagramId,
            int subjectBoundaryId,
            Gallerel.Libraries.Model.Config.Types.C4DiagramType targetDiagramType,
            Gallerel.Libraries.Model.Config.C4DiagramNodeModel scopeEntityNode,
            Dictionary<(Gallerel.Libraries.Model.Config.Types.C4NodeEntityType RepositoryEntityType, int RepositoryEntityId), Gallerel.Libraries.Model.Config.C4DiagramNodeModel> seededByRepository,
            List<Gallerel.Libraries.Model.Config.C4DiagramNodeModel> seedNodes,
            Func<int> nextNodeOrder,
            Guid correlationId)
        {
            // Nodes without a repository binding cannot be keyed by entity; only Person and
            // Process kinds are carried over, as actors.
            if (sourceNode.RepositoryEntityId is null || sourceNode.RepositoryEntityType == Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Unspecified)
            {
                if (sourceNode.C4ElementKind != Gallerel.Libraries.Model.Config.Types.C4ElementKind.Person
                    && sourceNode.C4ElementKind != Gallerel.Libraries.Model.Config.Types.C4ElementKind.Process)
                {
                    return null;
                }

                // Unbound actors are matched by sanitized alias, ignoring case, and by the same
                // boundary placement. The alias is built exactly as in BuildProjectedSeedNode, so
                // an inserted actor is found again; an actor inside the subject boundary and one
                // outside stay separate nodes.
                var fallbackActor = seedNodes.FirstOrDefault(n =>
                    string.Equals(n.Alias, SanitizeToken($"{sourceNode.Alias ?? sourceNode.DisplayName ?? $"node_{sourceNode.C4DiagramNodeId}"}"), StringComparison.OrdinalIgnoreCase)
                    && n.C4DiagramBoundaryId == (isInsideBoundary ? subjectBoundaryId : (int?)null));

                if (fallbackActor is not null)
                {
                    return fallbackActor;
                }

                var projectedActor = BuildProjectedSeedNode(sourceNode, createdDiagramId, subjectBoundaryId, isInsideBoundary, targetDiagramType, nextNodeOrder());
                // The repository id is copied back before the node is added to seedNodes, so
                // callers and later lookups see the stored id.
                var newId = await _nodeRepository.InsertAsync(projectedActor, correlationId);
                projectedActor.C4DiagramNodeId = newId;
                seedNodes.Add(projectedActor);
                return projectedActor;
            }

            // The source node that is the scope entity itself maps to the scope node already
            // present, so it is not duplicated.
            if (sourceNode.RepositoryEntityType == scopeEntityNode.RepositoryEntityType && sourceNode.RepositoryEntityId == scopeEntityNode.RepositoryEntityId)
            {
                return scopeEntityNode;
            }

            // RepositoryEntityId is non-null here because the unbound case returned above.
            var sourceKey = (sourceNode.RepositoryEntityType, sourceNode.RepositoryEntityId.Value);
            if (seededByRepository.TryGetValue(sourceKey, out var existingNode))
            {
                return existingNode;
            }

            var projectedNode = BuildProjectedSeedNode(sourceNode, createdDiagramId, subjectBoundaryId, isInsideBoundary, targetDiagramType, nextNodeOrder());
            var id = await _nodeRepository.InsertAsync(projectedNode, correlationId);
            projectedNode.C4DiagramNodeId = id;

            // Registered only after a successful insert, so a failing InsertAsync leaves neither
            // collection holding the unsaved node.
            seededByRepository[sourceKey] = projectedNode;
            seedNodes.Add(projectedNode);
            return projectedNode;
        }

        /// <summary>
        /// Builds the node in memory only; the caller inserts it and sets the id. The boundary id
        /// is set only for nodes inside the subject boundary, and the element kind goes through the
        /// internal or external conversion to match.
        /// </summary>
        private static Gallerel.Libraries.Model.Config.C4DiagramNodeModel BuildProjectedSeedNode(
            Gallerel.Libraries.Model.Config.C4DiagramNodeModel sourceNode,
            Int32 createdDiagramId,
            int subjectBoundaryId,
            bool isInsideBoundary,
            Gallerel.Libraries.Model.Config.Types.C4DiagramType targetDiagramType,
            int nodeOrder)
        {
            return new Gallerel.Libraries.Model.Config.C4DiagramNodeModel
            {
                C4DiagramId = createdDiagramId,
                C4DiagramBoundaryId = isInsideBoundary ? subjectBoundaryId : null,
                Alias = SanitizeToken($"{sourceNode.Alias ?? sourceNode.DisplayName ?? $"node_{sourceNode.C4DiagramNodeId}"}"),
                DisplayName = sourceNode.DisplayName,
                C4ElementKind = isInsideBoundary
                    ? ToInternalElementKind(sourceNode.C4ElementKind, targetDiagramType)
                    : ToExternalElementKind(sourceNode.C4ElementKind, targetDiagramType),
                RepositoryEntityType = sourceNode.RepositoryEntityType,
                RepositoryEntityId = sourceNode.RepositoryEntityId,
                Technology = sourceNode.Technology,
                Description = sourceNode.Description,
                LifecycleState = sourceNode.LifecycleState,
                NodeOrder = nodeOrder
            };
        }
    }
}
