using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Nodes;

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;

using ModelContextProtocol;
using ModelContextProtocol.Protocol;

using MsJsonRpcRequest = ModelContextProtocol.Protocol.JsonRpcRequest;

namespace Gallerel.Core.McpServer.Authorization;

/// <summary>
/// Challenges a call to a tool that the caller's token does not permit with <c>403 insufficient_scope</c>.
/// </summary>
/// <remarks>
/// The JSON-RPC body is read here and rewound, so the SDK transport still receives it when the call is let through.
/// </remarks>
public sealed class McpStepUpMiddleware
{
    // The `_meta` key that carries the protocol version inside the request body.
    private const string ProtocolVersionMeta = "io.modelcontextprotocol/protocolVersion";

    private readonly RequestDelegate _next;
    private readonly ToolScopeCatalog _catalog;
    private readonly ILogger<McpStepUpMiddleware> _logger;
    private readonly string _scopePrefix;

    public McpStepUpMiddleware(
        RequestDelegate next,
        ToolScopeCatalog catalog,
        IConfiguration configuration,
        ILogger<McpStepUpMiddleware> logger)
    {
        _next = next;
        _catalog = catalog;
        _logger = logger;
        _scopePrefix = configuration["Authentication:ScopePrefix"];
    }

    public async Task InvokeAsync(HttpContext context, IAuthorizationService authorization)
    {
        if (!HttpMethods.IsPost(context.Request.Method)
            || context.GetEndpoint()?.Metadata.GetMetadata<McpOAuthEndpointMetadata>() is null
            || context.User.Identity?.IsAuthenticated != true
            || McpCallers.IsWebClient(context.Request))
        {
            await _next(context);
            return;
        }

        var request = await ReadRequestAsync(context);
        var tool = request is null ? null : ToolCallOf(context.Request, request);
        var missing = tool is null ? null : await DeniedScopesAsync(context.User, authorization, tool);

        if (request is null || tool is null || missing is null)
        {
            // Not a tool call, nothing this host gates, or JSON the SDK transport can answer; let the SDK produce its own response.
            await _next(context);
            return;
        }

        await WriteInsufficientScopeAsync(context, request, tool, missing);
    }

    /// <summary>
    /// Reads the JSON-RPC body and rewinds the stream so the SDK transport still receives it.
    /// </summary>
    private static async Task<MsJsonRpcRequest?> ReadRequestAsync(HttpContext context)
    {
        context.Request.EnableBuffering();
        try
        {
            var message = await JsonSerializer.DeserializeAsync<JsonRpcMessage>(
                context.Request.Body,
                McpJsonUtilities.DefaultOptions,
                context.RequestAborted);

            return message as MsJsonRpcRequest;
        }
        catch (JsonException)
        {
            // Malformed or batched: leave it for the transport, which owns the error response for it.
            return null;
        }
        finally
        {
            context.Request.Body.Position = 0;
        }
    }

    /// <summary>
    /// The tool the request carries, or <see langword="null"/> when this host has nothing to gate.
    /// </summary>
    private static string? ToolCallOf(HttpRequest http, MsJsonRpcRequest request)
    {
        if (request.Method is not RequestMethods.ToolsCall)
        {
            return null;
        }

        if (request.Params is not JsonObject parameters ||
            parameters["name"] is not JsonValue nameValue ||
            !nameValue.TryGetValue<string>(out var name))
        {
            return null;
        }

        // A missing or non-object `_meta` yields null.
        var meta = parameters["_meta"] as JsonObject;

        var headerVersion = http.Headers["MCP-Protocol-Version"].ToString();

        // The protocol version may be carried both as the HTTP header and inside `_meta`.
        string? bodyVersion = meta?[ProtocolVersionMeta] is JsonValue versionValue && versionValue.TryGetValue<string>(out var version)
            ? version
            : null;

        // A version on either side makes this the per-request envelope, where both are required and must agree.
        if (bodyVersion is not null || IsPerRequestEnvelopeVersion(headerVersion))
        {
            if (!string.Equals(headerVersion, bodyVersion, StringComparison.Ordinal) ||
                !Matches(http.Headers["Mcp-Method"], request.Method) ||
                !Matches(http.Headers["Mcp-Name"], name))
            {
                return null;
            }
        }
        else if (Disagrees(http.Headers["Mcp-Method"], request.Method) || Disagrees(http.Headers["Mcp-Name"], name))
        {
            // For a legacy client an explicit disagreement is wrong and an absent header is just the older contract.
            return null;
        }

        return name;
    }

    /// <summary>
    /// Whether <paramref name="headerVersion"/> is the per-request envelope, and so requires the header on every request.
    /// </summary>
    private static bool IsPerRequestEnvelopeVersion(string headerVersion) =>
        headerVersion.Length > 0 &&
        string.CompareOrdinal(headerVersion, "2026-07-28") >= 0;

    /// <summary>Whether a single-valued <paramref name="header"/> exactly matches the body value.</summary>
    private static bool Matches(StringValues header, string bodyValue) =>
        header.Count == 1 && string.Equals(header.ToString(), bodyValue, StringComparison.Ordinal);

    /// <summary>Whether a present header carries a value other than <paramref name="bodyValue"/>.</summary>
    private static bool Disagrees(StringValues header, string bodyValue) =>
        header.Count > 0 && !string.Equals(header.ToString(), bodyValue, StringComparison.Ordinal);

    /// <summary>
    /// <see langword="null"/> when the caller holds the tool's scopes, or when the tool is not one this host gates per scope.
    /// </summary>
    private async Task<IReadOnlyList<string>?> DeniedScopesAsync(ClaimsPrincipal user, IAuthorizationService authorization, string tool)
    {
        if (!_catalog.TryGet(tool, out var requirement) || requirement.Scopes.Count == 0)
        {
            return null;
        }

        foreach (var policy in requirement.Policies)
        {
            var result = await authorization.AuthorizeAsync(user, resource: null, policy);
            if (!result.Succeeded)
            {
                return requirement.Scopes;
            }
        }

        return null;
    }

    private async Task WriteInsufficientScopeAsync(HttpContext context, MsJsonRpcRequest request, string tool, IReadOnlyList<string> scopes)
    {
        // Ask the MCP authentication handler for its challenge rather than composing one.
        await context.ChallengeAsync("McpAuth");

        // Take the first Bearer challenge as the base to extend.
        var baseChallenge = context.Response.Headers.WWWAuthenticate.FirstOrDefault(v => v?.StartsWith("Bearer", StringComparison.Ordinal) == true) ?? "Bearer";

        // Qualify the scopes with the configured prefix.
        var scopeAlternatives = OAuthScopes.Qualify(scopes, _scopePrefix);

        var description = $"The tool '{tool}' needs the scope {string.Join(" and ", scopeAlternatives)}.";

        context.Response.StatusCode = StatusCodes.Status403Forbidden;
        context.Response.Headers.WWWAuthenticate = BearerChallenge.InsufficientScope(baseChallenge, scopeAlternatives, description);
        context.Response.ContentType = "application/json";

        _logger.LogDebug("Step-up: {Tool} needs {Scopes}", tool, string.Join(' ', scopes));

        await JsonSerializer.SerializeAsync<JsonRpcMessage>(
            context.Response.Body,
            new JsonRpcError
            {
                Id = request.Id,
                Error = new JsonRpcErrorDetail { Code = (int)McpErrorCode.InvalidRequest, Message = description },
            },
            McpJsonUtilities.DefaultOptions,
            context.RequestAborted);
    }
}
