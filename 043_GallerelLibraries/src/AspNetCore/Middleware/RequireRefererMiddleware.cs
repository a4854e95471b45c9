namespace Gallerel.Libraries.AspNetCore.Middleware;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Helpers;

/// <summary>
/// Middleware that requires Referer header for all API requests when RequireReferer is enabled.
/// Trusted server requests (with X-Gallerel-Server-Request header)
/// are exempted from the Referer validation since they are server-to-server calls.
/// </summary>
public class RequireRefererMiddleware
{
	private readonly RequestDelegate _next;
	private readonly ILogger<RequireRefererMiddleware> _logger;

	// Paths that are exempt from Referer check (e.g., health checks, keep-alive)
	private static readonly string[] ExemptPaths =
	[
		"/IsAlive",
		"/api/IsAlive",
		"/health",
		"/swagger",
		"/favicon.ico"
	];

	// Header that marks trusted server-to-server requests
	private const string TrustedServerRequestHeader = "X-Gallerel-Server-Request";

	/// <summary>
	/// Initializes a new instance of the <see cref="RequireRefererMiddleware"/> class.
	/// </summary>
	/// <param name="next">The next middleware in the pipeline.</param>
	/// <param name="logger">The logger.</param>
	public RequireRefererMiddleware(RequestDelegate next, ILogger<RequireRefererMiddleware> logger)
	{
		this._next = next ?? throw new ArgumentNullException(nameof(next));
		this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
	}

	/// <summary>
	/// Invokes the middleware.
	/// </summary>
	/// <param name="context">The HTTP context.</param>
	public async Task InvokeAsync(HttpContext context)
	{
		var path = context.Request.Path.Value ?? string.Empty;

		// Skip if path is exempt
		if (IsExemptPath(path))
		{
			await this._next(context);
			return;
		}

		// Only apply to API endpoints (starting with /api/)
		if (!IsApiPath(path))
		{
			await this._next(context);
			return;
		}

		// Trusted server-to-server requests are exempt from Referer validation.
		if (IsTrustedServerRequest(context))
		{
			await this._next(context);
			return;
		}

		// Check for Referer header
		if (!PluginSecurityHelper.HasRefererHeader(context))
		{
			this._logger.LogWarning(
				"API request blocked: Missing Referer header and not a trusted server request. Path: {Path}, Method: {Method}, IP: {IP}",
				path,
				context.Request.Method,
				context.Connection.RemoteIpAddress);

			context.Response.StatusCode = StatusCodes.Status403Forbidden;
			context.Response.ContentType = "application/json";
			await context.Response.WriteAsync("{\"error\": \"Referer header is required for API requests\"}");
			return;
		}

		await this._next(context);
	}

	/// <summary>
	/// Checks if the path is exempt from Referer validation.
	/// </summary>
	/// <param name="path">The request path.</param>
	/// <returns>True if the path is exempt; otherwise false.</returns>
	private static bool IsExemptPath(string path)
	{
		foreach (var exemptPath in ExemptPaths)
		{
			if (path.StartsWith(exemptPath, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Checks if the path is an API endpoint.
	/// </summary>
	/// <param name="path">The request path.</param>
	/// <returns>True if the path is an API endpoint; otherwise false.</returns>
	private static bool IsApiPath(string path)
	{
		return path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase) ||
			   path.StartsWith("/WebAPI/api/", StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Checks if the request is a trusted server-to-server request.
	/// Uses the X-Gallerel-Server-Request header.
	/// </summary>
	/// <param name="context">The HTTP context.</param>
	/// <returns>True if this is a trusted server request; otherwise false.</returns>
	private static bool IsTrustedServerRequest(HttpContext context)
	{
		return !string.IsNullOrEmpty(context.Request.Headers[TrustedServerRequestHeader].ToString());
	}
}

/// <summary>
/// Extension methods for registering <see cref="RequireRefererMiddleware"/>.
/// </summary>
public static class RequireRefererMiddlewareExtensions
{
	/// <summary>
	/// Adds the RequireReferer middleware to the pipeline.
	/// </summary>
	/// <param name="app">The application builder.</param>
	/// <returns>The application builder.</returns>
	public static IApplicationBuilder UseRequireReferer(this IApplicationBuilder app)
	{
		return app.UseMiddleware<RequireRefererMiddleware>();
	}
}
