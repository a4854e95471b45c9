/*
 * Promotes draft C4 diagrams to stable, keeps derived subject boundaries in step with a diagram's
 * subject, and builds previews for generating the next, more detailed diagram layer. Promote
 * checks that the diagram is a draft and that its scope and subject are valid before calling the
 * repository, then checks the returned state again. The next-layer helpers start from a focussed
 * node or boundary and find the System that owns it, which becomes the suggested scope. Lookups
 * are delegated through a function so BuildNextLayerPreview stays static. The remaining helpers
 * turn the result into status text, a draft name and a description.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Models;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// The API for C4 Architecture Diagrams.
    /// </summary>
    public partial class C4DiagramsController : ControllerBase
    {
        /// <summary>
        /// Promotes the draft C4 diagram to stable state.
        /// </summary>
        /// <param name="id">The C4 diagram id.</param>
        /// <returns>The promoted C4 diagram.</returns>
        [ProducesResponseType(200, Type = typeof(C4DiagramModel))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(409, Type = typeof(Error))]
        [ProducesResponseType(422, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [HttpPost("{id:int}/promote")]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        [C4RepositoryAccess(C4RepositoryUse.Write)]
        public async Task<ActionResult<ApiCollection>> Promote(int id)
        {
            // One sequential id is created per request and passed to PromoteAsync, so the
            // repository work for this promotion shares a single correlation id.
            var correlationId = SequentialGuid.NewSequentialGuid();

            try
            {
                var diagram = await ResolveDiagramAsync(id);

                // A null diagram means nothing was found for this id, and DiagramNotFound builds
                // the 404 answer.
                if (diagram == null)
                    return DiagramNotFound(id);

                // Only Draft diagrams can be promoted, and any other state gets a 409 before
                // validation runs, so an already stable diagram is neither checked again nor
                // promoted twice.
                if (diagram.DiagramState != C4DiagramState.Draft)
                {
                    var conflictResult = ApiCollectionHelper.GetApiCollection(
                        StatusCodes.Status409Conflict,
                        $"Cannot promote diagram '{id}' because it is not in Draft state. Current state: {diagram.DiagramState}.");

                    return StatusCode(StatusCodes.Status409Conflict, conflictResult);
                }

                // Here the scope is validated with required: true, while the save path passes
                // false. Because of the ?? operator, the subject is only checked when the scope
                // passes, so at most one message is reported; with a missing scope, for example,
                // the subject rules never run.
                var scopeError = C4ModelRules.GetScopeError(diagram.DiagramType, diagram.ScopeEntityType, diagram.ScopeEntityId, forActive: true)
                                 ?? C4ModelRules.GetSubjectError(diagram.DiagramType, diagram.SubjectEntityType, diagram.SubjectEntityId);

                if (scopeError != null)
                {
                    // A rule failure is the client's data problem, so it is answered with 422
                    // carrying the rule's message rather than 409.
                    var unprocessable = ApiCollectionHelper.GetApiCollection(
                        StatusCodes.Status422UnprocessableEntity,
                        scopeError);

                    return UnprocessableEntity(unprocessable);
                }

                var promotedDiagram = await _c4repository.PromoteAsync(id, correlationId);

                // The returned diagram's state is checked again because it can change between the
                // Draft check and the repository call; anything other than Stable becomes a 409
                // instead of a 200 with a non-stable diagram.
                if (promotedDiagram.DiagramState != C4DiagramState.Stable)
                {
                    var conflictResult = ApiCollectionHelper.GetApiCollection(
                        StatusCodes.Status409Conflict,
                        $"Cannot promote diagram '{id}' because its state changed during promotion. Current state: {promotedDiagram.DiagramState}.");

                    return StatusCode(StatusCodes.Status409Conflict, conflictResult);
                }

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, promotedDiagram);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // Every exception, including one from the repository, is turned into the error
                // response by EndpointError with this message.
                return EndpointError(ex, "Could not promote the C4 diagram", "Promote");
            }
        }

        /// <summary>
        /// Returns the scope error of a diagram being saved (the scope is not required), or null
        /// when the scope is valid.
        /// </summary>
        private static string ValidateScopeEntityTypeForSave(C4DiagramModel diagram)
        {
            // This uses the same rules as Promote but with required: false, so a missing scope
            // does not block saving and is only enforced when the diagram is promoted.
            return C4ModelRules.GetScopeError(diagram.DiagramType, diagram.ScopeEntityType, diagram.ScopeEntityId, forActive: false);
        }

        /// <summary>
        /// Normalizes subject fields: when no subject entity type is supplied, drops any
        /// supplied subject id.
        /// </summary>
        private static void NormalizeSubject(C4DiagramModel diagram)
        {
            // GetValueOrDefault() == default is true both for a null type and for the enum's zero
            // value, so both count as no subject. For example, type 0 with id 42 becomes null and
            // null, which keeps an id from outliving its type.
            if (diagram.SubjectEntityType.GetValueOrDefault() == default)
            {
                diagram.SubjectEntityType = null;
                diagram.SubjectEntityId = null;
            }
        }

        /// <summary>
        /// Re-derives the subject boundary binding so the derived subject boundaries always match
        /// the subject chosen on the diagram.
        /// </summary>
        private async Task RebindSubjectBoundaryAsync(C4DiagramModel existing, C4DiagramModel updated, Guid correlationId)
        {
            // The binding is derived from the updated diagram's type, scope and subject, not the
            // existing one, so boundaries follow the new choice; a null result means derived
            // boundaries are unbound.
            var derived = C4ModelRules.SubjectBoundaryBinding(
                updated.DiagramType,
                updated.ScopeEntityType,
                updated.ScopeEntityId,
                updated.SubjectEntityType,
                updated.SubjectEntityId);

            // The enum is cast to int? so it can be compared with the boundary's stored entity
            // type; a null binding gives null for both type and id.
            var derivedType = derived is null ? (int?)null : (int)derived.EntityType;
            var derivedId = derived?.EntityId;

            foreach (var boundary in existing.Boundaries)
            {
                // Only boundaries that the rules classify as derived subject boundaries for the
                // updated diagram type are touched, and all other boundaries keep their bindings.
                if (!C4ModelRules.IsDerivedSubjectBoundary(updated.DiagramType, (C4BoundaryType)boundary.BoundaryType, boundary.IsSubjectBoundary))
                {
                    continue;
                }

                // Boundaries already holding the derived pair are skipped to avoid a needless
                // write. For example, a stored (System, 7) stays when the derived pair is (System,
                // 7), but is reset to (null, null) and saved when nothing is derived.
                var take = boundary.RepositoryEntityType == derivedType && boundary.RepositoryEntityId == derivedId;
                if (take)
                {
                    continue;
                }

                boundary.RepositoryEntityType = derivedType;
                boundary.RepositoryEntityId = derivedId;
                // The boundary objects of the existing diagram are changed in place and saved one
                // at a time, in order, with the caller's correlation id.
                await _boundaryRepository.UpdateAsync(boundary, correlationId);
            }
        }

        /// <summary>
        /// Validates that a next-layer transition is supported.
        /// </summary>
        private static string ValidateNextLayerTransition(C4DiagramType sourceDiagramType, C4DiagramType targetDiagramType)
        {
            // Only one step down is allowed, SystemContext to Container or Container to Component;
            // null means valid, and any other pair, including the same type or skipping a layer,
            // returns a message.
            return (sourceDiagramType, targetDiagramType) switch
            {
                (C4DiagramType.SystemContext, C4DiagramType.Container) => null,
                (C4DiagramType.Container, C4DiagramType.Component) => null,
                _ => $"Transition from {sourceDiagramType} to {targetDiagramType} is not supported for next-layer generation."
            };
        }

        /// <summary>
        /// Validates that the source shape is appropriate for the target diagram type. A boundary never
        /// seeds a Component draft: Components are always derived from one container's children, so the
        /// caller must expand a specific container node instead of selecting the whole boundary.
        /// </summary>
        private static string ValidateNextLayerSourceShape(C4DiagramType targetDiagramType, bool hasBoundaryFocus)
        {
            // A Container target may come from a node or a boundary, but a Component target with
            // boundary focus is rejected; null means the shape is acceptable.
            return targetDiagramType == C4DiagramType.Component && hasBoundaryFocus
                ? "Component drafts can only be generated from a node (the container to expand), not from a boundary."
                : null;
        }

        /// <summary>
        /// Builds preview information for a next-layer generation request.
        ///
        /// The authoritative scope for a Container / Component draft is the OWNING SYSTEM of the
        /// focussed node (or the single System node inside the focussed boundary). Because Services
        /// and Contracts are descendants of their System (not peers), the owning system is derived via
        /// <paramref name="resolveOwningSystem"/> — for a Contract, from its Service's System.
        /// </summary>
        private static (C4GenerateNextLayerPreviewResponseDto PreviewResponse, string ErrorMessage) BuildNextLayerPreview(
            C4DiagramModel diagram,
            C4DiagramType targetDiagramType,
            int? sourceNodeId,
            int? sourceBoundaryId,
            bool useContractsEnabled,
            Func<C4NodeEntityType, int, (int? SystemId, string SystemName)> resolveOwningSystem)
        {
            // For Container and Component targets the required scope is System; for any other
            // target it is null, and the preview can then always generate.
            var requiredScopeEntityType = GetRequiredScopeEntityType(targetDiagramType);
            var requiredScopeEntityTypeName = GetScopeEntityTypeName(requiredScopeEntityType);
            var warnings = new List<string>();

            int? suggestedScopeEntityType = null;
            int? suggestedScopeEntityId = null;
            string suggestedScopeEntityName = null;
            string sourceFocusKind;
            string sourceFocusName;

            // A supplied node id decides the focus; the boundary id is only used when no node id
            // is given.
            if (sourceNodeId.HasValue)
            {
                var sourceNode = diagram.Nodes.FirstOrDefault(node => node.C4DiagramNodeId == sourceNodeId.Value);

                if (sourceNode == null)
                {
                    // An unknown id is returned as an error message with a null response, rather
                    // than as a warning.
                    return (null, $"The provided source node id '{sourceNodeId.Value}' does not exist on diagram '{diagram.C4DiagramId}'.");
                }

                sourceFocusKind = "Node";
                sourceFocusName = sourceNode.DisplayName ?? $"Node {sourceNode.C4DiagramNodeId}";

                // A node not bound to a repository entity suggests no scope, and the
                // required-scope check below then adds the warning.
                if (sourceNode.RepositoryEntityId.HasValue)
                {
                    var sourceId = sourceNode.RepositoryEntityId.Value;

                    // Direct upgrade: selecting a System itself, regardless of target type.
                    if (sourceNode.RepositoryEntityType == C4NodeEntityType.System)
                    {
                        suggestedScopeEntityType = (int)C4NodeEntityType.System;
                        suggestedScopeEntityId = sourceId;
                        suggestedScopeEntityName = sourceNode.DisplayName;
                    }
                    // Service / Contract sources walk up to the owning System.
                    else if (sourceNode.RepositoryEntityType == C4NodeEntityType.Service
                             || (sourceNode.RepositoryEntityType == C4NodeEntityType.Contract && useContractsEnabled))
                    {
                        // The ownership lookup comes in as a delegate, so this static method can
                        // resolve Services and Contracts without reaching the managers itself.
                        var owning = resolveOwningSystem(sourceNode.RepositoryEntityType, sourceId);

                        if (owning.SystemId.HasValue)
                        {
                            suggestedScopeEntityType = (int)C4NodeEntityType.System;
                            suggestedScopeEntityId = owning.SystemId;
                            suggestedScopeEntityName = owning.SystemName;
                        }
                        else
                        {
                            // This is a warning, not an error, so the preview is still returned,
                            // with CanGenerate false once the check below clears the suggestion.
                            warnings.Add($"{sourceNode.RepositoryEntityType} '{sourceFocusName}' belongs to no System. Select the {C4ModelRules.ScopeLabel(targetDiagramType)} scope explicitly.");
                        }
                    }
                }
            }
            else
            {
                var sourceBoundary = diagram.Boundaries.FirstOrDefault(boundary => boundary.C4DiagramBoundaryId == sourceBoundaryId);

                if (sourceBoundary == null)
                {
                    return (null, $"The provided source boundary id '{sourceBoundaryId}' does not exist on diagram '{diagram.C4DiagramId}'.");
                }

                sourceFocusKind = "Boundary";
                sourceFocusName = sourceBoundary.DisplayName ?? $"Boundary {sourceBoundary.C4DiagramBoundaryId}";

                // Only nodes placed directly in this boundary and bound to a repository entity are
                // considered candidates.
                var boundaryNodes = diagram.Nodes
                    .Where(node => node.C4DiagramBoundaryId == sourceBoundary.C4DiagramBoundaryId)
                    .Where(node => node.RepositoryEntityId.HasValue)
                    .ToList();

                // Grouping by entity id makes several nodes for one System count once. Two nodes
                // bound to System 12 give one candidate, 12, named after the first node, while
                // nodes for Systems 12 and 15 give the multiple-candidates warning.
                var systemCandidates = boundaryNodes
                    .Where(node => node.RepositoryEntityType == C4NodeEntityType.System)
                    .GroupBy(node => node.RepositoryEntityId)
                    .Select(group => group.First())
                    .ToList();

                if (systemCandidates.Count == 1)
                {
                    suggestedScopeEntityType = (int)C4NodeEntityType.System;
                    suggestedScopeEntityId = systemCandidates[0].RepositoryEntityId;
                    suggestedScopeEntityName = systemCandidates[0].DisplayName;
                }
                else if (systemCandidates.Count > 1)
                {
                    warnings.Add($"Boundary '{sourceFocusName}' contains multiple candidate {requiredScopeEntityTypeName} nodes. Select the required scope explicitly.");
                }
                else
                {
                    warnings.Add($"Boundary '{sourceFocusName}' does not contain a bound {requiredScopeEntityTypeName} node that can be used as the required scope.");
                }
            }

            // All current next-layer transitions (Container from SystemContext, Component from
            // Container) require the System as scope. If we did not pin that down, surface it as
            // a warning so the wizard can prompt the user instead of silently producing nothing.
            if (requiredScopeEntityType is (int)C4NodeEntityType.System
                && (suggestedScopeEntityType != requiredScopeEntityType || suggestedScopeEntityId == null))
            {
                warnings.Add($"Target {targetDiagramType} diagrams require a {requiredScopeEntityTypeName} scope. The wizard must resolve that scope before generation.");
                // The suggestion is cleared as a whole, so a partial or wrong-type suggestion
                // never reaches the response. A Contract with no owning System ends here with two
                // warnings: the no-System one and this one.
                suggestedScopeEntityType = null;
                suggestedScopeEntityId = null;
                suggestedScopeEntityName = null;
            }

            // CanGenerate is true when no scope is required, or when the suggested type matches
            // the required one and has an id. After the clearing above, for System targets this is
            // the same as having a suggested id.
            var response = new C4GenerateNextLayerPreviewResponseDto
            {
                SourceDiagramId = diagram.C4DiagramId,
                SourceDiagramType = (int)diagram.DiagramType,
                TargetDiagramType = (int)targetDiagramType,
                TargetDiagramTypeName = targetDiagramType.ToString(),
                SourceFocusKind = sourceFocusKind,
                SourceFocusName = sourceFocusName,
                RequiredScopeEntityType = requiredScopeEntityType,
                RequiredScopeEntityTypeName = requiredScopeEntityTypeName,
                SuggestedScopeEntityType = suggestedScopeEntityType,
                SuggestedScopeEntityId = suggestedScopeEntityId,
                SuggestedScopeEntityName = suggestedScopeEntityName,
                CanGenerate = requiredScopeEntityType == null
                                || (suggestedScopeEntityType == requiredScopeEntityType && suggestedScopeEntityId.HasValue),
                ScopeStatus = BuildNextLayerScopeStatus(requiredScopeEntityTypeName, suggestedScopeEntityId, suggestedScopeEntityName),
                Warnings = warnings
            };

            // On success the error element is null; on failure the response is null, so callers
            // tell the two apart by which element is set.
            return (response, null);
        }

        /// <summary>
        /// Resolves the subject (view center) of a next-layer draft. A Component draft centered on a
        /// Service or Contract node is subject-centered on that node; every other shape falls back to the
        /// system scope resolved by <see cref="BuildNextLayerPreview"/>.
        /// </summary>
        private static (int? ScopeEntityType, int? ScopeEntityId, string ScopeEntityName) ResolveNextLayerSubject(
            C4DiagramModel sourceDiagram,
            int? sourceNodeId,
            C4DiagramType targetDiagramType,
            int? scopeEntityType,
            int? scopeEntityId,
            string scopeEntityName)
        {
            // Only a Component target with node focus can center on something other than the
            // scope; boundary focus or a Container target keeps the scope as subject.
            if (targetDiagramType == C4DiagramType.Component && sourceNodeId.HasValue)
            {
                var sourceNode = sourceDiagram.Nodes.FirstOrDefault(node => node.C4DiagramNodeId == sourceNodeId.Value);

                // The pattern needs a found node with a bound id. A Service or Contract node then
                // becomes the subject itself, by type, id and display name, instead of its owning
                // System.
                if (sourceNode?.RepositoryEntityId is int containerEntityId &&
                    (sourceNode.RepositoryEntityType == C4NodeEntityType.Service ||
                     sourceNode.RepositoryEntityType == C4NodeEntityType.Contract))
                {
                    return ((int)sourceNode.RepositoryEntityType, containerEntityId, sourceNode.DisplayName);
                }
            }

            // Every other case returns the scope values passed in unchanged, so the subject equals
            // the scope.
            return (scopeEntityType, scopeEntityId, scopeEntityName);
        }

        /// <summary>
        /// Resolves the owning System id of a focussed entity. For a Service we take its System;
        /// for a Contract, its own System or else its Service's System. Other entity types resolve
        /// to no System.
        /// </summary>
        private (int? SystemId, string SystemName) ResolveOwningSystem(C4NodeEntityType entityType, int entityId)
        {
            // A Service gives its loaded System, a Contract goes through ResolveContractSystem,
            // and every other entity type, System included, yields null.
            var system = entityType switch
            {
                C4NodeEntityType.Service => _serviceManager.GetById(entityId)?.System,
                C4NodeEntityType.Contract => ResolveContractSystem(entityId),
                _ => null
            };

            // The condition is true when the system is null or has no SystemId, and both cases
            // return (null, null), so callers only ever see an id together with its name.
            if (!system?.SystemId.HasValue ?? true)
            {
                return (null, null);
            }

            // When the attached System has a blank name, it is reloaded by id for the name; that
            // lookup can still give a null name with a valid id.
            return (system.SystemId.Value,
                    string.IsNullOrWhiteSpace(system.Name)
                        ? _systemManager.GetById(system.SystemId.Value)?.Name
                        : system.Name);
        }

        private Gallerel.Libraries.Model.Config.System ResolveContractSystem(int contractId)
        {
            // A null contract falls through both checks and returns null.
            var contract = _contractManager.GetById(contractId);

            // The contract's own System wins, but only when it carries an id; otherwise the
            // Service route is tried.
            if (contract?.System?.SystemId.HasValue ?? false)
            {
                return contract.System;
            }

            if (contract?.Service?.ServiceId is int serviceId)
            {
                // The Service is loaded again by id, and its System is used instead of anything
                // already on contract.Service.
                return _serviceManager.GetById(serviceId)?.System;
            }

            return null;
        }

        /// <summary>
        /// Resolves which scope entity a next-layer target requires. Container and
        /// Component diagrams both scope to a System.
        /// </summary>
        private static int? GetRequiredScopeEntityType(C4DiagramType diagramType)
        {
            return diagramType switch
            {
                C4DiagramType.Container => (int)C4NodeEntityType.System,
                C4DiagramType.Component => (int)C4NodeEntityType.System,
                _ => null // SystemContext is system-wide — no scope filter.
            };
        }

        /// <summary>
        /// Resolves the scope entity type name. Delegates to <see cref="C4ModelRules"/>.
        /// </summary>
        private static string GetScopeEntityTypeName(int? scopeEntityType)
        {
            return C4ModelRules.ScopeEntityTypeName(scopeEntityType);
        }

        /// <summary>
        /// Turns the resolved scope into the preview's status text, with three outcomes: no scope
        /// needed, scope missing, or scope in use.
        /// </summary>
        private static string BuildNextLayerScopeStatus(string requiredScopeEntityTypeName, int? suggestedScopeEntityId, string suggestedScopeEntityName)
        {
            // A blank required name is taken as no required scope, which is the case for targets
            // where GetRequiredScopeEntityType returns null.
            if (string.IsNullOrWhiteSpace(requiredScopeEntityTypeName))
            {
                return "No additional mandatory scope is required for this preview.";
            }

            if (!suggestedScopeEntityId.HasValue)
            {
                return $"Missing required {requiredScopeEntityTypeName} scope.";
            }

            // When there is no display name, a label is built from the id. For example, required
            // "System", id 12 and no name give "Uses System 'System #12' as required scope."
            var name = string.IsNullOrWhiteSpace(suggestedScopeEntityName)
                ? $"{requiredScopeEntityTypeName} #{suggestedScopeEntityId.Value}"
                : suggestedScopeEntityName;

            return $"Uses {requiredScopeEntityTypeName} '{name}' as required scope.";
        }

        private static string BuildNextLayerDraftName(C4DiagramType targetDiagramType, string scopeEntityLabel)
        {
            // Container drafts are labelled L2 and every other target L3, so a Component draft for
            // scope label "Billing" is named "L3 Draft - Billing".
            var layer = targetDiagramType == C4DiagramType.Container ? "L2" : "L3";
            return $"{layer} Draft - {scopeEntityLabel}";
        }

        private static string BuildNextLayerDraftDescription(C4DiagramModel sourceDiagram, C4GenerateNextLayerPreviewResponseDto previewResponse, string scopeEntityLabel)
        {
            // The focus kind is lower-cased for the sentence. For example: "Auto-created Draft
            // Container diagram from node 'Orders' on diagram #5. Scope: Orders."
            return $"Auto-created Draft {previewResponse.TargetDiagramTypeName} diagram from {previewResponse.SourceFocusKind.ToLowerInvariant()} '{previewResponse.SourceFocusName}' on diagram #{sourceDiagram.C4DiagramId}. Scope: {scopeEntityLabel}.";
        }
    }
}
