/*
 * Handles HTTP create, update, delete and duplicate requests for C4 diagrams, each behind an
 * authorization policy and a write-access filter on the C4 repository. Create and update share one
 * pipeline: reject malformed input, overwrite identity and mode fields with server-side values,
 * normalize the subject, then check scope and subject against the diagram type before writing
 * through the repository. Update and delete first load the stored diagram and answer not-found
 * when it is absent. Each request draws a sequential correlation id that is handed to the
 * repository write so related log entries can be grouped.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;

namespace Gallerel.WebApiCore.ApiControllers;

public partial class C4DiagramsController : ControllerBase
{
  /// <summary>
  /// Create a new C4 diagram.
  /// </summary>
  [ProducesResponseType(StatusCodes.Status201Created, Type = typeof(C4DiagramModel))]
  [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
  [ProducesResponseType(StatusCodes.Status422UnprocessableEntity, Type = typeof(Error))]
  [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
  [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
  [Route("")]
  [ActionName("Add")]
  [HttpPost]
  [Authorize(Policy = "Administrator | Repository_C:Repository_C4DiagramSets")]
  [C4RepositoryAccess(C4RepositoryUse.Write)]
  public async Task<ActionResult<ApiCollection>> Add(C4DiagramModel data, [FromQuery] bool allowLayeredScopeOverride = false)
  {
    // A unique ID is used to log all strings that are related to the same process
    var correlationId = SequentialGuid.NewSequentialGuid();

    // Validation failures return early with 400 or 422; anything thrown by the lookups,
    // normalization or insert falls to the catch below, where EndpointError receives the exception
    // and the action name and its result becomes the response.
    try
    {
      // A missing body is answered before any property is read, so the checks below can
      // dereference data freely.
      if (data is null)
      {
        return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "data is required", null));
      }

      if (string.IsNullOrWhiteSpace(data.Name))
      {
        return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Name is required", null));
      }

      // Zero and negative set ids are rejected here, before any access check or repository lookup
      // is attempted.
      if (data.C4DiagramSetId <= 0)
      {
        return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "C4DiagramSetId is required and must be greater than 0", null));
      }

      // DiagramMode is required in the wire contract: 0 = FreeDraw, 1 = Layered.
      if (!Enum.IsDefined(typeof(C4DiagramMode), data.DiagramMode))
      {
        // This check runs on the client's value even though the mode is overwritten from the set
        // further down, so an undefined value such as 5 is rejected before the set is ever looked
        // up.
        return BadRequest(ApiCollectionHelper.GetApiCollection(
            StatusCodes.Status400BadRequest,
            $"Invalid DiagramMode '{data.DiagramMode}'. Allowed values are {(int)C4DiagramMode.FreeDraw} (Free Draw) and {(int)C4DiagramMode.Layered} (Layered).",
            null));
      }

            // The route resolves the authoritative set (C4DiagramId is unknown at create time).
            if (_c4DiagramSetSecurityService != null)
            {
                (int statusCode, string message, C4DiagramSetModel? set) = await _c4DiagramSetSecurityService.GetC4DiagramSetIfUserHaveAccessAsync(data.C4DiagramSetId, includeRestricted: false);
                // The status code and message produced by the security service are passed through
                // unchanged, so the caller sees whatever refusal it chose.
                if (set == null)
                {
                    ApiCollection forbiddenAccess = ApiCollectionHelper.GetApiCollection(statusCode, message, null);
                    return StatusCode(statusCode, forbiddenAccess);
                }

                // DiagramMode is read-only after creation; the set is authoritative.
                data.DiagramMode = set.DiagramMode;
            }

            // Resolve the set and derive the mode server-side from it.
            C4DiagramSetModel? c4DiagramSetModel = await _c4repository.GetSetAsync(data.C4DiagramSetId);
            // When the repository finds the set, its mode has the last word; when it returns null
            // the mode stays as the security service set it, or as the client sent it if no
            // security service is configured.
            if (c4DiagramSetModel is C4DiagramSetModel)
            {
                data.DiagramMode = c4DiagramSetModel.DiagramMode;
            }

            // A new diagram is immediately renderable — Draft is a manual state, not automatic.
            data.DiagramState = C4DiagramState.Active;

      // Normalize the subject, then validate scope and subject against the diagram type.
      NormalizeSubject(data);

      // The ?? chain reports only the first problem: the subject rule is consulted only when the
      // scope check returned null.
      string? scopeError = ValidateScopeEntityTypeForSave(data)
          ?? C4ModelRules.GetSubjectError(data.DiagramType, data.SubjectEntityType, data.SubjectEntityId);
      if (scopeError is not null)
      {
        return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, scopeError, null));
      }

            // Only Container and Component diagrams in a Layered set count as child layers; any
            // other type, or any diagram in a non-Layered set, skips the scope requirement below.
            bool createsLayeredChildDiagram =
                data.DiagramMode == C4DiagramMode.Layered &&
                (data.DiagramType == C4DiagramType.Container || data.DiagramType == C4DiagramType.Component);

            // A scope counts only when both its type and its id are present; a type without an id
            // is treated as no scope.
            bool hasExplicitScope =
                data.ScopeEntityType.HasValue &&
                data.ScopeEntityId.HasValue;

            // Example: a Layered set, DiagramType Component, no ScopeEntityId and no query flag
            // yields 422 with the [C4_LAYERED_SCOPE_REQUIRED] marker; the same request with
            // allowLayeredScopeOverride=true is logged below and then inserted.
            if (createsLayeredChildDiagram && !hasExplicitScope && !allowLayeredScopeOverride)
            {
                string layerName = data.DiagramType == C4DiagramType.Container ? "Container" : "Component";

                string scopeMessage =
                    $"[C4_LAYERED_SCOPE_REQUIRED] Cannot create layered {layerName} diagram without scope. " +
                    "Recommended path: open the parent layer and use Generate next layer from a focused node or boundary to infer scope. " +
                    "If this is intentional, retry with query parameter allowLayeredScopeOverride=true.";

                ApiCollection scopedCreateError = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status422UnprocessableEntity,
                    scopeMessage,
                    null);

                return UnprocessableEntity(scopedCreateError);
            }

            if (createsLayeredChildDiagram && !hasExplicitScope && allowLayeredScopeOverride)
            {
                // The override path still inserts; this entry records that a child layer was
                // created without any scope.
                _logger.LogInformation("Creating layered diagram with explicit scope override. DiagramType: {DiagramType}, SetId: {SetId}, Name: {Name}",
                    data.DiagramType, data.C4DiagramSetId, data.Name);
            }

            // The diagram returned by the repository, not the request body, is what the response
            // serializes.
            C4DiagramModel diagram = await _c4repository.InsertAsync(data, correlationId);
      ApiCollection api = ApiCollectionHelper.GetOkApiCollection(HttpContext, diagram);
      // The collection's Href becomes the Location header of the 201 response.
      return Created(api.Collection.Href, api);
    }
    catch (Exception ex)
    {
      return EndpointError(ex, "Could not create the C4 diagram", nameof(Add));
    }
  }

  /// <summary>
  /// Update an existing C4 diagram.
  /// </summary>
  [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(C4DiagramModel))]
  [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
  [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
  [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
  [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
  [Route("{id:int}")]
  [HttpPut]
  [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
  [C4RepositoryAccess(C4RepositoryUse.Write)]
  public async Task<ActionResult<ApiCollection>> Edit(int id, C4DiagramModel data)
  {
    // A unique ID is used to log all strings that are related to the same process
    var correlationId = SequentialGuid.NewSequentialGuid();

    try
    {
      // Loading the stored diagram first gives a clean not-found for unknown ids and supplies the
      // server-side values copied over the request below.
      C4DiagramModel? existing = await ResolveDiagramAsync(id);
      if (existing is null)
      {
        return DiagramNotFound(id);
      }

      // The route owns identity: never trust client-supplied owner / set /
      // sharing / mode.
      data.C4DiagramId = id;
      data.C4DiagramSetId = existing.C4DiagramSetId;
      data.IsShared = existing.IsShared;
      data.OwnerId = existing.OwnerId;
      data.DiagramMode = existing.DiagramMode;

            // Omitting the subject type keeps the stored subject pair; for example, a body that
            // only changes Name inherits the existing SubjectEntityType and SubjectEntityId, so
            // the subject comparison below can see it as unchanged.
            if (!data.SubjectEntityType.HasValue)
            {
                data.SubjectEntityType = existing.SubjectEntityType;
                data.SubjectEntityId = existing.SubjectEntityId;
            }

      // Normalize the subject, then validate scope and subject against the
      // diagram type only when they actually changed, so metadata-only updates
      // don't break existing diagrams.
      NormalizeSubject(data);

      // A change of diagram type forces both checks, because a scope or subject valid for the old
      // type may not fit the new one; with the type unchanged, each check runs only if its own
      // pair of fields differs from the stored one.
      bool diagramTypeUnchanged = data.DiagramType == existing.DiagramType;
      bool scopeUnchanged = diagramTypeUnchanged
          && data.ScopeEntityType == existing.ScopeEntityType
          && data.ScopeEntityId == existing.ScopeEntityId;
      bool subjectUnchanged = diagramTypeUnchanged
          && data.SubjectEntityType == existing.SubjectEntityType
          && data.SubjectEntityId == existing.SubjectEntityId;

      // Example: same type and scope but a new subject id runs only GetSubjectError; a new type
      // runs the scope check first and the subject rule only if that passes.
      string? editError = (scopeUnchanged ? null : ValidateScopeEntityTypeForSave(data))
          ?? (subjectUnchanged ? null : C4ModelRules.GetSubjectError(data.DiagramType, data.SubjectEntityType, data.SubjectEntityId));
      if (editError is not null)
      {
        return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, editError, null));
      }

      // Required custom metadata is validated on every update, whether or not scope or subject
      // changed, and all problems are collected into one list for a single 400 response.
      List<Error> errors = new();
      ValidationHelper.ValidateRequiredCustomMetaDatas(_customMetaDataManager, CustomMetaDataRepositoryTypes.C4Diagrams, data.CustomMetaDatas, errors);
      if (errors.Count > 0)
      {
        return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request, Input error(s)", errors));
      }

            _logger.LogInformation("Updating C4 diagram. DiagramId: {DiagramId}, SetId: {SetId}, Name: {Name}, DiagramType: {DiagramType}, DiagramState: {DiagramState}, ScopeEntityType: {ScopeEntityType}, ScopeEntityId: {ScopeEntityId}, CustomMetaDataCount: {CustomMetaDataCount}",
                    data.C4DiagramId, existing.C4DiagramSetId, data.Name, data.DiagramType, data.DiagramState, data.ScopeEntityType, data.ScopeEntityId, data.CustomMetaDatas?.Count ?? 0);

            // Async flow must be enabled for the ambient transaction to follow the awaits below;
            // the update and any rebind commit together only when Complete is reached, and an
            // exception before it lets disposal roll the transaction back.
            using var scope = new TransactionScope(TransactionScopeOption.Required, TransactionScopeAsyncFlowOption.Enabled);

            C4DiagramModel diagram = await _c4repository.UpdateAsync(data, correlationId);

            // When scope or subject changed, rebind the subject boundary.
            if (!scopeUnchanged || !subjectUnchanged)
            {
                // Both the stored and the incoming model are passed, and this call runs inside the
                // same transaction as the update.
                await RebindSubjectBoundaryAsync(existing, data, correlationId);
            }

            scope.Complete();

      ApiCollection api = ApiCollectionHelper.GetOkApiCollection(HttpContext, diagram);
      return Ok(api);
    }
    catch (Exception ex)
    {
      // Every field is read with ?. so logging still works when the request body is null; any
      // failure in the try block, including validation code that throws, ends as a 500.
      var api = ApiCollectionHelper.GetApiCollection(
          StatusCodes.Status500InternalServerError,
          "Could not update the C4 diagram",
          ex);
      _logger.LogError(
          ex,
          "Uri: '{C4Diagrams_Edit_RequestUri}', DiagramId: {DiagramId}, SetId: {SetId}, Name: {Name}, DiagramType: {DiagramType}, DiagramState: {DiagramState}, ScopeEntityType: {ScopeEntityType}, ScopeEntityId: {ScopeEntityId}, CustomMetaDataCount: {CustomMetaDataCount}, {C4Diagrams_Edit_ErrorMessage}",
          HttpContext.GetRequestUriString(),
          data?.C4DiagramId,
          data?.C4DiagramSetId,
          data?.Name,
          data?.DiagramType,
          data?.DiagramState,
          data?.ScopeEntityType,
          data?.ScopeEntityId,
          data?.CustomMetaDatas?.Count ?? 0,
          api.GetErrorMessageForLog());
      return StatusCode(StatusCodes.Status500InternalServerError, api);
    }
  }

  /// <summary>
  /// Delete a C4 diagram. Administrator only.
  /// </summary>
  [ProducesResponseType(StatusCodes.Status204NoContent)]
  [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
  [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
  [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
  [Route("{id:int}")]
  [HttpDelete]
  [Authorize(Policy = "Administrator")]
  [C4RepositoryAccess(C4RepositoryUse.Write)]
  public async Task<ActionResult> Delete(int id)
  {
    var correlationId = SequentialGuid.NewSequentialGuid();

    try
    {
      // Checking existence first answers an unknown id with not-found instead of sending the
      // delete to the repository.
      C4DiagramModel? existing = await ResolveDiagramAsync(id);
      if (existing is null)
      {
        return DiagramNotFound(id);
      }

      // The correlation id ties the repository's log entries for this delete together.
      await _c4repository.DeleteAsync(id, correlationId);
      return NoContent();
    }
    catch (SqlException ex) when (ex.Number == 547)
    {
      // A persisted reference blocks the delete.
      ApiCollection conflict = ApiCollectionHelper.GetApiCollection(
          StatusCodes.Status409Conflict,
          "Cannot delete this diagram because persisted references to it could not be removed automatically.",
          null);
      // SQL Server error 547 is a constraint conflict; it is reported as 409 and logged as a
      // warning, while any other exception still reaches EndpointError.
      _logger.LogWarning(ex, "Uri: '{C4Diagrams_Delete_RequestUri}', persisted references prevented deletion", HttpContext.GetRequestUriString());
      return Conflict(conflict);
    }
    catch (Exception ex)
    {
      return EndpointError(ex, "Could not delete the C4 diagram", nameof(Delete));
    }
  }

    /// <summary>
    /// Alias for <see cref="Clone"/>.
    /// </summary>
    [ProducesResponseType(StatusCodes.Status201Created, Type = typeof(C4DiagramModel))]
    [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
    [Route("{id:int}/Duplicate")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_C:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.Write)]
    public Task<ActionResult<ApiCollection>> Duplicate(int id, ItemName data) => Clone(id, null, data);

    /// <summary>
    /// Clones the specified diagram.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="diagramState">Target state of the cloned diagram (defaults to the source diagram's state).</param>
    /// <param name="data">The payload containing the new diagram name.</param>
    /// <returns>ActionResult&lt;ApiCollection&gt;.</returns>
    /// <response code="404">The source diagram could not be found.</response>
    [ProducesResponseType(201, Type = typeof(C4DiagramModel))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    // Duplicate calls this; POST {id}/Clone is served by CloneDiagramAsync.
    [NonAction]
    [Authorize(Policy = "Administrator | Repository_C:Repository_C4DiagramSets")]
    public async Task<ActionResult<ApiCollection>> Clone(int id, [FromQuery] C4DiagramState? diagramState = null, [FromBody] ItemName data = null)
    {
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            var existing = await ResolveDiagramAsync(id);
            if (existing == null)
                return DiagramNotFound(id);

            // A null body leaves data null, so data.name throws here, and the general catch turns
            // that into a 500 rather than a 400. When diagramState is null, the clone takes the
            // source diagram's state.
            var result = await _c4repository.CloneAsync(data.Name, id, cloneC4DiagramState: diagramState, correlationId);

            var coll = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);
            // The Location header needs an atom link with rel "self" on the result. First throws
            // if there is none, and that also ends in the 500 handler even though the clone was
            // already created.
            return Created(ApiCollectionHelper.GetHrefForItem(result, HttpContext), coll);
        }
        catch (Exception ex)
        {
            var errMessage = ApiCollectionHelper.GetApiCollection(500, "Could not create a C4 diagram", ex);
            _logger.LogError(ex,
                "Uri: '{C4Diagrams_Add_RequestUri}', {C4Diagrams_Add_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errMessage.GetErrorMessageForLog());
            return StatusCode(500, errMessage);
        }
    }
}
