/*
 * Decides whether the caller meets a ScopeRequirement. An authenticated tools/list request that
 * does not come from a web client succeeds without any scope check. Every other request passes
 * only if the space-separated scope claim contains the required scope.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace Gallerel.Core.McpServer.Authorization;

/// <summary>
/// Authorizes when the access token carries the required scope.
/// For authenticated callers that are not web clients, always authorizes
/// <see cref="ListToolsRequestParams"/> requests.
/// </summary>
public sealed class ScopeAuthorizationHandler : AuthorizationHandler<ScopeRequirement>
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ILogger<ScopeAuthorizationHandler> _logger;

    public ScopeAuthorizationHandler(
        IHttpContextAccessor httpContextAccessor,
        ILogger<ScopeAuthorizationHandler> logger)
    {
        _httpContextAccessor = httpContextAccessor;
        _logger = logger;
    }

    protected override Task HandleRequirementAsync(
        AuthorizationHandlerContext context,
        ScopeRequirement requirement)
    {
        // For authenticated callers that are not web clients: always authorize tools/list.
        if (context.Resource is ModelContextProtocol.Server.RequestContext<ListToolsRequestParams>
            && context.User.Identity?.IsAuthenticated == true)
        {
            // The HTTP context is used only to classify the caller; if it is null, or the caller
            // is a web client, control falls through to the normal scope check.
            var httpContext = _httpContextAccessor.HttpContext;
            if (httpContext != null && !McpCallers.IsWebClient(httpContext.Request))
            {
                context.Succeed(requirement);
                return Task.CompletedTask;
            }
        }

        // "scp" wins when present; "scope" is read only if "scp" is missing.
        var scopeClaim = context.User.FindFirst("scp")?.Value
                         ?? context.User.FindFirst("scope")?.Value;

        if (!string.IsNullOrWhiteSpace(scopeClaim))
        {
            var scopes = scopeClaim.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Matching is exact and case-sensitive: the claim "read write" satisfies "write" but
            // not "Write".
            if (scopes.Contains(requirement.Scope, StringComparer.Ordinal))
            {
                context.Succeed(requirement);
                return Task.CompletedTask;
            }
        }

        _logger.LogDebug(
            "Scope '{RequiredScope}' not found in token. Available: {Scopes}",
            requirement.Scope,
            scopeClaim ?? "(none)");

        // Fail is never called, so the requirement stays unmet and another handler can still
        // satisfy it.
        return Task.CompletedTask;
    }
}
