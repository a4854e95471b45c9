/*
 * Adds anti-framing headers to every response just before it starts. X-Frame-Options is set to
 * SAMEORIGIN unless already present, and a Content-Security-Policy value of frame-ancestors 'self'
 * is added unless an existing CSP value already mentions frame-ancestors, in any case.
 */
using Microsoft.Extensions.Primitives;

namespace Gallerel.WebClientCore.Middlewares;

/// <summary>
/// Default Frame protection: allow same-site framing, keep explicit CSP override support.
/// </summary>
public class FrameProtectionMiddleware
{
	public const string FrameAncestorsPolicy = "frame-ancestors 'self'";
	private readonly RequestDelegate _next;

	public FrameProtectionMiddleware(RequestDelegate next)
	{
		_next = next ?? throw new ArgumentNullException(nameof(next));
	}

	public Task InvokeAsync(HttpContext context)
	{
		// Using OnStarting means the headers are added after later middleware and endpoints have
		// set their own, but before anything is sent.
		context.Response.OnStarting(() =>
		{
			Apply(context.Response);
			return Task.CompletedTask;
		});

		return _next(context);
	}

	public static void Apply(HttpResponse response)
	{
		ArgumentNullException.ThrowIfNull(response);

		var headers = response.Headers;

		if (StringValues.IsNullOrEmpty(headers.XFrameOptions))
		{
			headers.XFrameOptions = "SAMEORIGIN";
		}

		var csp = headers[Microsoft.Net.Http.Headers.HeaderNames.ContentSecurityPolicy];
		foreach (var value in csp)
		{
			if (value is not null && value.Contains("frame-ancestors", StringComparison.OrdinalIgnoreCase))
			{
				// An existing frame-ancestors directive wins, so nothing is appended;
				// X-Frame-Options has already been handled above.
				return;
			}
		}

		// Append adds a separate header value and keeps any other CSP values intact.
		headers.Append(Microsoft.Net.Http.Headers.HeaderNames.ContentSecurityPolicy, FrameAncestorsPolicy);
	}
}

public static class FrameProtectionMiddlewareExtensions
{
	public static IApplicationBuilder UseFrameProtection(this IApplicationBuilder app)
	{
		return app.UseMiddleware<FrameProtectionMiddleware>();
	}
}
