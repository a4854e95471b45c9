/*
 * Exposes HTTP POST endpoints that apply one bulk operation to a list of document ids and return a
 * status for each document. Each public action binds its own request DTO and passes it to Run,
 * together with a lambda that calls ArticleBulkManager with the ids and a newly created
 * SequentialGuid. Run does all input checks first and calls the lambda only after they pass, so
 * the lambda can read request fields that have already been checked. The class-level and
 * method-level Authorize policies must both be met, because ASP.NET Core combines stacked
 * authorization attributes.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Bulk management endpoints for <b>Articles</b> inside <b>Document</b>s.
/// </summary>
[ApiController]
[Route("api/Articles/Bulk")]
[Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
public class ArticleBulkController : ControllerBase
{
    /// <summary>
    /// Comes from dependency injection and is used only by Run's 500 path to log failed bulk
    /// operations.
    /// </summary>
    private readonly ILogger<ArticleBulkController> _logger;
    /// <summary>
    /// Comes from dependency injection and does all document work; the controller only checks input
    /// and maps results and exceptions to HTTP responses.
    /// </summary>
    private readonly ArticleBulkManager _articleBulkManager;

    /// <summary>
    /// Both dependencies are resolved by the ASP.NET Core container for each controller instance
    /// and stored without checks.
    /// </summary>
    public ArticleBulkController(ILogger<ArticleBulkController> logger,
        ArticleBulkManager articleBulkManager)
    {
        _logger = logger;
        _articleBulkManager = articleBulkManager;
    }

    /// <summary>
    /// Will <b>Delete</b> (move to Trash) multiple Documents at once.
    /// </summary>
    /// <param name="request">Bulk request with document ids.</param>
    /// <response code="200">Returns status and codes for every document in the incoming request.</response>
    /// <response code="400">Failed to validate the incoming request. More info in returned error message.</response>
    /// <response code="401">UnAuthorized. Returned Response Headers from HTTP 401 Response can give more detailed information.</response>
    /// <response code="500">Internal Error was returned.</response>
    [ProducesResponseType(200, Type = typeof(ApiCollection))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("Delete")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Articles")]
    public ActionResult<ApiCollection> Delete([FromBody] IdListRequestDto request)
    {
        // The lambda runs later, inside Run's try block, so an exception from the manager becomes
        // a 400 or 500 response instead of escaping the action.
        return Run(request, "Delete", ids => _articleBulkManager.Delete(ids, SequentialGuid.NewSequentialGuid()));
    }

    /// <summary>
    /// Will <b>Restore</b> multiple Documents from Trash.
    /// </summary>
    /// <param name="request">Bulk request with document ids.</param>
    /// <response code="200">Returns status and codes for every document in the incoming request.</response>
    /// <response code="400">Failed to validate the incoming request. More info in returned error message.</response>
    /// <response code="401">UnAuthorized. Returned Response Headers from HTTP 401 Response can give more detailed information.</response>
    /// <response code="500">Internal Error was returned.</response>
    [ProducesResponseType(200, Type = typeof(ApiCollection))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("Restore")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Articles")]
    public ActionResult<ApiCollection> Restore([FromBody] IdListRequestDto request)
    {
        // Follows the same pattern as Delete: only the manager method differs, and a new
        // sequential GUID is created each time the lambda runs.
        return Run(request, "Restore", ids => _articleBulkManager.Restore(ids, SequentialGuid.NewSequentialGuid()));
    }

    /// <summary>
    /// Will <b>permanently delete</b> multiple Documents.
    /// </summary>
    /// <param name="request">Bulk request with document ids.</param>
    /// <response code="200">Returns status and codes for every document in the incoming request.</response>
    /// <response code="400">Failed to validate the incoming request. More info in returned error message.</response>
    /// <response code="401">UnAuthorized. Returned Response Headers from HTTP 401 Response can give more detailed information.</response>
    /// <response code="500">Internal Error was returned.</response>
    [ProducesResponseType(200, Type = typeof(ApiCollection))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("HardDelete")]
    [HttpPost]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> HardDelete([FromBody] IdListRequestDto request)
    {
        // The method policy is stricter than the class policy, and both must pass, so a caller
        // needs the Administrator policy as well as the class-level one.
        return Run(request, "HardDelete", ids => _articleBulkManager.HardDelete(ids, SequentialGuid.NewSequentialGuid()));
    }

    /// <summary>
    /// Will add and/or remove <see cref="Tag"/>s for multiple Documents.
    /// </summary>
    /// <param name="request">Bulk request with document ids and tag ids.</param>
    /// <response code="200">Returns status and codes for every document in the incoming request.</response>
    /// <response code="400">Failed to validate the incoming request. More info in returned error message.</response>
    /// <response code="401">UnAuthorized. Returned Response Headers from HTTP 401 Response can give more detailed information.</response>
    /// <response code="500">Internal Error was returned.</response>
    [ProducesResponseType(200, Type = typeof(ApiCollection))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("Tags")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Articles")]
    public ActionResult<ApiCollection> Tags([FromBody] BulkTagChangeRequestDto request)
    {
        // The lambda captures the request, so AddTagIds and RemoveTagIds are read only when Run
        // invokes it, after tagRequest.Problem() has returned null.
        return Run(request, "Tags", ids => _articleBulkManager.ChangeTags(ids, request.AddTagIds, request.RemoveTagIds, SequentialGuid.NewSequentialGuid()));
    }

    /// <summary>
    /// Will <b>purge revisions</b> for multiple Documents.
    /// </summary>
    /// <param name="request">Bulk request with document ids and the number of newest revisions to keep.</param>
    /// <response code="200">Returns status and codes for every document in the incoming request.</response>
    /// <response code="400">Failed to validate the incoming request. More info in returned error message.</response>
    /// <response code="401">UnAuthorized. Returned Response Headers from HTTP 401 Response can give more detailed information.</response>
    /// <response code="500">Internal Error was returned.</response>
    [ProducesResponseType(200, Type = typeof(ApiCollection))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("PurgeRevisions")]
    [HttpPost]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> PurgeRevisions([FromBody] PurgeArticleRevisionsRequestDto request)
    {
        // KeepNewest goes to the manager unchanged and may be null; Run rejects only negative
        // values, so 0 passes, for example.
        return Run(request, "PurgeRevisions", ids => _articleBulkManager.PurgeRevisions(ids, request.KeepNewest, SequentialGuid.NewSequentialGuid()));
    }

    /// <summary>
    /// Will <b>apply a Document Profile</b> to multiple Documents.
    /// </summary>
    /// <param name="request">Bulk request with document ids and the Document Profile id.</param>
    /// <response code="200">Returns status and codes for every document in the incoming request.</response>
    /// <response code="400">Failed to validate the incoming request. More info in returned error message.</response>
    /// <response code="401">UnAuthorized. Returned Response Headers from HTTP 401 Response can give more detailed information.</response>
    /// <response code="500">Internal Error was returned.</response>
    [ProducesResponseType(200, Type = typeof(ApiCollection))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("ApplyDocumentProfile")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Articles")]
    public ActionResult<ApiCollection> ApplyDocumentProfile([FromBody] BulkArticleDocumentProfileRequestDto request)
    {
        // Run has already rejected a DocumentProfileId of 0 or less before this lambda can run.
        return Run(request, "ApplyDocumentProfile", ids => _articleBulkManager.ApplyDocumentProfile(ids, request.DocumentProfileId, SequentialGuid.NewSequentialGuid()));
    }

    /// <summary>
    /// Shared pipeline for every action: it checks the ids, runs checks chosen by the DTO's runtime
    /// type, calls the bulk delegate, and turns the result or exception into a response. The action
    /// name is used only in the 500 message and the log template.
    /// </summary>
    private ActionResult<ApiCollection> Run(IdListRequestDto request,
        string action,
        Func<List<int>, List<ArticleBulkResult>> bulk)
    {
        // Covers a null body, a null Ids list and an empty list in one test; the null-conditional
        // operator keeps a missing body from throwing before the 400 is built.
        if (request?.Ids == null || request.Ids.Count <= 0)
        {
            return BadRequest(ApiCollectionHelper.GetApiCollection(400,"No document ids were given.", null));
        }
        
        // Type patterns pick the extra checks, so a request reaches one only when its runtime type
        // is that subclass of IdListRequestDto; a plain IdListRequestDto skips all three.
        if (request is BulkTagChangeRequestDto tagRequest)
        {
            // Problem returns an error text or null, and any non-null text is returned to the
            // caller as the 400 message.
            var problem = tagRequest.Problem();
            if (problem != null)
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(400, problem, null));
            }
        }

        if (request is PurgeArticleRevisionsRequestDto purgeRequest)
        {
            // Null is accepted here; only a given negative number fails, so -1 returns 400 while
            // null and 0 both reach the manager.
            if (purgeRequest.KeepNewest != null && purgeRequest.KeepNewest < 0)
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(400, "KeepNewest must be 0 or more.", null));
            }
        }
        
        if (request is BulkArticleDocumentProfileRequestDto documentProfileRequest)
        {
            // Covers both zero and negative ids.
            if (documentProfileRequest.DocumentProfileId <= 0)
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(400, "No Document Profile was given.", null));
            }
        }

        try
        {
            // Runs only after every check above has passed, and passes the same list object the
            // client sent.
            var result = bulk(request.Ids);

            // The results go back with HTTP 200 even if some documents failed, because the
            // per-document status is inside the list; the pagination count is the number of
            // results returned.
            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, result, new Pagination(result.Count, -1, -1), null));
        }
        catch (ArgumentException ex)
        {
            // ArgumentException from the manager counts as bad input, and its message is sent to
            // the client as a 400. This catch must come before the general one, because the
            // compiler rejects a catch that can never be reached.
            return BadRequest(ApiCollectionHelper.GetApiCollection(400, ex.Message, null));
        }
        catch (Exception ex)
        {
            // Any other exception becomes a 500, whose message names the action, for example "Bulk
            // Restore of Articles failed".
            var errorResult = ApiCollectionHelper.GetApiCollection(500, $"Bulk {action} of Articles failed", ex);

            // The action is joined into the placeholder names, so each action logs its own
            // structured properties, for example ArticleBulk_Tags_RequestUri and
            // ArticleBulk_Tags_ErrorMessage.
            _logger.LogError(ex, "Uri: '{ArticleBulk_" + action + "_RequestUri}', {ArticleBulk_" + action + "_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            // The same errorResult that was logged is sent to the client, so the response and the
            // log entry come from one object.
            return StatusCode(500, errorResult);
        }
    }
}
