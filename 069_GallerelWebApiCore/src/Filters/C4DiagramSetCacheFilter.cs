/*
 * After every request that is not GET or HEAD, invalidates all diagram set caches through
 * C4DiagramSetCaches, whatever status the action produced. The result is not inspected.
 */
using LazyCache;

using Microsoft.AspNetCore.Mvc.Filters;

namespace Gallerel.WebAPICore.Filters;

public sealed class C4DiagramSetCacheFilter : IAsyncActionFilter
{
  private readonly IAppCache _cache;

  public C4DiagramSetCacheFilter(IAppCache cache)
  {
    _cache = cache;
  }

  public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
  {
    await next();

    string method = context.HttpContext.Request.Method;

    if (!HttpMethods.IsGet(method) && !HttpMethods.IsHead(method))
    {
      C4DiagramSetCaches.Invalidate(_cache);
    }
  }
}
