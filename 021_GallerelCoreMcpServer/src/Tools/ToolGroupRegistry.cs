/*
 * Validates at construction that every tool names a known group and that wire names are unique,
 * and builds a name-to-group index. EnsureStamped later writes each group's id, title and order
 * into the tool's protocol metadata, once. ToolListFilter reads the same index through TryGetGroup
 * to order the advertised list. Construction throws rather than logging, so a misdeclared tool
 * stops startup.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;
using ModelContextProtocol;
using ModelContextProtocol.Server;

namespace Gallerel.Core.McpServer.Tools;

/// <summary>Maps every <see cref="McpServerTool"/> to the <see cref="ToolGroup"/> its declaring class
/// named with <see cref="McpToolGroupAttribute"/>, and stamps that group onto the advertised tool.</summary>
/// <remarks>
/// <para>Grouping is declared once, on the class that owns the tools, so that adding a tool to a
/// class can never silently miss it. A tool class that names no group is a startup failure, for the
/// same reason.</para>
/// <para>The registry owns no annotation data of its own. It reads what each tool already declares
/// and writes the group into the <c>_meta</c> of the tool's <see cref="McpServerTool.ProtocolTool"/>.</para>
/// </remarks>
public sealed class ToolGroupRegistry
{
    private readonly IReadOnlyList<McpServerTool> _tools;
    private readonly Dictionary<string, ToolGroup> _groupsByToolName = new(StringComparer.Ordinal);
    private readonly Lock _gate = new();
    private bool _stamped;

    /// <summary>Indexes every tool by its wire name and resolves the group its class declared.</summary>
    /// <exception cref="InvalidOperationException">A tool class declares no group, names one that is not a
    /// <see cref="ToolGroups"/> constant, or two tools share a wire name.</exception>
    public ToolGroupRegistry(IEnumerable<McpServerTool> tools)
    {
        // Materialised once so EnsureStamped walks the same tools the index was built from, even
        // if the source is a lazy sequence.
        _tools = tools.ToList();

        foreach (var tool in _tools)
        {
            var name = tool.ProtocolTool.Name;
            // Only the first group marker counts. The checks run in order: missing marker, unknown
            // id, duplicate name. A duplicate is only caught at the second tool bearing the name.
            var attribute = tool.Metadata.OfType<McpToolGroupAttribute>().FirstOrDefault()
                ?? throw new InvalidOperationException(
                    $"MCP tool '{name}' has no [McpToolGroup] attribute on its declaring class. " +
                    "Every tool class must name its group.");

            if (!ToolGroups.TryGet(attribute.GroupId, out var group))
                throw new InvalidOperationException(
                    $"MCP tool '{name}' names the unknown tool group '{attribute.GroupId}'. " +
                    "Use a constant from ToolGroups.");

            if (!_groupsByToolName.TryAdd(name, group))
                throw new InvalidOperationException(
                    $"Two MCP tools share the wire name '{name}'.");
        }
    }

    /// <summary>Read-only tool name to group.</summary>
    public IReadOnlyDictionary<string, ToolGroup> GroupsByToolName => _groupsByToolName;

    /// <summary>Resolves the group a tool was declared in, by its wire name.</summary>
    public bool TryGetGroup(string toolName, out ToolGroup group) =>
        _groupsByToolName.TryGetValue(toolName, out group!);

    /// <summary>Advertises the group on every tool's <c>_meta</c>, under
    /// <see cref="ToolGroups.MetaKey">com.gallerel/group</see>.</summary>
    /// <remarks>Idempotent: the first call stamps, later calls are a no-op.</remarks>
    public void EnsureStamped()
    {
        // The lock and flag make concurrent first calls stamp once. The flag is set only after
        // every tool has been written.
        lock (_gate)
        {
            if (_stamped) return;

            foreach (var tool in _tools)
            {
                // The constructor indexed every tool's name, so this lookup finds an entry for
                // each tool in _tools.
                var group = _groupsByToolName[tool.ProtocolTool.Name];
                // A tool without metadata gets a fresh object. Existing entries are kept and only
                // the group key is replaced.
                var meta = tool.ProtocolTool.Meta ??= new JsonObject();
                meta[ToolGroups.MetaKey] = new JsonObject
                {
                    ["id"] = group.Id,
                    ["title"] = group.Title,
                    ["order"] = group.Order,
                };
            }

            _stamped = true;
        }
    }
}
