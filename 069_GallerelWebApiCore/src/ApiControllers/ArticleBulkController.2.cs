/*
 * Exposes bulk operations on Articles, each taking a list of document ids in a POST body. Every
 * public action delegates to Run with a lambda that calls the matching ArticleBulkManager method
 * with a freshly generated sequential GUID. Run validates the request, first the id list and then
 * the fields of the derived request type. It then invokes the lambda and wraps the per-document
 * results in an ApiCollection, or maps failures to 400 or 500. Because the lambdas run only inside
 * Run after validation, they can read fields such as ArticleTagId without checking them again.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using System;
using System.Collections.Generic;

namespace Gallerel.WebApiCore.ApiControllers
{
  /// <summary>
  /// Class-level authorization admits administrators or holders of the article repository
  /// permission. Individual actions may narrow this further.
  /// </summary>
  [ApiController]
  [Route("api/Articles/Bulk")]
  [Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
  public class ArticleBulkController : ControllerBase
  {
    private readonly ILogger<ArticleBulkController> _logger;
    private readonly ArticleBulkManager _articleBulkManager;

    public ArticleBulkController(ILogger<ArticleBulkController> logger, ArticleBulkManager articleBulkManager)
    {
      _logger = logger;
      _articleBulkManager = articleBulkManager;
    }

    /// <summary>
    /// Soft deletes several documents, which can later be restored.
    /// </summary>
    [ProducesResponseType(typeof(ApiCollection), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Microsoft.AspNetCore.Mvc.Route("Delete")]
    [HttpPost]
    public ActionResult<ApiCollection> Delete([FromBody] IdListRequestDto request)
    {
      // A new sequential GUID is created on each invocation rather than once per controller, so
      // every bulk call gets its own value.
      return Run(request, "Delete", ids => _articleBulkManager.Delete(ids, (Guid)SequentialGuid.NewSequentialGuid()));
    }

    /// <summary>
    /// Restores several soft deleted documents.
    /// </summary>
    [ProducesResponseType(typeof(ApiCollection), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Microsoft.AspNetCore.Mvc.Route("Restore")]
    [HttpPost]
    public ActionResult<ApiCollection> Restore([FromBody] IdListRequestDto request)
    {
      return Run(request, "Restore", ids => _articleBulkManager.Restore(ids, (Guid)SequentialGuid.NewSequentialGuid()));
    }

    /// <summary>
    /// Permanently deletes several documents. Administrators only.
    /// </summary>
    [ProducesResponseType(typeof(ApiCollection), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Microsoft.AspNetCore.Mvc.Route("HardDelete")]
    [HttpPost]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> HardDelete([FromBody] IdListRequestDto request)
    {
      return Run(request, "HardDelete", ids => _articleBulkManager.HardDelete(ids, (Guid)SequentialGuid.NewSequentialGuid()));
    }

    /// <summary>
    /// Assigns one Article Tag to several documents in one call.
    /// </summary>
    [ProducesResponseType(typeof(ApiCollection), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Microsoft.AspNetCore.Mvc.Route("AddTag")]
    [HttpPost]
    public ActionResult<ApiCollection> AddTag([FromBody] BulkArticleTagRequestDto request)
    {
      // The lambda captures request and reads ArticleTagId only when Run invokes it, which happens
      // after Run has rejected values of 0 or less.
      return Run(request, "AddTag", ids => _articleBulkManager.AddTag(ids, request.ArticleTagId, (Guid)SequentialGuid.NewSequentialGuid()));
    }

    /// <summary>
    /// Removes one Article Tag from several documents in one call.
    /// </summary>
    [ProducesResponseType(typeof(ApiCollection), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Microsoft.AspNetCore.Mvc.Route("RemoveTag")]
    [HttpPost]
    public ActionResult<ApiCollection> RemoveTag([FromBody] BulkArticleTagRequestDto request)
    {
      return Run(request, "RemoveTag", ids => _articleBulkManager.RemoveTag(ids, request.ArticleTagId, (Guid)SequentialGuid.NewSequentialGuid()));
    }

    /// <summary>
    /// Deletes the old revisions of several documents in one call, keeping the newest given count. Administrators only.
    /// </summary>
    [ProducesResponseType(typeof(ApiCollection), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Microsoft.AspNetCore.Mvc.Route("PurgeRevisions")]
    [HttpPost]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> PurgeRevisions([FromBody] PurgeArticleRevisionsRequestDto request)
    {
      // KeepNewest is checked in Run before this runs: 0 is accepted, while -1 gives a 400.
      return Run(request, "PurgeRevisions", ids => _articleBulkManager.PurgeRevisions(ids, request.KeepNewest, (Guid)SequentialGuid.NewSequentialGuid()));
    }

    /// <summary>
    /// Sets the Document Profile of several documents in one call.
    /// </summary>
    [ProducesResponseType(typeof(ApiCollection), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Microsoft.AspNetCore.Mvc.Route("ApplyDocumentProfile")]
    [HttpPost]
    public ActionResult<ApiCollection> ApplyDocumentProfile([FromBody] BulkArticleDocumentProfileRequestDto request)
    {
      return Run(request, "ApplyDocumentProfile", ids => _articleBulkManager.ApplyDocumentProfile(ids, request.DocumentProfileId, (Guid)SequentialGuid.NewSequentialGuid()));
    }

    /// <summary>
    /// Runs one bulk action. The request is typed as the base IdListRequestDto, and type-specific
    /// checks are chosen by runtime type tests, so a new derived DTO needs its own check added
    /// here.
    /// </summary>
    private ActionResult<ApiCollection> Run(IdListRequestDto request, string action, Func<List<int>, List<ArticleBulkResult>> bulk)
    {
      // A null body, a null list and an empty list all produce the same 400. This check runs
      // before the type-specific ones, so a request with no ids never reports a missing tag or
      // profile.
      if (request?.Ids == null || request.Ids.Count <= 0)
      {
        return this.BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "No document ids were given.", null));
      }

      if (request is BulkArticleTagRequestDto tagRequest && tagRequest.ArticleTagId <= 0)
      {
        return this.BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "No Article Tag was given.", null));
      }

      if (request is PurgeArticleRevisionsRequestDto purgeRequest && purgeRequest.KeepNewest is < 0)
      {
        return this.BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "KeepNewest must be 0 or more.", null));
      }

      if (request is BulkArticleDocumentProfileRequestDto profileRequest && profileRequest.DocumentProfileId <= 0)
      {
        return this.BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "No Document Profile was given.", null));
      }

      try
      {
        // Whatever the manager returns is passed through unchanged as the response items, one
        // ArticleBulkResult per entry it produced.
        List<ArticleBulkResult> results = bulk.Invoke(request.Ids);

        return this.Ok(ApiCollectionHelper.GetOkApiCollection(this.HttpContext, results, new Pagination(results.Count, -1, -1)));
      }
      catch (ArgumentException ex)
      {
        return this.BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, ex.Message, null));
      }
      catch (Exception ex)
      {
        var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Bulk {action} of Articles failed", ex);

        // Double braces in the interpolated string survive as literal braces, so for action
        // "Delete" the log template contains the placeholders {ArticleBulk_Delete_RequestUri} and
        // {ArticleBulk_Delete_ErrorMessage}.
        this._logger.LogError(ex, $"Uri: '{{ArticleBulk_{action}_RequestUri}}', {{ArticleBulk_{action}_ErrorMessage}}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

        return this.StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
      }
    }
  }
}
