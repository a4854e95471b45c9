using Microsoft.AspNetCore.Builder;

namespace Gallerel.Libraries.AspNetCore;

/// <summary>
/// Extension methods for add ETagMiddleware
/// </summary>
public static class ApplicationBuilderExtensions
{
    /// <summary>
    /// Use ETagger.
    /// </summary>
    /// <param name="app">The application.</param>
    public static void UseETagger(this IApplicationBuilder app)
    {
        // Must be registered before the endpoints whose bodies it should hash; earlier middleware
        // writes bypass the buffer.
        app.UseMiddleware<ETagMiddleware>();
    }
}
