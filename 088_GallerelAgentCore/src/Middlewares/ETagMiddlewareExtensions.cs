/*
 * Adds an extension that inserts ETagMiddleware into the ASP.NET Core pipeline at the point where
 * UseETagger is called.
 */
using Microsoft.AspNetCore.Builder;
using Gallerel.Libraries.AspNetCore;

namespace Gallerel.Agent.Core.Middlewares;

public static class ETagMiddlewareExtensions
{
    public static void UseETagger(this IApplicationBuilder app)
    {
        _ = app.UseMiddleware<ETagMiddleware>();
    }
}
