/*
 * Adds headers to each outgoing HttpClient request before handing it to the inner handler: a fixed
 * marker header every time, and the Referer of the current inbound ASP.NET Core request when one
 * exists. The inbound request is read through IHttpContextAccessor.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;
using System.Net.Http;

namespace Gallerel.Libraries.Authorization.Authentication.HttpHandlers;

using System.Threading;
using System.Threading.Tasks;

public class RefererForwardingHandler : DelegatingHandler
{
	private readonly IHttpContextAccessor _httpContextAccessor;
	public const string TrustedServerRequestHeader = "X-Gallerel-Server-Request";
	public const string TrustedServerRequestValue = "WebClient";

	public RefererForwardingHandler(IHttpContextAccessor httpContextAccessor)
	{
		this._httpContextAccessor = httpContextAccessor;
	}

	protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
	{
		var httpContext = this._httpContextAccessor.HttpContext;

		// Mark the outgoing request as a trusted server-to-server call.
		// Remove+Add always ensures the header is set fresh.
		request.Headers.Remove(TrustedServerRequestHeader);
		request.Headers.Add(TrustedServerRequestHeader, TrustedServerRequestValue);

		// With no current inbound request context, only the marker header is set.
		if (httpContext != null)
		{
			// Remove existing Referer header (if any) to avoid duplicates
			var referer = httpContext.Request.Headers[HeaderNames.Referer].ToString();
			// A missing inbound Referer yields an empty string, so any Referer the caller already
			// set on the outgoing request is kept.
			if (!string.IsNullOrEmpty(referer))
			{
				request.Headers.Remove(HeaderNames.Referer);
				request.Headers.Add(HeaderNames.Referer, referer);
			}
		}

		return await base.SendAsync(request, cancellationToken);
	}
}
