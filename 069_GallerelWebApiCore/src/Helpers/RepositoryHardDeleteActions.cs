/*
 * Extension methods that let entity controllers run a batch permanent delete or its impact check
 * through a RepositoryHardDeleteManager. Both first reject a missing or empty id list with 400,
 * then call the manager. A result is wrapped in an ApiCollection with 200. Any exception goes
 * through Failure, which logs the request URI and the error and answers 500.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Helpers;

/// <summary>
/// Shared actions for the permanent delete endpoints of the repository entities. Each entity
/// controller answers with thin calls to the extensions here.
/// </summary>
public static class RepositoryHardDeleteActions
{
  /// <summary>
  /// Permanently deletes each requested record, with one aggregated response.
  /// <paramref name="onPurged"/> runs after the delete.
  /// </summary>
  public static async Task<ActionResult<ApiCollection>> RunHardDeleteBatchAsync(
    this ControllerBase controller,
    IdListRequestDto request,
    ArticleLinkEntityType entityType,
    string entityName,
    RepositoryHardDeleteManager manager,
    ILogger logger,
    Action onPurged = null)
  {
    // A null request, null Ids or an empty list are all rejected before the manager is touched.
    if (request?.Ids == null || request.Ids.Count <= 0)
    {
      return controller.BadRequest(ApiCollectionHelper.GetApiCollection(
        400,
        $"No {entityName} ids were given."));
    }

    try
    {
      var ids = request.Ids;
      // One sequential correlation id covers the whole batch, shared by every id in this call.
      var correlationId = (Guid)SequentialGuid.NewSequentialGuid();

      // The delete is passed as a delegate together with a description used by RunAsync. Its
      // outcome is then spread over the requested ids by HardDeleteBatchOutcome.From.
      var outcome = await HardDeleteResponse.RunAsync(
        () => manager.HardDelete(entityType, ids, correlationId),
        logger,
        $"Permanently delete {ids.Count} {entityName}s");

      // onPurged runs after the delete returns. An exception thrown by it lands in the catch and
      // turns the response into a 500 even though the delete already ran.
      onPurged?.Invoke();

      var result = HardDeleteBatchOutcome.From(ids, outcome);

      return controller.Ok(ApiCollectionHelper.GetOkApiCollection(controller.HttpContext, result));
    }
    catch (Exception ex)
    {
      return Failure(controller, logger, ex, $"Permanently delete {entityName}s");
    }
  }

  /// <summary>
  /// Returns the impact of permanently deleting the requested records.
  /// </summary>
  public static async Task<ActionResult<ApiCollection>> RunHardDeleteImpactAsync(
    this ControllerBase controller,
    IdListRequestDto request,
    ArticleLinkEntityType entityType,
    string entityName,
    RepositoryHardDeleteManager manager,
    ILogger logger)
  {
    if (request?.Ids == null || request.Ids.Count <= 0)
    {
      return controller.BadRequest(ApiCollectionHelper.GetApiCollection(
        400,
        $"No {entityName} ids were given."));
    }

    try
    {
      // The impact call takes no correlation id and runs no callback.
      var result = await manager.GetHardDeleteImpactAsync(entityType, request.Ids);

      return controller.Ok(ApiCollectionHelper.GetOkApiCollection(controller.HttpContext, result));
    }
    catch (Exception ex)
    {
      return Failure(controller, logger, ex, $"Impact of permanently deleting {entityName}s");
    }
  }

  /// <summary>
  /// The 500 collection is built from the operation text and the exception, logged, and then
  /// returned as the response body.
  /// </summary>
  private static ObjectResult Failure(
    ControllerBase controller,
    ILogger logger,
    Exception ex,
    string operation)
  {
    var collection = ApiCollectionHelper.GetApiCollection(500, operation, ex);

    // The named placeholders become structured log properties holding the request URI and the
    // collection's error text.
    logger.LogError(
      ex,
      "Uri: '{RepositoryHardDelete_RequestUri}', {RepositoryHardDelete_ErrorMessage}",
      controller.HttpContext.GetRequestUriString(),
      collection.GetErrorMessageForLog());

    return controller.StatusCode(StatusCodes.Status500InternalServerError, collection);
  }
}
