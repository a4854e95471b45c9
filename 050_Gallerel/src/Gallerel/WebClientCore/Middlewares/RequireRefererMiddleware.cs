/*
 * Blocks API requests that arrive without a Referer header, answering them with 403 and a short
 * JSON error. Checks run in order: exempt path prefixes pass, non-API paths pass, and GET or HEAD
 * requests for the read-only file routes pass. Only the remaining requests go through
 * PluginSecurityHelper.HasRefererHeader. A blocked request is logged with its path, method and
 * client IP and never reaches the next middleware; all others are passed on unchanged.
 */
using Microsoft.AspNetCore.Http.Features;
using Gallerel.Libraries.AspNetCore.Helpers;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Gallerel.WebClientCore.Middlewares
{
    /// <summary>
    /// Middleware that blocks API requests without a Referer header.
    /// This prevents direct manual calls to the API endpoints.
    /// </summary>
    public class RequireRefererMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly ILogger<RequireRefererMiddleware> _logger;

        // Endpoints that are exempt from Referer check (health checks, swagger, etc.)
        private static readonly string[] ExemptPaths = new[]
        {
            "/IsAlive",
            "/api/IsAlive",
            "/health",
            "/swagger",
            "/favicon.ico",
            "/signin-oidc",
            "/Error",
            // Product key validation - called by Angular PWA login page before AngularApp is loaded
            "/api/Settings/IsValidProductKey"
        };

        /// <summary>
        /// Matches whole paths, optionally prefixed with /WebAPI, for shared asset files and
        /// thumbnails and for icon routes. For example, /api/SharedAssets/12/Thumbnail and
        /// /WebAPI/api/icons/custom/7 match, while /api/SharedAssets/12 does not.
        /// </summary>
        private static readonly Regex ReadOnlyFileRoute = new(
            "^/(WebAPI/)?api/(" +
                @"SharedAssets/(\d+/(File|Thumbnail)|name/[^/]+/File)" +
                "|" +
                @"icons/((azure|mermaid)/[^/]+/[^/]+|azure/file|custom/\d+)" +
            ")$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		public RequireRefererMiddleware(RequestDelegate next, ILogger<RequireRefererMiddleware> logger)
        {
			_next = next ?? throw new ArgumentNullException(nameof(next));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

		public async Task InvokeAsync(HttpContext context)
		{
			// Path.Value can be null; an empty string keeps the prefix checks from throwing and
			// lets such requests fall through as non-API.
			var path = context.Request.Path.Value ?? string.Empty;
            
			// Skip exempt paths
			if (IsExemptPath(path))
			{
				await _next(context);
				return;
			}

            // Only check API endpoints (both /api/* and /WebAPI/api/*)
            if (!IsApiPath(path))
            {
                await _next(context);
                return;
            }

            // File reads by GET or HEAD skip the Referer check; other methods on the same routes
            // are still checked.
            if (IsReadOnlyFileRequest(context.Request.Method, path))
            {
                await _next(context);
                return;
            }

            // Check for Referer header
            if (!Libraries.AspNetCore.Helpers.PluginSecurityHelper.HasRefererHeader(context))
            {
                _logger.LogWarning(
                    "API request blocked: Missing Referer header. Path: {Path}, Method: {Method}, IP: {IP}",
                    path,
                    context.Request.Method,
                    context.Connection.RemoteIpAddress);

                // The response is written here and _next is not called, so later middleware and
                // controllers do not run.
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync("{\"error\": \"Referer header is required for API requests\"}");
                return;
            }

            await _next(context);
		}

		private static bool IsExemptPath(string path)
        {
            foreach (var exemptPath in ExemptPaths)
            {
                // Prefix match ignoring case, so /healthz and /swagger/index.html count as exempt.
                // /IsAlive does not cover /api/IsAlive, so both appear in the list.
                if (path.StartsWith(exemptPath, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsReadOnlyFileRequest(string method, string path)
        {
            // HEAD /WebAPI/api/icons/azure/file returns true; POST to the same path returns false.
            return (HttpMethods.IsGet(method) || HttpMethods.IsHead(method))
                && ReadOnlyFileRoute.IsMatch(path ?? string.Empty);
        }

        private static bool IsApiPath(string path)
        {
            // Both prefixes end in a slash, so /api alone is not treated as an API path.
            return path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase) ||
                   path.StartsWith("/WebAPI/api/", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Extension methods for registering the RequireRefererMiddleware.
    /// </summary>
    public static class RequireRefererMiddlewareExtensions
    {
        /// <summary>
        /// Adds the RequireRefererMiddleware to the application pipeline.
        /// This middleware blocks API requests without a Referer header.
        /// </summary>
        public static IApplicationBuilder UseRequireReferer(this IApplicationBuilder app)
        {
            return app.UseMiddleware<RequireRefererMiddleware>();
        }
    }
}
