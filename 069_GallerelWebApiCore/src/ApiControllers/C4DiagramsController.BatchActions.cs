/*
 * Handles batch soft-delete, permanent delete and tag changes for C4 diagrams, adds a boundary to
 * one diagram, and masks operational summaries by permission. Each batch endpoint rejects an empty
 * id list, then loads every distinct diagram once into a dictionary keyed by id. Next,
 * CanUseAllAsync checks the whole batch, and a single inaccessible diagram refuses the entire
 * request with 403 before anything is written. The per-id work then reads from that same
 * dictionary, so an id whose lookup came back null is reported as NotFound instead of failing the
 * batch. AddBoundary first fills defaults and validates inside one try block, and only then
 * inserts the boundary and gives it a default alias.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;
using System.Security.Claims;
using System.Threading.Tasks;
using Dapper;
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebApiCore.ApiControllers;

public partial class C4DiagramsController : ControllerBase
{
    /// <summary>
    /// Builds a fresh summary of the same subtype and copies each field only when the matching
    /// permission allows it. For example, with canViewMonitoring false, MonitoringState becomes
    /// "NotConfigured" and ResourceCount becomes 0. RemoteActionAvailable is true only when both
    /// canExposeRemoteActions and the source flag are true. Direction is always copied.
    /// </summary>
    static C4OperationalSummaryBase FilterMonitoredEntityOperationalSummary(
        C4OperationalSummaryBase operationalSummary,
        bool canViewEntity,
        bool canViewMonitoring,
        bool canExposeRemoteActions)
    {
        // A null summary, or any subtype other than the two handled here, matches only the discard
        // arm and yields null.
        return operationalSummary switch
        {
            C4ServiceOperationalSummary summary => new C4ServiceOperationalSummary
            {
                MonitoringState = canViewMonitoring ? summary.MonitoringState : "NotConfigured",
                ResourceCount = canViewMonitoring ? summary.ResourceCount : 0,
                RemoteActionAvailable = canExposeRemoteActions && summary.RemoteActionAvailable,
                TransportContractsCount = canViewEntity ? summary.TransportContractsCount : 0,
                BpmsCount = canViewEntity ? summary.BpmsCount : 0,
                IntegrationsCount = canViewEntity ? summary.IntegrationsCount : 0,
                C4DiagramUsageCount = canViewEntity ? summary.C4DiagramUsageCount : 0,
                CustomMetaDataCount = canViewEntity ? summary.CustomMetaDataCount : 0,
                Direction = summary.Direction,
            },
            C4ContractOperationalSummary summary => new C4ContractOperationalSummary
            {
                MonitoringState = canViewMonitoring ? summary.MonitoringState : "NotConfigured",
                ResourceCount = canViewMonitoring ? summary.ResourceCount : 0,
                RemoteActionAvailable = canExposeRemoteActions && summary.RemoteActionAvailable,
                IntegrationsCount = canViewEntity ? summary.IntegrationsCount : 0,
                C4DiagramUsageCount = canViewEntity ? summary.C4DiagramUsageCount : 0,
                CustomMetaDataCount = canViewEntity ? summary.CustomMetaDataCount : 0,
                ServiceName = canViewEntity ? summary.ServiceName : null,
                SystemName = canViewEntity ? summary.SystemName : null,
            },
            _ => null,
        };
    }

    /// <summary>
    /// Delete a batch of C4 diagrams.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(List<string>))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(403, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("Delete/Batch")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.Writable)]
    public async Task<ActionResult<ApiCollection>> DeleteBatch([FromBody] IdListRequestDto request, bool includeRestricted = false)
    {
        // The null-conditional read means a missing body gets the same 400 as an empty list, not a
        // NullReferenceException.
        var ids = request?.Ids;
        if (ids == null || ids.Count <= 0)
        {
            return BadRequest(ApiCollectionHelper.GetApiCollection((int)StatusCodes.Status400BadRequest, "No C4 diagram ids were given."));
        }

        // Every repository write in this batch receives this one correlation id.
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            // Each distinct id is looked up once, and an id whose lookup returns null keeps a key
            // with a null value.
            var diagrams = await LoadBatchAsync(request.Ids);
            // All-or-nothing: the access check runs over every loaded diagram before any diagram
            // is changed.
            if (!await CanUseAllAsync(diagrams.Values, includeRestricted))
            {
                return BatchForbidden();
            }

            var batchStatuses = new List<string>(request.Ids.Count);
            // Iterates the request ids with duplicates kept, so the status list matches the
            // request one-to-one in order. For ids [4, 4], the first call marks the shared
            // dictionary instance Deleted, so the second call returns the unchanged status without
            // writing.
            foreach (var id in request.Ids)
            {
                // Every request id has a dictionary key because LoadBatchAsync loaded all of them.
                batchStatuses.Add(await SoftDeleteAsync(id, diagrams[id], correlationId));
            }

            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, batchStatuses));
        }
        catch (Exception ex)
        {
            // Failures while loading or checking access land here; a failure to update one diagram
            // is caught inside SoftDeleteAsync and becomes a per-id status.
            return EndpointError(ex, "Could not delete the C4 diagrams", "DeleteBatch");
        }
    }

    /// <summary>
    /// Permanently delete a batch of C4 diagrams.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(HardDeleteBatchOutcome))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(403, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("HardDelete/Batch")]
    [HttpPost]
    [Authorize(Policy = "Administrator")]
    [C4RepositoryAccess(C4RepositoryUse.Writable)]
    public async Task<ActionResult<ApiCollection>> HardDeleteBatch([FromBody] IdListRequestDto request, bool includeRestricted = false)
    {
        var ids = request?.Ids;
        if (ids == null || ids.Count <= 0)
        {
            return BadRequest(ApiCollectionHelper.GetApiCollection((int)StatusCodes.Status400BadRequest, "No C4 diagram ids were given."));
        }

        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            var diagrams = await LoadBatchAsync(request.Ids);
            if (!await CanUseAllAsync(diagrams.Values, includeRestricted))
            {
                return BatchForbidden();
            }

            var refusals = new List<HardDeleteRefusal>();
            // Distinct ensures each diagram gets at most one delete attempt and at most one
            // refusal, even when the request repeats an id.
            foreach (var id in request.Ids.Distinct())
            {
                // Only SQL error 547 is turned into a refusal. Any other exception leaves
                // HardDeleteOneAsync and ends the batch at the outer catch, and diagrams deleted
                // before it are not restored here.
                var refusal = await HardDeleteOneAsync(id, diagrams[id], correlationId);
                if (refusal != null)
                {
                    refusals.Add(refusal);
                }
            }

            // Completed is always true on this path, because an aborted batch returns through the
            // catch instead.
            var outcome = new HardDeleteOutcome
            {
                Completed = true,
                Refusals = refusals,
            };

            // The original request ids, duplicates included, are passed along with the outcome.
            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, HardDeleteBatchOutcome.From(request.Ids, outcome)));
        }
        catch (Exception ex)
        {
            return EndpointError(ex, "Could not permanently delete the C4 diagrams", "HardDeleteBatch");
        }
    }

    /// <summary>
    /// Add or remove descriptive tags for a batch of C4 diagrams.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(List<string>))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(403, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("Tags/Batch")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.Writable)]
    public async Task<ActionResult<ApiCollection>> TagsBatch([FromBody] BulkTagChangeRequestDto request, bool includeRestricted = false)
    {
        var ids = request?.Ids;
        if (ids == null || ids.Count <= 0)
        {
            return BadRequest(ApiCollectionHelper.GetApiCollection((int)StatusCodes.Status400BadRequest, "No C4 diagram ids were given."));
        }

        try
        {
            var diagrams = await LoadBatchAsync(request.Ids);
            if (!await CanUseAllAsync(diagrams.Values, includeRestricted))
            {
                return BatchForbidden();
            }

            // The third delegate answers from the preloaded dictionary, giving "NotFound" for ids
            // whose diagram was not found and null otherwise, so the tag runner needs no second
            // lookup.
            return await this.RunTagChangeBatchAsync(
                request,
                "C4 Diagram",
                _logger,
                new TagChangeActions(
                    (id, tagId, correlationId) => _c4repository.AddTagAsync(tagId, id, correlationId),
                    (id, tagId, correlationId) => _c4repository.RemoveTagAsync(tagId, id, correlationId),
                    id => Task.FromResult(diagrams[id] == null ? "NotFound" : null)),
                "TagsBatch");
        }
        catch (Exception ex)
        {
            return EndpointError(ex, "Could not change the tags of the C4 diagrams", "TagsBatch");
        }
    }

    /// <summary>
    /// Lookups run one after another, one per distinct id: ids [3, 3, 7] cause two repository calls
    /// and produce keys 3 and 7.
    /// </summary>
    async Task<Dictionary<int, C4DiagramModel>> LoadBatchAsync(IEnumerable<int> ids)
    {
        var diagrams = new Dictionary<int, C4DiagramModel>();
        foreach (var id in ids.Distinct())
        {
            diagrams[id] = await _c4repository.GetByIdAsync(id);
        }

        return diagrams;
    }

    async Task<bool> CanUseAllAsync(IEnumerable<C4DiagramModel> diagrams, bool includeRestricted)
    {
        // When the security service allows restricted diagram sets for this flag, the per-set
        // check is skipped entirely.
        if (_c4DiagramSetSecurityService.CanIncludeRestrictedC4DiagramSets(includeRestricted))
        {
            return true;
        }

        var accessibleSetIds = await _c4DiagramSetSecurityService.GetAccessibleC4DiagramSetIdsAsync();
        // Null entries pass so that unknown ids do not cause a 403; they are reported as NotFound
        // later. An empty sequence also passes, because All returns true.
        return diagrams.All(d => d == null || accessibleSetIds.Contains(d.C4DiagramSetId));
    }

    ObjectResult BatchForbidden()
        => new ObjectResult(ApiCollectionHelper.GetApiCollection((int)StatusCodes.Status403Forbidden, "Forbidden, You are not authorized to use one or more of these C4 diagrams."))
        {
            // Setting StatusCode on the ObjectResult makes the response status 403 to match the
            // body's code.
            StatusCode = StatusCodes.Status403Forbidden,
        };

    async Task<string> SoftDeleteAsync(int id, C4DiagramModel diagram, Guid correlationId)
    {
        if (diagram == null)
        {
            return "NotFound";
        }

        // A diagram that is already deleted is reported as unchanged and causes no write.
        if (diagram.DiagramState == C4DiagramState.Deleted)
        {
            return BatchStatusUnchanged;
        }

        try
        {
            // These changes are made on the instance held in the caller's dictionary, so later
            // duplicate ids see the Deleted state. CustomMetaDatas is set to null before the
            // update is sent.
            diagram.DiagramState = C4DiagramState.Deleted;
            diagram.CustomMetaDatas = null;
            await _c4repository.UpdateAsync(diagram, correlationId);
            return BatchStatusDeleted;
        }
        catch (Exception ex)
        {
            // The failure is logged with the diagram id and returned as a status, so the remaining
            // ids in the batch are still processed.
            _logger.LogError(ex, "Uri: '{C4Diagrams_DeleteBatch_RequestUri}', DiagramId: {DiagramId}, {C4Diagrams_DeleteBatch_ErrorMessage}", HttpContext.GetRequestUriString(), id, ex.Message);
            return BatchStatusFailed;
        }
    }

    /// <summary>
    /// Returns null on success and a refusal otherwise; the caller collects only the non-null
    /// results.
    /// </summary>
    async Task<HardDeleteRefusal> HardDeleteOneAsync(int id, C4DiagramModel diagram, Guid correlationId)
    {
        if (diagram == null)
        {
            // The NotFound refusal carries no Name, because no diagram was loaded for this id.
            return new HardDeleteRefusal
            {
                Id = id,
                Reason = "NotFound",
            };
        }

        try
        {
            await _c4repository.DeleteAsync(id, correlationId);
            return null;
        }
        catch (SqlException ex) when (ex.Number == 547)
        {
            // SQL Server error 547 is a constraint conflict, such as a row that still references
            // this diagram; the diagram is reported as referenced, with its name, instead of
            // aborting the batch.
            _logger.LogWarning(ex, "Uri: '{C4Diagrams_HardDeleteBatch_RequestUri}', DiagramId: {DiagramId}, persisted references prevented deletion", HttpContext.GetRequestUriString(), id);
            return new HardDeleteRefusal
            {
                Id = id,
                Name = diagram.Name,
                Reason = BatchRefusalReferenced,
            };
        }
    }

    /// <summary>
    /// Add a boundary to a C4 diagram.
    /// </summary>
    [ProducesResponseType(201, Type = typeof(C4DiagramBoundaryModel))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/boundaries")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.Writable)]
    public async Task<ActionResult> AddBoundary(int id, C4DiagramBoundaryModel data)
    {
        // The insert and the later alias update share this correlation id.
        var correlationId = SequentialGuid.NewSequentialGuid();
        C4DiagramModel diagram;
        string error;
        // Resolution, defaulting and validation are grouped here, so the 400 for a rule error is
        // returned outside the try block.
        try
        {
            var resolved = await ResolveDiagramAsync(id);
            diagram = resolved;
            if (diagram == null)
            {
                return DiagramNotFound(id);
            }

            // The route id always overrides any diagram id sent in the body.
            data.C4DiagramId = id;

            // Domain defaults apply only when a DomainId is given and the domain is found; an
            // unknown DomainId leaves the boundary as sent.
            if (data.DomainId.HasValue)
            {
                var domain = _domainManager.GetById(data.DomainId.Value);
                if (domain != null)
                {
                    // The domain's default type is used only when the caller left the boundary
                    // type Unspecified and the rule returns a type for this diagram type.
                    if (data.BoundaryType == (int)C4BoundaryType.Unspecified
                        && C4ModelRules.DomainDefaultBoundaryTypeOn(diagram.DiagramType, domain.DefaultBoundaryType) is { } defaulted)
                    {
                        data.BoundaryType = (int)defaulted;
                    }
                    // The domain's label fills the description only when the caller sent no
                    // description.
                    if (!string.IsNullOrEmpty(domain.DefaultTypeLabel) && string.IsNullOrEmpty(data.Description))
                    {
                        data.Description = domain.DefaultTypeLabel;
                    }
                }
            }

            // The subject binding is derived only when the caller supplied no binding, that is,
            // when the normalized entity type is C4NodeNotSpecified. A binding the caller supplied
            // is kept as sent.
            if (C4ModelRules.IsDerivedSubjectBoundary(diagram.DiagramType, (C4BoundaryType)data.BoundaryType, data.IsSubjectBoundary)
                && NormalizeRequestedBinding(data.RepositoryEntityType, data.RepositoryEntityId).Item1 == C4NodeEntityType.C4NodeNotSpecified)
            {
                var derived = C4ModelRules.SubjectBoundaryBinding(
                    diagram.DiagramType,
                    diagram.ScopeEntityType,
                    diagram.ScopeEntityId,
                    diagram.SubjectEntityType,
                    diagram.SubjectEntityId);
                // When no binding can be derived, both binding fields are set to null.
                data.RepositoryEntityType = derived == null ? null : (int?)derived.EntityType;
                data.RepositoryEntityId = derived?.EntityId;
            }

            // General boundary rules are checked first, and the subject boundary rule runs only
            // when they pass, so the first error found is the one returned.
            error = GetBoundaryRuleError(diagram, data) ?? GetSubjectBoundaryRuleError(diagram, data);
        }
        catch (Exception ex)
        {
            return ChildEndpointError(ex, "Could not insert boundary", "AddBoundary", id);
        }

        if (error != null)
        {
            return BadRequest(ApiCollectionHelper.GetApiCollection((int)StatusCodes.Status400BadRequest, error));
        }

        try
        {
            // The insert comes first because the default alias is built from the new id. For
            // example, id 42 gives "bnd_42", which is then saved in a second write.
            var boundaryId = await _boundaryRepository.InsertAsync(data, correlationId);
            data.C4DiagramBoundaryId = boundaryId;
            if (string.IsNullOrWhiteSpace(data.Alias))
            {
                data.Alias = $"bnd_{boundaryId}";
                await _boundaryRepository.UpdateAsync(data, correlationId);
            }

            // Responds with 201, a location built from the diagram id and the new boundary id, and
            // the boundary with its id and alias filled in.
            return Created($"/api/C4Diagrams/{id}/boundaries/{boundaryId}", data);
        }
        catch (Exception ex)
        {
            return ChildEndpointError(ex, "Could not insert boundary", "AddBoundary", id);
        }
    }
}
