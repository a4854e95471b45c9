/*
 * Adds ETagMiddleware to the pipeline; only components registered after it are tagged.
 */
using Microsoft.AspNetCore.Builder;

namespace Gallerel.Libraries.AspNetCore;

public static class ApplicationBuilderExtensions
{
    public static void UseETagger(this IApplicationBuilder app)
    {
        app.UseMiddleware<ETagMiddleware>();
    }
}
