/*
 * Lets an action run only when the product key service reports the Mapify feature; a missing
 * feature and any exception raised while checking it both end in a 403 result built with the
 * shared API collection helper, with different messages.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebAPICore.Filters;

public sealed class MapifyFeatureRequiredFilter : IAsyncActionFilter {
  private readonly ILogger<MapifyFeatureRequiredFilter> _logger;
  private readonly ProductKeyService _productKeyService;

  public MapifyFeatureRequiredFilter(
    ILogger<MapifyFeatureRequiredFilter> logger,
    ProductKeyService productKeyService) {
    _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    _productKeyService = productKeyService ?? throw new ArgumentNullException(nameof(productKeyService));
  }

  public async System.Threading.Tasks.Task OnActionExecutionAsync(
    ActionExecutingContext context, ActionExecutionDelegate next) {
    try {
      if (_productKeyService.HasFeature("Mapify")) {
        await next();
      } else {
        // Assigning Result without calling next short-circuits the pipeline, so the action never
        // runs.
        var collection = ApiCollectionHelper.GetApiCollection(
          StatusCodes.Status403Forbidden,
          "A Mapify licence is required to access C4 diagrams.");

        context.Result = new ObjectResult(collection) {
          StatusCode = StatusCodes.Status403Forbidden
        };
      }
    } catch (Exception exception) {
      // Fails closed: a licence check that throws denies the request instead of letting the action
      // through, and the exception is only logged as a warning.
      _logger.LogWarning(exception, "Failed to validate Mapify feature flag; denying access to C4 endpoint");
      var collection = ApiCollectionHelper.GetApiCollection(
        StatusCodes.Status403Forbidden,
        "Unable to verify Mapify licence.");

      context.Result = new ObjectResult(collection) {
        StatusCode = StatusCodes.Status403Forbidden
      };
    }
  }
}
