/*
 * Marks outgoing HTTP requests as iframe requests. The handler reads the Referer header of the
 * current incoming ASP.NET Core request. When that header contains "/home/plugincontent", in any
 * letter case, it sets X-Gallerel-IsIframe: true on the outgoing request and then passes the
 * request down the handler chain.
 */
namespace Gallerel.Libraries.Authorization.Authentication.HttpHandlers;

using Microsoft.AspNetCore.Http;

using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

public class IsIframeHandler : DelegatingHandler
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public IsIframeHandler(IHttpContextAccessor httpContextAccessor) => _httpContextAccessor = httpContextAccessor;

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var isIframe = _httpContextAccessor.HttpContext.Request.Headers["Referer"].ToString();
        if (!string.IsNullOrEmpty(isIframe) && isIframe.Contains("/home/plugincontent", StringComparison.OrdinalIgnoreCase))
        {
            // HttpHeaders.Add appends another value to an existing header, so removing it first
            // leaves exactly one "true" value even if an earlier handler already set it.
            _ = request.Headers.Remove("X-Gallerel-IsIframe");
            request.Headers.Add("X-Gallerel-IsIframe", "true");
        }

        return await base.SendAsync(request, cancellationToken);
    }
}
