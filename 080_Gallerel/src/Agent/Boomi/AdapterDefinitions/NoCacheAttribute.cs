using Microsoft.AspNetCore.Mvc.Filters;

namespace Gallerel.Agent.Boomi.AdapterDefinitions;

/// <summary>
/// Marks an action's answer as not to be cached by the browser or a proxy.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public sealed class NoCacheAttribute : ActionFilterAttribute
{
    public override void OnResultExecuting(ResultExecutingContext context)
    {
        var headers = context.HttpContext.Response.Headers;
        headers.CacheControl = "no-store, no-cache, must-revalidate";
        headers.Pragma = "no-cache";
        headers.Expires = "0";

        base.OnResultExecuting(context);
    }
}
