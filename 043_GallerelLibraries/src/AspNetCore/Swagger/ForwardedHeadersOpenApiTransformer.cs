/*
 * Rewrites the OpenAPI document's server list to a single URL matching the address the client
 * used. Scheme and host come from the X-Forwarded-Proto and X-Forwarded-Host headers when the
 * forwarded-headers options enable them, otherwise from the current request. An active HTTP
 * request is required.
 */
using Microsoft.AspNetCore.OpenApi;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Options;

namespace Gallerel.Libraries.AspNetCore.Swagger;

public class ForwardedHeadersOpenApiTransformer(IHttpContextAccessor httpContextAccessor, IOptions<ForwardedHeadersOptions> forwardedHeadersOptions) : IOpenApiDocumentTransformer
{
    private readonly IHttpContextAccessor _httpContextAccessor = httpContextAccessor;
    private readonly IOptions<ForwardedHeadersOptions> _forwardedHeadersOptions = forwardedHeadersOptions;
    public Task TransformAsync(Microsoft.OpenApi.OpenApiDocument document, OpenApiDocumentTransformerContext context, CancellationToken cancellationToken)
    {
        // Throws when run outside a request, since the URL is built from request data.
        var httpContext = _httpContextAccessor.HttpContext ?? throw new InvalidOperationException("HttpContext is not available.");
        var request = httpContext.Request;

        var protocol = request.Scheme;
        var host = request.Host.ToString();

        // A header is used only if its flag is set in the options, so with only XForwardedProto
        // enabled, X-Forwarded-Host is ignored.
        if (_forwardedHeadersOptions.Value.ForwardedHeaders.HasFlag(ForwardedHeaders.XForwardedProto) &&
            request.Headers.TryGetValue("X-Forwarded-Proto", out var forwardedProto))
        {
            protocol = forwardedProto.ToString();
        }

        if (_forwardedHeadersOptions.Value.ForwardedHeaders.HasFlag(ForwardedHeaders.XForwardedHost) &&
            request.Headers.TryGetValue("X-Forwarded-Host", out var forwardedHost))
        {
            host = forwardedHost.ToString();
        }

        var scheme = $"{protocol}://{host}{request.PathBase}";

        // Replaces any existing servers instead of appending to them.
        document.Servers = [new Microsoft.OpenApi.OpenApiServer { Url = scheme }];
        return Task.CompletedTask;
    }
}
