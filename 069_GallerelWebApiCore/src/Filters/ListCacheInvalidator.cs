/*
 * Runs after each action and drops the owning controller's cached list entry under its key, so
 * reads that follow a POST, PUT, DELETE or other non-read verb rebuild the list.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Gallerel.Libraries.Core.Extensions;

namespace Gallerel.WebAPICore.Filters;

/// <summary>
/// Clears the list cache on the action's controller after any
/// request that is neither GET nor HEAD (mutation invalidation).
///
/// The cache key is taken from <see cref="IListCacheOwner.ListCacheKey"/>.
/// </summary>
public sealed class ListCacheInvalidator : IActionFilter {
  public void OnActionExecuting(ActionExecutingContext context) {
    // no-op — post-action is the only path that needs invalidation
  }

  public void OnActionExecuted(ActionExecutedContext context) {
    var method = context.HttpContext.Request.Method;

    // Only invalidate on mutation verbs. GET/HEAD are reads — they must
    // not flush the cache (otherwise we give up caching entirely).
    if (context.Controller is IListCacheOwner owner &&
        !HttpMethods.IsGet(method) &&
        !HttpMethods.IsHead(method)) {
      // Invalidation also runs when the action threw or returned an error, since the context's
      // exception and result are never inspected.
      owner.ListCache.Invalidate(owner.ListCacheKey);
    }
  }
}
