/*
 * Applies assistance proposals to a Draft C4 diagram and locates an existing Draft diagram that
 * shares a scope. ApplyAssistance checks the diagram's state and that each requested rule is a
 * safe add. It then asks the assistance service for a preview and writes each proposed node,
 * connector and boundary through the repositories. All writes in one call share a single
 * correlation id. The returned result holds per-kind counts, warnings and the distinct rule ids
 * that produced writes.
 */
namespace Gallerel.WebApiCore.ApiControllers;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore.ModelBuilders;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.ApiControllers.Dtos;
using JsonApiCollection = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Collection;

public partial class C4DiagramsController : ControllerBase
{
    /// <summary>
    /// Persists assisted diagram proposals into the diagram model.
    /// </summary>
    /// <param name="diagramId">Diagram identifier.</param>
    /// <param name="request">Assistance apply request.</param>
    /// <returns>Assistance apply result.</returns>
    [AllowAnonymous]
    [AllowAnonymousWithAllowedReferer]
    [HttpPost("{diagramId}/apply-assistance")]
    public async Task<ActionResult<C4DiagramAssistanceApplyResult>> ApplyAssistance(int diagramId, [FromBody] C4DiagramAssistanceApplyRequest request)
    {
        // Any exception, including one thrown after some rows are already written, is turned into
        // the response built by EndpointError.
        try
        {
            var diagram = await ResolveDiagramAsync(diagramId);
            if (diagram is null)
                return DiagramNotFound(diagramId);

            // Only Draft diagrams accept changes; every other state yields 409, with the current
            // state in the message.
            if (diagram.DiagramState != Gallerel.Libraries.Model.Config.Types.C4DiagramState.Draft)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(409,
                    $"Cannot apply assistance to diagram '{diagramId}' because it is not in Draft state. Current state: {diagram.DiagramState}.",
                    null);
                return StatusCode(409, apiCollection);
            }

            // Validate every rule id in the request against the safe-add allowlist.
            if (request?.RuleIds is { Count: > 0 })
            {
                // Every failing id is gathered, so one 422 response lists all rejected rules; if
                // any id fails, nothing is previewed or written.
                var unsafeIds = request.RuleIds
                    .Where(r => !C4DiagramAssistanceService.IsSafeAddRule(r))
                    .ToList();

                if (unsafeIds.Count > 0)
                {
                    var message = $"The following rule IDs are not safe add-only actions and cannot be applied: {string.Join(", ", unsafeIds)}.";
                    var apiCollection = ApiCollectionHelper.GetApiCollection(422, message);
                    return UnprocessableEntity(apiCollection);
                }
            }

            // A null or empty list skips the check above and goes to the preview unchanged.
            var ruleIds = request?.RuleIds;
            var preview = await _assistanceService.PreviewAssistanceAsync(diagramId, ruleIds);

            // The diagram is looked up again inside the preview, so a null here is also reported
            // as not found.
            if (preview is null)
                return DiagramNotFound(diagramId);

            var result = new C4DiagramAssistanceApplyResult();
            // One sequential id ties together every insert and update made by this request.
            var correlationId = SequentialGuid.NewSequentialGuid();
            // A set keeps each rule id once, even when one rule yields several nodes, connectors
            // or boundaries.
            var appliedRuleIds = new HashSet<string>();

            foreach (var diff in preview.Nodes)
            {
                // A missing entity type or element kind falls back to the enum member with value
                // 0.
                var node = new C4DiagramNodeModel
                {
                    C4DiagramId = diagramId,
                    DisplayName = diff.EntityName,
                    RepositoryEntityType = (C4NodeEntityType)(diff.RepositoryEntityType ?? 0),
                    RepositoryEntityId = diff.RepositoryEntityId,
                    C4ElementKind = (C4ElementKind)(diff.C4ElementKind ?? 0),
                    Description = diff.Description
                };

                SeedNodeC4Properties(node);

                // The alias needs the generated key, so each node is inserted and then updated; a
                // new id of 42 gives the alias "node_42".
                var newId = await _nodeRepository.InsertAsync(node, correlationId);
                node.C4DiagramNodeId = newId;
                node.Alias = $"node_{newId}";
                await _nodeRepository.UpdateAsync(node, correlationId);
                result.AddedNodeCount++;
                appliedRuleIds.Add(diff.RuleId);
            }

            foreach (var diff in preview.Connectors)
            {
                // A connector missing either end is skipped with a warning; it is not counted and
                // its rule id is not recorded.
                if (diff.SourceNodeId is null || diff.TargetNodeId is null)
                {
                    result.Warnings.Add($"Skipped connector '{diff.EntityName}': missing source or target node ID.");
                    continue;
                }

                var connector = new C4DiagramConnectorModel
                {
                    C4DiagramId = diagramId,
                    SourceC4DiagramNodeId = diff.SourceNodeId.Value,
                    TargetC4DiagramNodeId = diff.TargetNodeId.Value,
                    Label = diff.ConnectorLabel
                };

                await _c4repository.InsertConnectorAsync(connector, correlationId);
                result.AddedConnectorCount++;
                appliedRuleIds.Add(diff.RuleId);
            }

            foreach (var diff in preview.Boundaries)
            {
                // Boundaries created here are always marked with the ASSISTED type.
                var boundary = new C4DiagramBoundaryModel
                {
                    C4DiagramId = diagramId,
                    DisplayName = diff.EntityName,
                    BoundaryType = (int)C4BoundaryType.ASSISTED
                };

                // Same insert-then-update order as nodes: id 7 becomes alias "bnd_7".
                var newId = await _boundaryRepository.InsertAsync(boundary, correlationId);
                boundary.C4DiagramBoundaryId = newId;
                boundary.Alias = $"bnd_{newId}";
                await _boundaryRepository.UpdateAsync(boundary, correlationId);
                result.AddedBoundaryCount++;
                appliedRuleIds.Add(diff.RuleId);
            }

            // Preview warnings are added after any connector-skip warnings from this call.
            result.Warnings.AddRange(preview.Warnings);
            // Ordinal sorting gives a stable, culture-independent order for the applied ids.
            result.AppliedRuleIds = appliedRuleIds.OrderBy(r => r, StringComparer.Ordinal).ToList();

            return Ok(result);
        }
        catch (Exception err)
        {
            return EndpointError(err, "Could not apply assistance changes to the diagram", nameof(ApplyAssistance));
        }
    }

    /// <summary>
    /// Finds an existing Draft diagram in the same scope as the source diagram.
    /// Returns null if the diagram has no scope or no compatible Draft diagram exists.
    /// </summary>
    private async Task<C4DiagramModel?> FindExistingDraftForScopeAsync(C4DiagramModel source)
    {
        // A diagram with no scope cannot be scope-matched.
        if (source.ScopeEntityType is null || source.ScopeEntityId is null)
            return null;

        // All diagrams are loaded and filtered in memory; the first match in repository order is
        // returned. That match can be the source itself if it is a Draft.
        var allDiagrams = await _c4repository.GetAllForMapDiagramsAsync();
        return allDiagrams.FirstOrDefault(d =>
            d.DiagramType == source.DiagramType &&
            d.ScopeEntityType == source.ScopeEntityType &&
            d.ScopeEntityId == source.ScopeEntityId &&
            d.DiagramState == Gallerel.Libraries.Model.Config.Types.C4DiagramState.Draft);
    }
}
