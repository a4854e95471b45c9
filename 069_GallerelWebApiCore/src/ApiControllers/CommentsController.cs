/*
 * Exposes three authenticated endpoints for the comments attached to log events: one adds a batch,
 * one adds a single comment and one lists the comments for an event. Each action follows the same
 * order. First it asks the log view service whether the caller may see the given log view. Only
 * when that returns a log view does it hand the work to the comment manager and wrap the result in
 * an OK API collection. Any exception thrown on the way is turned into a 500 API collection error
 * and logged with the request URI.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebApiCore.ApiControllers
{
    [Route("api/Comments")]
    public class CommentsController : ControllerBase
    {
        /// <summary>
        /// Injected through the constructor and only read afterwards, so one controller instance
        /// keeps the same logger and services for its whole life.
        /// </summary>
        private readonly ILogger<CommentsController> _logger;
        private readonly LogViewService _logViewService;
        private readonly CommentManager _commentManager;

        public CommentsController(
            ILogger<CommentsController> logger,
            LogViewService logViewService,
            CommentManager commentManager
            )
        {
            _logger = logger;
            _logViewService = logViewService;
            _commentManager = commentManager;
        }

        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("BulkInsert")]
        [HttpPost]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> BulkInsert([FromBody] BulkComments bulkComment, int logViewId, Guid? correlationId = null)
        {
            try
            {
                // The access check must come before any comment work. If it is skipped, callers
                // could write to or read from log views they are not allowed to see.
                var response = this._logViewService.GetLogViewIfUserHaveAccess(logViewId);
                int statusCode = response.StatusCode;
                string message = response.Message;
                var logView = response.logview;

                // A null log view means access was refused or the view was not found. The
                // service's own status code and plain message are returned, not an Error
                // collection. The comment manager is never reached in that case.
                if (logView is null)
                    return this.StatusCode(statusCode, message);

                // A missing request body or a null id list throws here and ends in the catch block
                // as a 500.
                foreach (var item in bulkComment.DatabaseEventIds)
                {
                    item.Database = null;
                }

                // When the caller sends no correlation id, a fresh sequential GUID is made, so
                // every manager call gets one.
                this._commentManager.BulkInsert(bulkComment, correlationId ?? SequentialGuid.NewSequentialGuid());

                // The payload only signals success; the inserted comments are not sent back.
                var ok = HttpContext.GetOkApiCollection(true);

                return Ok(ok);
            }
            catch (Exception ex)
            {
                var error = HttpContext.GetApiCollection(500, $"Failed to post/insert new comment for Log View with Id: '{logViewId}'", ex);

                this._logger.LogError(ex, "Uri: '{Comments_BulkInsert_RequestUri}', {Comments_BulkInsert_ErrorMessage}",
                    HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

                return this.StatusCode(500, error);
            }
        }

        [ProducesResponseType(201, Type = typeof(Comment))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("")]
        [ActionName("Insert")]
        [HttpPost]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> Insert([FromBody] Comment comment, int logViewId, Guid eventId, int logDatabaseId, Guid? correlationId = null)
        {
            try
            {
                var response = this._logViewService.GetLogViewIfUserHaveAccess(logViewId);
                int statusCode = response.StatusCode;
                string message = response.Message;
                var logView = response.logview;

                if (logView is null)
                    return this.StatusCode(statusCode, message);

                // The event id from the query string overwrites any event id sent in the body.
                comment.EventId = eventId;

                var newComment = this._commentManager.Insert(comment, logDatabaseId, correlationId ?? SequentialGuid.NewSequentialGuid());
                var ok = HttpContext.GetOkApiCollection(newComment);

                return Ok(ok);
            }
            catch (Exception ex)
            {
                var error = HttpContext.GetApiCollection(500, $"Failed to post/insert new comment for Log View with Id: '{logViewId}'", ex);

                this._logger.LogError(ex, "Uri: '{Comments_Insert_RequestUri}', {Comments_Insert_ErrorMessage}",
                    HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

                return this.StatusCode(500, error);
            }
        }

        [ProducesResponseType(200, Type = typeof(Comment))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [Route("")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> Get(
            int logViewId,
            Guid eventId,
            int logDatabaseId)
        {
            try
            {
                var response = this._logViewService.GetLogViewIfUserHaveAccess(logViewId);
                int statusCode = response.StatusCode;
                string message = response.Message;
                var logView = response.logview;

                if (logView is null)
                    return this.StatusCode(statusCode, message);

                var comments = this._commentManager.SelectAllByEventId(eventId, logDatabaseId);

                // The pagination total is set to the number of comments in the returned list. The
                // other two arguments are passed as -1.
                var ok = HttpContext.GetOkApiCollection(comments, new Pagination(comments.Count, -1, -1));

                return Ok(ok);
            }
            catch (Exception ex)
            {
                // The error message names the event, database and log view ids, so the log entry
                // identifies the exact lookup that failed.
                var error = HttpContext.GetApiCollection(500, $"Failed to get the list of Comments for Log Event with Id '{eventId}' in database with Id: {logDatabaseId} and logViewId: {logViewId}", ex);

                this._logger.LogError(ex, "Uri: '{Comments_Get_RequestUri}', {Comments_Get_ErrorMessage}",
                    HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

                return this.StatusCode(500, error);
            }
        }

        /// <summary>
        /// Matches the segment after "api/" in the route attribute above.
        /// </summary>
        internal static string RoutePrefix = "Comments";
    }
}
