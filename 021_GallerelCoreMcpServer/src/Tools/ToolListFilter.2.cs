using ModelContextProtocol.Protocol;

namespace Gallerel.Core.McpServer.Tools;

/// <summary>
/// Shapes an advertised tool list on the way out - a plain function from a
/// list result to its advertised form.
/// Stateless: the caller owns the result it built.
/// </summary>
public static class ToolListFilter
{
    /// <summary>How long the advertised tool catalogue is cacheable.</summary>
    public static readonly TimeSpan ListTimeToLive = TimeSpan.FromHours(1);

    /// <summary>
    /// Shape the result in place and return it: tools sorted by group then
    /// tool name, and a private-scope cache hint onto it.
    /// Returning the result lets the handler form hand it straight to the caller.
    /// </summary>
    public static ListToolsResult Shape(ListToolsResult result, ToolGroupRegistry registry)
    {
        // Tools the registry does not know sort after every group via int.MaxValue, then by name
        // like the rest. The ordinal tie-break keeps the order stable across calls.
        result.Tools = result.Tools
            .OrderBy(tool => registry.TryGetGroup(tool.Name, out ToolGroup group) ? group.Order : int.MaxValue)
            .ThenBy(tool => tool.Name, StringComparer.Ordinal)
            .ToList();

        // At most an hour, and only ever for the calling principal.
        result.TimeToLive = ListTimeToLive;
        // Private scope keeps a cached list tied to the caller, since authorization policies can
        // make lists differ per principal.
        result.CacheScope = CacheScope.Private;

        return result;
    }
}
