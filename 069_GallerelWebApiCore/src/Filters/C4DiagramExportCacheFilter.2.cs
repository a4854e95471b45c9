using Gallerel.WebAPICore.Helpers;
using LazyCache;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using System;
using System.Threading.Tasks;

namespace Gallerel.WebAPICore.Filters;

/// <summary>
/// Clears the diagram's export cache when a request mutates the diagram, so exports fetched
/// before a save are not served. A filter resolves the audience per request, it is the only
/// place that knows which ids the request addresses. New exports recache on first fetch.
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
		// The id is read before next() so it reflects the request's route, not anything the action
		// changes.
		var addressesDiagram = C4DiagramRoute.TryGetDiagramId(context.RouteData, out var diagramId);

		// Every method other than GET and HEAD counts as a mutation, including OPTIONS.
		var isMutation = !HttpMethods.IsGet(context.HttpContext.Request.Method)
			&& !HttpMethods.IsHead(context.HttpContext.Request.Method);

		// The action always runs; clearing happens only afterwards so a failed write leaves the
		// cache intact.
		var executed = await next();

		if (!addressesDiagram || !isMutation)
			return;

		// A write that did not happen must not clear the cache.
		if (executed.Exception != null && !executed.ExceptionHandled)
			return;

		// Results without a status code, and codes below 400, count as success and clear the
		// cache.
		if (executed.Result is IStatusCodeActionResult { StatusCode: >= 400 })
			return;

		C4ExportCache.InvalidateForDiagram(_cache, diagramId);
	}
}

/// <summary>
/// Resolves the diagram a request addresses, from the <c>id</c> route value used by the REST
/// verbs and the <c>diagramId</c> route value used by the MCP route. Shared by the filters that
/// need the diagram id.
/// </summary>
internal static class C4DiagramRoute
{
	public static bool TryGetDiagramId(Microsoft.AspNetCore.Routing.RouteData routeData, out int diagramId)
	{
		diagramId = 0;

		// The id value wins when both route values are present; an unparsable id falls back to
		// diagramId.
		if (routeData.Values.TryGetValue("id", out var raw) && int.TryParse(Convert.ToString(raw), out diagramId))
			return true;

		return routeData.Values.TryGetValue("diagramId", out raw) && int.TryParse(Convert.ToString(raw), out diagramId);
	}
}
