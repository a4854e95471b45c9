using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using ModelContextProtocol.Server;

namespace Gallerel.Core.McpServer.Authorization;

/// <summary>
/// Security metadata for one MCP tool: the authorization policies its
/// <see cref="Microsoft.AspNetCore.Authorization.AuthorizeAttribute"/> names
/// and the scopes those policies require.
/// </summary>
public sealed record ToolScopeRequirement(
    IReadOnlyList<string> Policies,
    IReadOnlyList<string> Scopes);

/// <summary>
/// Computed catalog of per-tool security requirements, derived from the
/// <c>[Authorize]</c> metadata declared on the tool methods.
/// </summary>
public sealed class ToolScopeCatalog
{
    private readonly Dictionary<string, ToolScopeRequirement> _byTool =
        new(StringComparer.Ordinal);

    public ToolScopeCatalog(
        IEnumerable<McpServerTool> tools,
        IOptions<AuthorizationOptions> authorization)
    {
        foreach (var tool in tools)
        {
            var toolName = tool.ProtocolTool.Name;
            // Only named policies count; Authorize attributes without a policy contribute nothing,
            // and duplicate names collapse.
            var policies = tool.Metadata
                .OfType<Microsoft.AspNetCore.Authorization.IAuthorizeData>()
                .Select(a => a.Policy)
                .OfType<string>()
                .Distinct(StringComparer.Ordinal)
                .ToList();

            var scopes = new List<string>();
            foreach (var policyName in policies)
            {
                // An unknown policy name fails construction, so a misnamed policy surfaces when
                // the catalog is built instead of at call time.
                var policy = authorization.Value.GetPolicy(policyName)
                    ?? throw new InvalidOperationException(
                        $"MCP tool '{toolName}' names the unknown authorization policy '{policyName}'.");

                // Only ScopeRequirement entries add scopes; other requirement types in the policy
                // are ignored.
                scopes.AddRange(policy.Requirements
                    .OfType<ScopeRequirement>()
                    .Select(r => r.Scope));
            }

            // If two tools share a protocol name, the later one overwrites the earlier entry, and
            // Count reflects distinct names.
            _byTool[toolName] = new ToolScopeRequirement(
                Policies: policies,
                Scopes: scopes.Distinct(StringComparer.Ordinal).ToList());
        }
    }

    /// <summary>
    /// Number of tools catalogued.
    /// </summary>
    public int Count => _byTool.Count;

    /// <summary>
    /// Lookup is ordinal and case-sensitive on the protocol tool name.
    /// </summary>
    public bool TryGet(string toolName, [NotNullWhen(true)] out ToolScopeRequirement? requirement) =>
        _byTool.TryGetValue(toolName, out requirement);
}
