/*
 * Wraps mutating requests on a diagram route and, once the action has finished, calls
 * C4ExportCache.InvalidateForDiagram for that diagram id. GET and HEAD never invalidate.
 */
using LazyCache;

using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;

using Gallerel.WebAPICore.Helpers;

namespace Gallerel.WebAPICore.Filters;

/// <summary>
/// Drop every cached rendering of a diagram after a successful mutation, whatever the edit was.
/// Failed or rejected mutations leave the cache warm.
/// </summary>
public sealed class C4DiagramExportCacheFilter : IAsyncActionFilter
{
  private readonly IAppCache _cache;

  public C4DiagramExportCacheFilter(IAppCache cache)
  {
    _cache = cache;
  }

  public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
  {
    bool addressesDiagram = C4DiagramRoute.TryGetDiagramId(context.RouteData, out int diagramId);
    bool isMutation = !HttpMethods.IsGet(context.HttpContext.Request.Method)
      && !HttpMethods.IsHead(context.HttpContext.Request.Method);

    // The id and method are read before the action runs, so the later decision uses the request as
    // it arrived.
    ActionExecutedContext result = await next();

    if (!addressesDiagram || !isMutation)
    {
      return;
    }

    // An exception that a later filter marked as handled still counts as success.
    if (result.Exception is not null && !result.ExceptionHandled)
    {
      return;
    }

    // A result that exposes no status code, or a null one, is treated as success and invalidates.
    if (result.Result is IStatusCodeActionResult { StatusCode: >= 400 })
    {
      return;
    }

    C4ExportCache.InvalidateForDiagram(_cache, diagramId);
  }
}
