/*
 * Serves HTTP endpoints that update, delete, duplicate and promote one stored C4 diagram, plus
 * helpers that check scope-entity rules and next-layer generation. Edit, Delete and Promote each
 * make a sequential correlation id and look the diagram up with ResolveDiagramAsync, returning
 * DiagramNotFound when it is null. Only after that lookup do they call the repository, passing the
 * correlation id along. Failures become ApiCollection error payloads: Edit builds its own 500
 * response, while Delete and Promote hand unexpected exceptions to EndpointError. Duplicate passes
 * the work to Clone with a null second argument.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Models;

namespace Gallerel.WebApiCore.ApiControllers;

public partial class C4DiagramsController : ControllerBase
{
    /// <summary>
    /// Edits the <see cref="C4DiagramModel"/> by using the specified identifier.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="data">The data.</param>
    /// <returns>ActionResult&lt;ApiCollection&gt; containing the updated C4 diagram.</returns>
    [ProducesResponseType(200, Type = typeof(C4DiagramModel))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}")]
    [HttpPut]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public async Task<ActionResult<ApiCollection>> Edit(int id, C4DiagramModel data)
    {
        // A fresh id per request, handed to UpdateAsync so that call can be tied to this request.
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            // The stored diagram is read before anything is written, both to answer 404 for
            // unknown ids and to supply the protected values copied below.
            var existing = await ResolveDiagramAsync(id);
            if (existing == null)
                return DiagramNotFound(id);

            // Set, sharing, owner and mode are kept from the stored diagram on full updates.
            data.C4DiagramId = id;
            // Body values for these four fields are overwritten without any error, so a client
            // that tries to change them still gets 200 with the stored values.
            data.C4DiagramSetId = existing.C4DiagramSetId;
            data.IsShared = existing.IsShared;
            data.OwnerId = existing.OwnerId;
            data.DiagramMode = existing.DiagramMode;

            // The logged SetId comes from the stored diagram and equals data.C4DiagramSetId after
            // the copy; a null CustomMetaDatas is logged as a count of 0.
            _logger.LogInformation(
                "Updating C4 diagram. DiagramId: {DiagramId}, SetId: {SetId}, Name: {Name}, DiagramType: {DiagramType}, DiagramState: {DiagramState}, ScopeEntityType: {ScopeEntityType}, ScopeEntityId: {ScopeEntityId}, CustomMetaDataCount: {CustomMetaDataCount}",
                data.C4DiagramId,
                existing.C4DiagramSetId,
                data.Name,
                data.DiagramType,
                data.DiagramState,
                data.ScopeEntityType,
                data.ScopeEntityId,
                data.CustomMetaDatas?.Count ?? 0);

            // The response carries what the repository returns, not the request body as sent.
            var result = await _c4repository.UpdateAsync(data, correlationId);
            var coll = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);

            return Ok(coll);
        }
        catch (Exception ex)
        {
            var errMessage = ApiCollectionHelper.GetApiCollection(500, "Could not update the C4 diagram", ex);
            // The null-conditional accesses keep this log call from throwing when data is null, so
            // the 500 response below is still produced.
            _logger.LogError(ex,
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
                errMessage.GetErrorMessageForLog());
            // Every exception from the try block ends here as a 500, whatever its type.
            return StatusCode(500, errMessage);
        }
    }

    /// <summary>
    /// Deletes the specified C4 diagram.
    /// </summary>
    /// <param name="id">The identifier.</param>
    [ProducesResponseType(204)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}")]
    [HttpDelete]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public async Task<ActionResult> Delete(int id)
    {
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            // Resolving first turns an unknown id into a 404 before the repository delete is
            // attempted.
            var diagram = await ResolveDiagramAsync(id);
            if (diagram == null)
                return DiagramNotFound(id);

            await _c4repository.DeleteAsync(id, correlationId);
            return NoContent();
        }
        catch (Microsoft.Data.SqlClient.SqlException ex) when (ex.Number == 547)
        {
            // Foreign-key violation: persisted references still point at the diagram,
            // answered with 409 instead of 500.
            var conflict = ApiCollectionHelper.GetApiCollection(
                statusCode: 409,
                message: "Cannot delete this diagram because persisted references to it could not be removed automatically.");
            // Logged as a warning rather than an error because the request conflicts with stored
            // data instead of failing on the server.
            _logger.LogWarning(ex,
                "Uri: '{C4Diagrams_Delete_RequestUri}', persisted references prevented deletion",
                HttpContext.GetRequestUriString());
            // The client gets 409 with the conflict payload built above.
            return Conflict(conflict);
        }
        catch (Exception ex)
        {
            // SqlExceptions with any number other than 547 fail the filter above and land here
            // with all other exceptions.
            return EndpointError(ex, "Could not delete the C4 diagram", "Delete");
        }
    }

    /// <summary>
    /// Duplicates the specified diagram, keeping the source diagram's state.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="data">The payload containing the new diagram name.</param>
    /// <returns>ActionResult&lt;ApiCollection&gt;.</returns>
    [ProducesResponseType(201, Type = typeof(C4DiagramModel))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/Duplicate")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_C:Repository_C4DiagramSets")]
    public Task<ActionResult<ApiCollection>> Duplicate(int id, ItemName data)
        => Clone(id, null, data);

    /// <summary>
    /// Promotes a <see cref="C4DiagramState.Draft"/> diagram to <see cref="C4DiagramState.Approved"/>.
    /// </summary>
    /// <param name="id">The diagram id.</param>
    [ProducesResponseType(200, Type = typeof(C4DiagramModel))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(409, Type = typeof(Error))]
    [ProducesResponseType(422, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/promote")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public async Task<ActionResult<ApiCollection>> Promote(int id)
    {
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            // Promote takes no body, so every check below runs on the stored diagram.
            var diagram = await ResolveDiagramAsync(id);
            if (diagram == null)
                return DiagramNotFound(id);

            // Only Draft can be promoted; for example, an Approved diagram gets 409 and its
            // current state is named in the message.
            if (diagram.DiagramState != C4DiagramState.Draft)
            {
                var conflict = ApiCollectionHelper.GetApiCollection(
                    statusCode: 409,
                    message: $"Cannot promote diagram '{id}' because it is not in Draft state. Current state: {diagram.DiagramState}.");

                return StatusCode(409, conflict);
            }

            // A null result means the scope rules hold; any text is the reason the diagram is
            // rejected.
            var error = ValidateScopeEntityTypeInvariants(diagram);
            if (error != null)
            {
                var unprocessable = ApiCollectionHelper.GetApiCollection(
                    statusCode: 422,
                    message: error);

                // Scope-rule failures answer 422 rather than 409, keeping them apart from state
                // conflicts.
                return UnprocessableEntity(unprocessable);
            }

            var result = await _c4repository.PromoteAsync(id, correlationId);
            // The state is checked again on the repository's result, because it can change between
            // the read above and the promotion; only Approved counts as success.
            if (result.DiagramState != C4DiagramState.Approved)
            {
                var conflict = ApiCollectionHelper.GetApiCollection(
                    statusCode: 409,
                    message: $"Cannot promote diagram '{id}' because its state changed during promotion. Current state: {result.DiagramState}.");

                return StatusCode(409, conflict);
            }

            var coll = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);
            return Ok(coll);
        }
        catch (Exception ex)
        {
            return EndpointError(ex, "Could not promote the C4 diagram", "Promote");
        }
    }

    // --- Shared validation helpers -------------------------------------------------

    private string ValidateScopeEntityTypeInvariants(C4DiagramModel diagram)
    {
        // Returns null when the diagram's scope fields fit its type, otherwise a message ending
        // with the current values. Types not listed here pass through the default case.
        switch (diagram.DiagramType)
        {
            case C4DiagramType.Context:
                // Context needs scope type 1 or 3 and a ScopeEntityId. For example,
                // ScopeEntityType=2 with ScopeEntityId=7 fails, with the message ending "Current:
                // ScopeEntityType=2, ScopeEntityId=7.".
                return IsValidArchitectureScopeEntityType(diagram.ScopeEntityType) && diagram.ScopeEntityId.HasValue
                    ? null
                    : $"{"Context, Container, and Component diagrams must have ScopeEntityType=System (1) or Domain (3) with a valid ScopeEntityId."} " +
                      $"Current: ScopeEntityType={diagram.ScopeEntityType}, ScopeEntityId={diagram.ScopeEntityId}.";

            case C4DiagramType.Container:
            case C4DiagramType.Component:
                // Container and Component share one rule and one message, and that rule accepts
                // the same set as Context.
                return IsValidScopedLayerScopeEntityType(diagram.ScopeEntityType) && diagram.ScopeEntityId.HasValue
                    ? null
                    : $"{"Context, Container, and Component diagrams must have ScopeEntityType=System (1) or Domain (3) with a valid ScopeEntityId."} " +
                      $"Current: ScopeEntityType={diagram.ScopeEntityType}, ScopeEntityId={diagram.ScopeEntityId}.";

            case C4DiagramType.Dynamic:
            case C4DiagramType.Deployment:
                // Dynamic and Deployment accept 1 or 2 instead of 1 or 3. For example, type 3
                // fails here even though it passes for Context.
                return IsValidRuntimeScopeEntityType(diagram.ScopeEntityType) && diagram.ScopeEntityId.HasValue
                    ? null
                    : $"{"Dynamic and Deployment diagrams must have ScopeEntityType=System (1) or Service (2) with a valid ScopeEntityId."} " +
                      $"Current: ScopeEntityType={diagram.ScopeEntityType}, ScopeEntityId={diagram.ScopeEntityId}.";

            case C4DiagramType.SystemLandscape:
                // The rule is reversed here: any non-null scope type fails, and ScopeEntityId is
                // not checked at all.
                return diagram.ScopeEntityType.HasValue
                    ? $"SystemLandscape diagrams must have ScopeEntityType=NULL. " +
                      $"Current: ScopeEntityType={diagram.ScopeEntityType}."
                    : null;

            default:
                return null;
        }
    }

    /// <summary>
    /// The pattern is false for null, so a missing scope type fails the rule just like an unlisted
    /// value.
    /// </summary>
    private static bool IsValidArchitectureScopeEntityType(int? scopeEntityType)
        => scopeEntityType is 1 or 3;

    /// <summary>
    /// Because this delegates to the check above, changing that set also changes the Container and
    /// Component rule.
    /// </summary>
    private static bool IsValidScopedLayerScopeEntityType(int? scopeEntityType)
        => IsValidArchitectureScopeEntityType(scopeEntityType);

    /// <summary>
    /// Also false for null, like the check above.
    /// </summary>
    private static bool IsValidRuntimeScopeEntityType(int? scopeEntityType)
        => scopeEntityType is 1 or 2;

    /// <summary>
    /// Only Context to Container and Container to Component return null. Any other pair, such as
    /// Context to Component, gets a message naming both types.
    /// </summary>
    private static string ValidateNextLayerTransition(C4DiagramType sourceDiagramType, C4DiagramType targetDiagramType)
    {
        return sourceDiagramType switch
        {
            C4DiagramType.Context when targetDiagramType == C4DiagramType.Container => null,
            C4DiagramType.Container when targetDiagramType == C4DiagramType.Component => null,
            _ => $"Transition from {sourceDiagramType} to {targetDiagramType} is not supported for next-layer generation."
        };
    }

    /// <summary>
    /// Blocks only one case: a Component target generated from a boundary. Every other target, or a
    /// source without boundary focus, returns null.
    /// </summary>
    private static string ValidateNextLayerSourceShape(C4DiagramType targetDiagramType, bool hasBoundaryFocus)
    {
        if (targetDiagramType == C4DiagramType.Component && hasBoundaryFocus)
            return "Component drafts can only be generated from a node (the container to expand), not from a boundary.";

        return null;
    }
}
