/*
 * Reorders the tool list returned to clients by group and then by name, and marks it cacheable for
 * an hour with a user cache scope.
 */
namespace Gallerel.Core.McpServer.Tools;

using ModelContextProtocol.Protocol;

/// <summary>Shapes an advertised tool list: stable per-group ordering and the cache hints.</summary>
/// <remarks>
/// The catalogue is static for the life of this server, so the result is safe to let a client cache.
/// </remarks>
public static class ToolListFilter
{
    /// <summary>How long a client may keep this catalogue.</summary>
    public static readonly TimeSpan ListTimeToLive = TimeSpan.FromHours(1);

    /// <summary>Sorts the tools by group order, then by name (a stable tiebreak inside a group), and
    /// stamps the result's cache hints. An unknown tool sorts last under <see cref="int.MaxValue"/>
    /// rather than throwing, so a new tool still reaches the list even before it has a group.</summary>
    public static ListToolsResult Shape(ListToolsResult result, ToolGroupRegistry registry)
    {
        // Example: a Health tool (order 1) comes before any Monitor Agents tool (order 2). Within
        // a group, ordinal comparison puts uppercase names before lowercase.
        result.Tools = result.Tools
            .OrderBy(tool => registry.TryGetGroup(tool.Name, out var group) ? group.Order : int.MaxValue)
            .ThenBy(tool => tool.Name, StringComparer.Ordinal)
            .ToList();

        result.TimeToLive = ListTimeToLive;
        result.CacheScope = CacheScope.User;

        return result;
    }
}
