using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Helpers;

namespace Gallerel.WebClientCore.Middlewares;

/// <summary>
/// Middleware that enforces Referer header on all API requests to prevent direct browser access.
/// Returns 403 Forbidden if Referer header is missing for /api/* endpoints.
/// </summary>
public class RequireRefererMiddleware
{
  private readonly RequestDelegate _next;
  private readonly ILogger<RequireRefererMiddleware> _logger;

  // Paths that are exempt from Referer requirement
  private static readonly string[] ExemptPaths =
  [
    "/IsAlive",
        "/api/IsAlive",
        "/health",
        "/swagger",
        "/favicon.ico",
        "/signin-oidc",
        "/Error",
        "/api/Settings/IsValidProductKey" // Must work before product key is valid
    ];

  public RequireRefererMiddleware(RequestDelegate next, ILogger<RequireRefererMiddleware> logger)
  {
    _next = next ?? throw new ArgumentNullException(nameof(next));
    _logger = logger ?? throw new ArgumentNullException(nameof(logger));
  }

  public async Task InvokeAsync(HttpContext context)
  {
    // Path.Value can be null for an empty path; string.Empty keeps the StartsWith checks from
    // throwing.
    var path = context.Request.Path.Value ?? string.Empty;

    // Skip for exempt paths
    if (IsExemptPath(path))
    {
      // Exempt paths are checked first, so /api/IsAlive and /api/Settings/IsValidProductKey pass
      // without a Referer.
      await _next(context);
      return;
    }

    // Only apply to API endpoints
    if (!IsApiPath(path))
    {
      await _next(context);
      return;
    }

    // Enforce Referer header
    if (!PluginSecurityHelper.HasRefererHeader(context))
    {
      // Short-circuits the request: _next is never called, so no endpoint runs.
      _logger.LogWarning("API request blocked: Missing Referer header. Path: {Path}, Method: {Method}, IP: {IP}",
              path,
                    context.Request.Method,
                    context.Connection.RemoteIpAddress);

      context.Response.StatusCode = StatusCodes.Status403Forbidden;
      context.Response.ContentType = "application/json";

      // The body is a fixed JSON string; nothing from the request is echoed into it.
      await context.Response.WriteAsync("{\"error\": \"Referer header is required for API requests\"}");
      return;
    }

    // Referer is present, continue
    await _next(context);
  }

  private static bool IsExemptPath(string path)
  {
    foreach (var exemptPath in ExemptPaths)
    {
      // Case-insensitive prefix match from the start of the path: "/healthz" and
      // "/swagger/index.html" are exempt, "/WebAPI/api/IsAlive" is not.
      if (path.StartsWith(exemptPath, StringComparison.OrdinalIgnoreCase))
      {
        return true;
      }
    }

    return false;
  }

  private static bool IsApiPath(string path)
  {
    // Paths under "/WebAPI/api/" count as API calls too; every other path passes with or without a
    // Referer.
    return path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase) ||
           path.StartsWith("/WebAPI/api/", StringComparison.OrdinalIgnoreCase);
  }
}

/// <summary>
/// Extension methods for registering RequireRefererMiddleware
/// </summary>
public static class RequireRefererMiddlewareExtensions
{
  public static IApplicationBuilder UseRequireReferer(this IApplicationBuilder app)
  {
    return app.UseMiddleware<RequireRefererMiddleware>();
  }
}
