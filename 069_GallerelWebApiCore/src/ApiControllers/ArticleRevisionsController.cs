/*
 * Serves the revision history of root articles over HTTP: listing revisions, showing one beside
 * the live state, restoring, cloning into a new article, deleting, and counting revisions for many
 * articles at once. Each action first resolves the id to a root article with RootOrNull, so
 * unknown ids and constituent parts both get 404. All read and write actions except Delete then
 * ask ForbidIfHiddenByLinks whether the caller's link visibility hides that article, giving 403.
 * The work is then handed to ArticleRevisionManager or ArticleManager, and any uncaught exception
 * is turned into a logged 500 by EndpointError.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
///     The Article Revisions API Controller.
///     Document history per Article Root.
/// </summary>
[ApiController]
[Route("api/Articles")]
[Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
public class ArticleRevisionsController : ControllerBase
{
    /// <summary>
    /// Resolves articles by id, checks link-based hiding and performs the clone from a revision.
    /// </summary>
    private readonly ArticleManager _articleManager;
    private readonly ILogger<ArticleRevisionsController> _logger;
    /// <summary>
    /// Reads, snapshots, restores, deletes and counts revisions.
    /// </summary>
    private readonly ArticleRevisionManager _revisionManager;

    /// <summary>
    /// All three collaborators come from dependency injection; the link access service is resolved
    /// per action instead.
    /// </summary>
    public ArticleRevisionsController(
        ILogger<ArticleRevisionsController> logger,
        ArticleManager articleManager,
        ArticleRevisionManager revisionManager)
    {
        _logger = logger;
        _articleManager = articleManager;
        _revisionManager = revisionManager;
    }

    /// <summary>
    ///     List the revisions of an Article Root.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(ApiCollection))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/Revisions")]
    [HttpGet]
    public ActionResult<ApiCollection> List(int id, [FromServices] IArticleLinkReadAccess linkAccess)
    {
        try
        {
            // Existence is checked before visibility, so an unknown id gives 404 rather than 403.
            if (RootOrNull(id) == null)
            {
                return NotFound(ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,
                    $"The provided Article id '{id}' does not match with any of the existing Articles."));
            }

            var hidden = ForbidIfHiddenByLinks(id, linkAccess);
            if (hidden != null)
            {
                return hidden;
            }

            // The whole revision list is returned in one response; the pagination below only
            // reports its count.
            var revisions = _revisionManager.GetByArticle(id);

            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, revisions,
                new Pagination(revisions.Count, -1, -1)));
        }
        catch (Exception e)
        {
            // Any failure in lookup, visibility check or listing ends here as a logged 500.
            return EndpointError(e, $"List the revisions of Article {id}", "List");
        }
    }

    /// <summary>
    ///     Get one revision together with the current (live) state of its Article Root,
    ///     so the UI can show the differences to the historical revision.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(ApiCollection))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/Revisions/{revisionId:int}")]
    [HttpGet]
    public ActionResult<ApiCollection> Get(int id, int revisionId, [FromServices] IArticleLinkReadAccess linkAccess)
    {
        try
        {
            var root = RootOrNull(id);
            // The revision is looked up only when a root exists, so a missing root and a missing
            // revision both end in the same 404.
            var revision = root == null ? null : _revisionManager.GetById(id, revisionId);
            if (revision == null)
            {
                return NotFound(ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,
                    $"Article {id} has no revision with id {revisionId}."));
            }

            // Runs after the revision lookup, so a hidden article with an unknown revision id
            // still answers 404.
            var hidden = ForbidIfHiddenByLinks(id, linkAccess);
            if (hidden != null)
            {
                return hidden;
            }

            // The null-forgiving operator holds because a non-null revision implies a non-null
            // root; Current is a fresh snapshot of the live root, letting the client diff it
            // against the stored revision.
            var detail = new ArticleRevisionDetailDto
                { Revision = revision, Current = _revisionManager.Snapshot(root!) };

            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, detail));
        }
        catch (Exception e)
        {
            return EndpointError(e, $"Get revision {revisionId} of Article {id}", "Get");
        }
    }

    /// <summary>
    ///     Get the current (live) state of an Article Root as a 'Current' pseudo revision, so the UI
    ///     can show the live state in the same side by side field diff as a saved revision.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(ApiCollection))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/Revisions/Current")]
    [HttpGet]
    public ActionResult<ApiCollection> Current(int id, [FromServices] IArticleLinkReadAccess linkAccess)
    {
        try
        {
            var root = RootOrNull(id);
            if (root == null)
            {
                return NotFound(ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,
                    $"The provided Article id '{id}' does not match with any of the existing Articles."));
            }

            var hidden = ForbidIfHiddenByLinks(id, linkAccess);
            if (hidden != null)
            {
                return hidden;
            }

            // Uses the same Snapshot shape as the Current field in Get, so a client can treat the
            // live state like any saved revision.
            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, _revisionManager.Snapshot(root)));
        }
        catch (Exception e)
        {
            return EndpointError(e, $"Get the current state of Article {id}", "Current");
        }
    }

    /// <summary>
    ///     Restore a complete Article Root from a past revision.
    ///     A shipped revision is refused.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(ApiCollection))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(403, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/Revisions/{revisionId:int}/Restore")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Articles")]
    public ActionResult<ApiCollection> Restore(int id, int revisionId, [FromBody] ArticleRevisionRestoreRequestDto request, Guid? correlationId = null)
    {
        // The outer try turns anything unexpected into a 500, while the inner try below maps the
        // known refusals to specific status codes.
        try
        {
            if (RootOrNull(id) == null)
            {
                return NotFound(ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,
                    $"The provided Article id '{id}' does not match with any of the existing Articles."));
            }

            // This action takes no injected parameter for link access and resolves the service
            // from the request's container, failing if it is not registered.
            var hidden = ForbidIfHiddenByLinks(id,
                HttpContext.RequestServices.GetRequiredService<IArticleLinkReadAccess>());
            if (hidden != null)
            {
                return hidden;
            }

            ArticleRevisionRestoreResult? result;
            try
            {
                // A missing body passes a null PartId; when the caller supplies no correlation id,
                // a new sequential Guid is generated for this restore.
                result = _revisionManager.Restore(id, revisionId, request?.PartId, correlationId ?? SequentialGuid.NewSequentialGuid());
            }
            catch (ShippedDocumentException ex)
            {
                // A shipped revision is refused with 409 Conflict, carrying the manager's message.
                return StatusCode(StatusCodes.Status409Conflict,
                    ApiCollectionHelper.GetApiCollection(StatusCodes.Status409Conflict, ex.Message));
            }
            catch (ArgumentException ex)
            {
                // Invalid arguments, such as a PartId the manager rejects, become 400 with the
                // exception message.
                return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, ex.Message));
            }

            // A null result means the revision id was not found for this article.
            if (result == null)
            {
                return NotFound(ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,
                    $"Article {id} has no revision with id {revisionId}."));
            }

            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, result));
        }
        catch (Exception e)
        {
            return EndpointError(e, $"Restore revision {revisionId} of Article {id}", "Restore");
        }
    }

    /// <summary>
    ///     Clone an Article as a new Article from one of its revisions,
    ///     optionally together with the revision history.
    /// </summary>
    [ProducesResponseType(201, Type = typeof(ApiCollection))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(403, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/Revisions/{revisionId:int}/Duplicate")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_C:Repository_Articles")]
    public async Task<ActionResult<ApiCollection>> Duplicate(int id, int revisionId,
        [FromBody] ArticleRevisionDuplicateRequestDto request,
        [FromServices] IArticleLinkReadAccess linkAccess,
        Guid? correlationId = null)
    {
        // Checks run in the order: name present, root exists, not hidden, clone allowed; only then
        // is the clone attempted.
        try
        {
            // A null body, an empty name or a name of only spaces gives 400 before the article is
            // looked up, so even an unknown id answers 400 here.
            if (string.IsNullOrWhiteSpace(request?.Name))
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest,
                    "Input error(s)",
                    new List<Error> { new() { Title = "Name", Message = "Name is required." } }));
            }

            if (RootOrNull(id) == null)
            {
                return NotFound(ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,
                    $"The provided Article id '{id}' does not match with any of the existing Articles."));
            }

            var hidden = ForbidIfHiddenByLinks(id, linkAccess);
            if (hidden != null)
            {
                return hidden;
            }

            // A non-null string is the reason the clone is refused, and it is returned to the
            // caller as a 403 message.
            var refused = await linkAccess.WhyCloneIsRefusedAsync(id);
            if (refused != null)
            {
                return StatusCode(StatusCodes.Status403Forbidden,
                    ApiCollectionHelper.GetApiCollection(StatusCodes.Status403Forbidden, refused));
            }

            ArticleRevisionDuplicateResult? result;
            try
            {
                // The name is trimmed, so "  Draft " becomes "Draft"; CopyHistory decides whether
                // the revision history travels with the new article.
                result = _articleManager.DuplicateFromRevision(id, revisionId, request.Name.Trim(), request.CopyHistory,
                    correlationId ?? SequentialGuid.NewSequentialGuid());
            }
            catch (ArgumentException ex) when (ex.ParamName == "articleId")
            {
                // The exception filter picks out failures on the articleId parameter and treats
                // them as a missing article (404); every other ArgumentException falls through to
                // the next catch as 400.
                return NotFound(ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,
                    $"The provided Article id '{id}' does not match with any of the existing Articles."));
            }
            catch (ArgumentException ex)
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, ex.Message));
            }

            // A null result means the revision id does not exist on this article.
            if (result == null)
            {
                return NotFound(ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,
                    $"Article {id} has no revision with id {revisionId}."));
            }

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);
            // The 201 Location header is the Href of the built collection.
            return Created(apiCollection.Collection.Href, apiCollection);
        }
        catch (Exception e)
        {
            return EndpointError(e, $"Clone Article {id} from revision {revisionId}", "Duplicate");
        }
    }

    /// <summary>
    ///     Delete one revision from the history.
    /// </summary>
    [ProducesResponseType(204)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/Revisions/{revisionId:int}")]
    [HttpDelete]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Delete(int id, int revisionId, Guid? correlationId = null)
    {
        try
        {
            // Short-circuit evaluation skips the delete when the root is unknown; a false return
            // means the revision was not found, so both cases give the same 404.
            if (RootOrNull(id) == null || !_revisionManager.Delete(id, revisionId, correlationId ?? SequentialGuid.NewSequentialGuid()))
            {
                return NotFound(ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,
                    $"Article {id} has no revision with id {revisionId}."));
            }

            // Success returns 204 with no body, as the response attributes declare.
            return NoContent();
        }
        catch (Exception e)
        {
            return EndpointError(e, $"Delete revision {revisionId} of Article {id}", "Delete");
        }
    }

    /// <summary>
    ///     Get the revision count of several Article Roots in one call, so the Article list
    ///     can display a revision badge per Article.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(ApiCollection))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("Revisions/Counts")]
    [HttpGet]
    public ActionResult<ApiCollection> Counts([FromQuery] List<int> ids, [FromServices] IArticleLinkReadAccess linkAccess)
    {
        try
        {
            // A missing ids query is treated as an empty list, so the call returns an empty result
            // instead of failing.
            var requested = ids ?? [];
            // Hidden articles are found in one batch call, not by checking each id separately.
            var hidden = _articleManager.GetHiddenByLinks(requested, linkAccess.Visibility());
            // Hidden ids are dropped silently rather than refused; for example ids 3, 7 and 9 with
            // 7 hidden leave 3 and 9.
            var visible = requested.Where(articleId => !hidden.Contains(articleId)).ToList();
            // Each key/value pair from the manager becomes an ArticleRevisionCount, sorted by
            // article id so the response order does not depend on the request order.
            var counts = _revisionManager.CountByArticleIds(visible)
                .Select(pair => new ArticleRevisionCount { ArticleId = pair.Key, RevisionCount = pair.Value })
                .OrderBy(c => c.ArticleId)
                .ToList();

            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, counts,
                new Pagination(counts.Count, -1, -1)));
        }
        catch (Exception e)
        {
            return EndpointError(e, "Count the revisions of Articles", "Counts");
        }
    }

    /// <summary>
    ///     Refuse access to an Article that is hidden from the caller by its links.
    /// </summary>
    private ObjectResult? ForbidIfHiddenByLinks(int id, IArticleLinkReadAccess linkAccess)
    {
        // Returns null when the article is visible, so callers can return a non-null result
        // directly as the 403 response.
        return !_articleManager.IsHiddenByLinks(id, linkAccess.Visibility())
            ? null
            : StatusCode(StatusCodes.Status403Forbidden,
                ApiCollectionHelper.GetApiCollection(StatusCodes.Status403Forbidden,
                    "Forbidden, the Article is linked to something you are not allowed to see."));
    }

    /// <summary>
    ///     Resolve the given id to the Article Root, or null when it is unknown or a constituent part.
    /// </summary>
    private Article? RootOrNull(int id)
    {
        // The article is resolved before the root test, so an unknown id and a part both end as
        // null.
        var article = _articleManager.GetById(id);
        // Only an article with no ParentId counts as a root; for example a part whose ParentId is
        // 12 yields null, and the actions answer 404 for it.
        return article is { ParentId: null } ? article : null;
    }

    private ObjectResult EndpointError(Exception ex, string what, string action)
    {
        // The description of the failed operation and the exception go into the 500 body.
        var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, what, ex);
        // The doubled braces survive interpolation as literal braces, so the template holds
        // action-specific placeholders; for action "List" they read
        // ArticleRevisions_List_RequestUri and ArticleRevisions_List_ErrorMessage.
        _logger.LogError(ex, $"Uri: '{{ArticleRevisions_{action}_RequestUri}}', {{ArticleRevisions_{action}_ErrorMessage}}",
            HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

        // Every action's catch-all returns this result, so unexpected failures always reach the
        // client as 500 with the collection body.
        return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
    }
}
