/*
 * Runs bulk actions over a list of ids. Each entry point first answers 400 when the request has no
 * ids, then creates one sequential correlation id for the whole batch and passes the per-id work,
 * the logger and the calling member's name to BatchActions. The per-id results are wrapped in a
 * 200 collection. RunBatch runs synchronous work and can mark chosen ids as protected,
 * RunBatchAsync awaits a status the caller returns, and RunTagChangeBatchAsync checks the tag
 * request once before applying distinct adds and then removes to every id.
 */
using System.Runtime.CompilerServices;

using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Helpers
{
    /// <summary>
    /// Runs a bulk batch action from a controller and turns the result into the standard 200 response.
    /// </summary>
    public static class BatchActionsControllerExtensions
    {
        /// <summary>
        /// Runs a bulk batch action. Every id gets its own result. One failed id does not stop the others.
        /// </summary>
        /// <param name="action">
        /// Called with the id and a correlation id. This is where the business code goes, together with
        /// the audit message the action writes. It throws <see cref="KeyNotFoundException" />,
        /// <see cref="UnauthorizedAccessException" /> or <see cref="ArgumentException" /> when an item
        /// cannot be changed. Any other exception stops the whole batch.
        /// </param>
        /// <param name="isProtected">
        /// Optional. An id it returns true for comes back as "Protected" and <paramref name="action" />
        /// never runs for it. For ids that mean a built-in row that can never be changed, such as id zero.
        /// </param>
        public static ActionResult<ApiCollection> RunBatch(
            this ControllerBase controller,
            IdListRequestDto request,
            string entityName,
            ILogger logger,
            ActionStatus success,
            Action<int, Guid> action,
            Func<int, bool>? isProtected = null,
            [CallerMemberName] string logName = "")
        {
            // NoIds returns a response only when there is nothing to do, so a non-null result is
            // the early answer and null lets the batch go ahead.
            if (NoIds(controller, request, entityName) is { } noIds)
            {
                return noIds;
            }

            // One correlation id is created before the loop, so every id's change in this request
            // carries the same value.
            var correlationId = SequentialGuid.NewSequentialGuid();

            var results = BatchActions.Run(request.Ids, id =>
            {
                // The comparison with true is needed because a missing check gives null, and null
                // never equals true, so every id runs the action when no check is supplied.
                if (isProtected?.Invoke(id) == true)
                {
                    return "Protected";
                }

                action(id, correlationId);

                // Every id that gets through reports the same status, the name of the success
                // value.
                return success.ToString();
            }, logger, logName);

            return controller.Ok(ApiCollectionHelper.GetOkApiCollection(controller.HttpContext, results));
        }

        /// <summary>
        /// Runs a bulk batch action that waits on an I/O call, for example a database write, per id.
        /// Otherwise the same as <see cref="RunBatch" />.
        /// </summary>
        /// <param name="action">
        /// Called with the id and a correlation id. Returns the status to record for that id. Throws
        /// <see cref="KeyNotFoundException" />, <see cref="UnauthorizedAccessException" /> or
        /// <see cref="ArgumentException" /> when the item cannot be changed. Any other exception
        /// stops the whole batch.
        /// </param>
        public static async Task<ActionResult<ApiCollection>> RunBatchAsync(
            this ControllerBase controller,
            IdListRequestDto request,
            string entityName,
            ILogger logger,
            Func<int, Guid, Task<string>> action,
            [CallerMemberName] string logName = "")
        {
            if (NoIds(controller, request, entityName) is { } noIds)
            {
                return noIds;
            }

            var correlationId = SequentialGuid.NewSequentialGuid();

            // The lambda closes over the single correlation id, so each awaited call for each id
            // receives the same one.
            var results = await BatchActions.RunAsync(request.Ids, id => action(id, correlationId), logger, logName);

            return controller.Ok(ApiCollectionHelper.GetOkApiCollection(controller.HttpContext, results));
        }

        /// <summary>
        /// Adds and removes tags on every id in a batch. The request is asked what is wrong with it
        /// first, and a problem is reported once instead of once per id. A duplicated tag id counts once.
        /// The item type and the audit wording are supplied by <paramref name="actions" />.
        /// </summary>
        public static async Task<ActionResult<ApiCollection>> RunTagChangeBatchAsync(
            this ControllerBase controller,
            BulkTagChangeRequestDto request,
            string entityName,
            ILogger logger,
            TagChangeActions actions,
            [CallerMemberName] string logName = "")
        {
            if (NoIds(controller, request, entityName) is { } noIds)
            {
                return noIds;
            }

            // The request is checked once, before any id is touched, so a bad tag request gives
            // one 400 and changes nothing.
            var problem = request.Problem();
            if (problem is not null)
            {
                return controller.BadRequest(ApiCollectionHelper.GetApiCollection(400, problem));
            }

            var correlationId = SequentialGuid.NewSequentialGuid();
            var results = await BatchActions.RunAsync(request.Ids, async id =>
            {
                // A refusal string becomes that id's result and skips all of its adds and removes,
                // while the other ids still run.
                if (actions.Refuse is not null && await actions.Refuse(id) is { } refusal)
                {
                    return refusal;
                }

                // The compound OR always awaits the right-hand call, so every tag is attempted
                // even after an earlier one made a change. For add ids 3, 3, 5 where tag 3 is
                // already present, the calls are Add(3) false and Add(5) true, so the result is
                // "TagsChanged".
                var anyChange = false;
                foreach (var tagId in request.AddTagIds.Distinct())
                {
                    anyChange |= await actions.Add(id, tagId, correlationId);
                }
                // Removals run after all adds, so a tag id in both lists is added and then
                // removed.
                foreach (var tagId in request.RemoveTagIds.Distinct())
                {
                    anyChange |= await actions.Remove(id, tagId, correlationId);
                }
                return anyChange ? "TagsChanged" : "Unchanged";
            }, logger, logName);

            return controller.Ok(ApiCollectionHelper.GetOkApiCollection(controller.HttpContext, results));
        }

        /// <summary>
        /// The refuse action for a tag change on an item type that has a built-in row at id zero.
        /// Id zero comes back as "Protected".
        /// </summary>
        public static Task<string?> RefuseIdZero(int id)
            => Task.FromResult<string?>(id == 0 ? "Protected" : null);

        /// <summary>
        /// A null request or null id list is handled by the null-conditional access and gives the
        /// same 400 as an empty list.
        /// </summary>
        private static ActionResult<ApiCollection>? NoIds(ControllerBase controller, IdListRequestDto request, string entityName)
        {
            if (request?.Ids is { Count: > 0 })
            {
                return null;
            }

            // With an entity name of "alert", the message reads "No alert ids were given."
            return controller.BadRequest(ApiCollectionHelper.GetApiCollection(400, $"No {entityName} ids were given."));
        }
    }
}
