/*
 * Exposes three endpoints under api/Comments, all needing the "Authenticated" policy: a bulk
 * insert, a single insert and a list of an event's comments. Each action first asks LogViewService
 * whether the caller may use the given log view and stops there if no view comes back. Only then
 * does it call CommentManager. Results are wrapped in an ApiCollection by ApiCollectionHelper, and
 * any exception becomes a logged 500 response whose body is also an ApiCollection.
 */
using System;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.WebAPICore.Services;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Generic Comments API.
/// </summary>
[Route("api/Comments")]
public class CommentsController : ControllerBase
{

   #region Constructors

   /// <summary>
   /// The three injected services are kept in readonly fields and shared by every action; the
   /// controller holds no other state between calls.
   /// </summary>
   public CommentsController(ILogger<CommentsController> logger, LogViewService logViewService, CommentManager commentManager)
   {
      this._logger = logger;
      this._logViewService = logViewService;
      this._commentManager = commentManager;
   }

   #endregion

   #region Methods

   /// <summary>
   /// Handles POST api/Comments/BulkInsert. It inserts every event/database entry in the body under
   /// one correlation id and answers only with a true flag, not with the stored comments.
   /// </summary>
   [Route("BulkInsert")]
   [Authorize(Policy = "Authenticated")]
   [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status401Unauthorized)]
   [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status404NotFound)]
   [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status500InternalServerError)]
   [HttpPost]
   public ActionResult<ApiCollection> BulkInsert([FromBody] BulkComments bulkComment, int logViewId, System.Guid? correlationId = null)
   {
      try
      {
         // Check for Security on Log Source
         var (statusCode, message, logView) = this._logViewService.GetLogViewIfUserHaveAccess(logViewId);
         // A null view means the caller may not use it or it does not exist; the status code and
         // message chosen by LogViewService are passed back unchanged.
         if (logView == null)
         {
            return this.StatusCode(statusCode, message);
         }

         // Zero Database objects to minimize the amount of data sent over the wire
         foreach (var databaseAndEventIds in bulkComment.DatabaseEventIds)
         {
            // Only the Database object is cleared; the other fields of each entry still reach
            // CommentManager. A null body or a null DatabaseEventIds list throws here, and the
            // catch below turns that into a 500.
            databaseAndEventIds.Database = null;
         }

         // A supplied correlationId is used as given; otherwise a new sequential guid is made so
         // the batch still has one id.
         this._commentManager.BulkInsert(bulkComment, correlationId ?? SequentialGuid.NewSequentialGuid());

         // The body holds just the value true, so callers get no ids back for the comments they
         // sent.
         var resultApiCollection = ApiCollectionHelper.GetOkApiCollection<bool>(HttpContext, true);

         return this.Ok(resultApiCollection);
      }
      catch (Exception ex)
      {
         // Return correct StatusCode, parse Exceptions etc.
         var resultApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to post/insert new comment for Log View with Id: '{logViewId}'", ex);
         // The named placeholders keep the request URI and error text as separate structured log
         // properties instead of one joined string.
         _logger.LogError(ex, "Uri: '{Comments_BulkInsert_RequestUri}', {Comments_BulkInsert_ErrorMessage}", this.HttpContext.GetRequestUriString(), resultApiCollection.GetErrorMessageForLog());

         return this.StatusCode(StatusCodes.Status500InternalServerError, resultApiCollection);
      }
   }


   /// <summary>
   /// Handles POST api/Comments and returns the comment as stored by CommentManager, wrapped in an
   /// ApiCollection.
   /// </summary>
   [Route("")]
   [ActionName("Insert")]
   [Authorize(Policy = "Authenticated")]
   [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status401Unauthorized)]
   [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status404NotFound)]
   [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status500InternalServerError)]
   [ProducesResponseType(typeof(Comment), StatusCodes.Status201Created)]
   [HttpPost]
   public ActionResult<ApiCollection> Insert([FromBody] Comment comment, int logViewId, System.Guid eventId, int logDatabaseId, Guid? correlationId = null)
   {
      try
      {
         // Check for Security on Log Source
         var (statusCode, message, logView) = this._logViewService.GetLogViewIfUserHaveAccess(logViewId);
         if (logView == null)
         {
            return this.StatusCode(statusCode, message);
         }

         // The eventId from the request parameters replaces any EventId sent in the body, so the
         // parameter decides which event the comment joins.
         comment.EventId = eventId;

         // logDatabaseId tells the manager which log database gets the comment; the correlation id
         // falls back the same way as in BulkInsert.
         var insertedComment = this._commentManager.Insert(comment, logDatabaseId, correlationId ?? Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

         var resultApiCollection = ApiCollectionHelper.GetOkApiCollection<Comment>(HttpContext, insertedComment);

         return this.Ok(resultApiCollection);
      }
      catch (Exception ex)
      {
         // Return correct StatusCode, parse Exceptions etc.
         var resultApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to post/insert new comment for Log View with Id: '{logViewId}'", ex);
         _logger.LogError(ex, "Uri: '{Comments_Insert_RequestUri}', {Comments_Insert_ErrorMessage}", this.HttpContext.GetRequestUriString(), resultApiCollection.GetErrorMessageForLog());

         return this.StatusCode(StatusCodes.Status500InternalServerError, resultApiCollection);
      }
   }

   /// <summary>
   /// Handles GET api/Comments and lists every comment CommentManager finds for the event in the
   /// given log database.
   /// </summary>
   [Route("")]
   [Authorize(Policy = "Authenticated")]
   [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status401Unauthorized)]
   [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status404NotFound)]
   [ProducesResponseType(typeof(Comment), StatusCodes.Status200OK)]
   [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status500InternalServerError)]
   [HttpGet]
   public ActionResult<ApiCollection> Get(int logViewId, System.Guid eventId, int logDatabaseId)
   {
      try
      {
         // Check for Security on Log View
         var (statusCode, message, logView) = this._logViewService.GetLogViewIfUserHaveAccess(logViewId);
         if (logView == null)
         {
            return this.StatusCode(statusCode, message);
         }

         var comments = this._commentManager.SelectAllByEventId(eventId, logDatabaseId);

         // The whole list comes back in one response. For example, three comments give new
         // Pagination(3, -1, -1), so the count always equals the number of items returned.
         var pagination = new Pagination(comments.Count, -1, -1);
         var resultApiCollection = ApiCollectionHelper.GetOkApiCollection<Comment>(HttpContext, comments, pagination);

         return this.Ok(resultApiCollection);
      }
      catch (Exception ex)
      {

         // Return correct StatusCode, parse Exceptions etc.
         var resultApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to get the list of Comments for Log Event with Id '{eventId}' in database with Id: {logDatabaseId} and logViewId: {logViewId}", ex);
         _logger.LogError(ex, "Uri: '{Comments_Get_RequestUri}', {Comments_Get_ErrorMessage}", this.HttpContext.GetRequestUriString(), resultApiCollection.GetErrorMessageForLog());

         return this.StatusCode(StatusCodes.Status500InternalServerError, resultApiCollection);
      }
   }

   #endregion

   #region Fields

   /// <summary>
   /// Holds the same "Comments" segment as the Route attribute on the class.
   /// </summary>
   internal static string RoutePrefix = "Comments";
   private readonly ILogger<CommentsController> _logger;
   private readonly LogViewService _logViewService;
   private readonly CommentManager _commentManager;

   #endregion

}
