/*
 * Lets an action run only when the product key service reports the "Mapify" feature. Otherwise the
 * filter sets a 403 ObjectResult with an ApiCollection error, and the action is skipped. If the
 * licence check throws, the filter logs a warning and also answers 403, so access is denied when
 * the licence cannot be verified.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.WebAPICore.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Gallerel.WebAPICore.Filters;

public sealed class MapifyFeatureRequiredFilter : IAsyncActionFilter
{
    private readonly ILogger<MapifyFeatureRequiredFilter> _logger;
    private readonly ProductKeyService _productKeyService;

    public MapifyFeatureRequiredFilter(
        ILogger<MapifyFeatureRequiredFilter> logger,
        ProductKeyService productKeyService)
    {
        // Null dependencies fail when the filter is built, not on the first request.
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _productKeyService = productKeyService ?? throw new ArgumentNullException(nameof(productKeyService));
    }

    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        try
        {
            if (_productKeyService.HasFeature("Mapify"))
            {
                await next();
                return;
            }
            else
            {
                // 403 is written twice: once inside the ApiCollection body, and once on the
                // ObjectResult, which sets the HTTP status.
                var apiCollection = ApiCollectionHelper.GetApiCollection(403, $"A Mapify licence is required to access C4 diagrams.");

                context.Result = new ObjectResult(apiCollection)
                {
                    StatusCode = 403
                };
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to validate Mapify feature flag; denying access to C4 endpoint");

            var apiCollection = ApiCollectionHelper.GetApiCollection(403, "Unable to verify Mapify licence.");

            context.Result = new ObjectResult(apiCollection)
            {
                StatusCode = 403
            };

            return;
        }
    }
}
