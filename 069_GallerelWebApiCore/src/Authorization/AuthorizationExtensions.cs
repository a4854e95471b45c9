/*
 * Wires authorization into the web application's builder in one call: the policies, the Gallerel
 * handler that answers permission checks, and a per-request ScopedSettings cache that the handler
 * receives in its constructor.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

using Gallerel.Libraries.Authorization.Policies;

namespace Gallerel.WebAPICore.Authorization;

/// <summary>
/// Extension methods for adding authorization policies and registering the Gallerel authorization handler.
/// </summary>
public static class AuthorizationExtensions
{
    /// <summary>
    /// Adds authorization policies and registers the Gallerel authorization handler service.
    /// </summary>
    /// <param name="builder">The builder.</param>
    public static void AddAuthorizationPoliciesAndRegisterGallerelAuthorizationHandler(this WebApplicationBuilder builder)
    {
        builder.AddAuthorizationPolicies(webapi: true);

        // Scoped so that each request gets its own handler, matching the lifetime of the
        // ScopedSettings it depends on.
        builder.Services.AddScoped<Microsoft.AspNetCore.Authorization.IAuthorizationHandler, GallerelAuthorizationHandler>();

        // Register ScopedSettings for caching permission set objects during a request
        builder.Services.AddScoped<Libraries.Authorization.Policies.ScopedSettings>();
    }
}
