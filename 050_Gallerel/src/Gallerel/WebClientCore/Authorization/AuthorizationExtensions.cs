/*
 * Registers the site's authorization parts on the WebApplicationBuilder: the policies from the
 * shared policy library, a custom authorization handler with a per-request settings object, and a
 * custom handler for the result of the authorization middleware.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.Authorization.Policies;

namespace Gallerel.WebClientCore.Authorization
{
    /// <summary>
    /// Configure AuthorizationExtensions in Gallerel
    /// </summary>
    public static class AuthorizationExtensions
    {
        /// <summary>
        /// Add Authorization to Gallerel Website
        /// </summary>
        /// <param name="builder">Pointer to WebApplicationBuilder</param>
        public static void AddGallerelAuthorization(this WebApplicationBuilder builder)
        {
            #region Add Gallerel Policies and Claims
            builder.AddAuthorizationPolicies(false);

            // With scoped lifetime there is one handler and one ScopedSettings per request, so
            // nothing they hold outlives that request.
            builder.Services.AddScoped<IAuthorizationHandler, GallerelAuthorizationHandler>();
            builder.Services.AddScoped<ScopedSettings>();
            #endregion

            #region Redirect 401 and 403 answers
            // When several implementations of one interface are registered, resolving a single
            // instance returns the last one registered, so this registration must come after any
            // other that registers IAuthorizationMiddlewareResultHandler.
            builder.Services.AddScoped<IAuthorizationMiddlewareResultHandler, GallerelAuthorizationMiddlewareResultHandler>();
            #endregion

        }
    }
}
