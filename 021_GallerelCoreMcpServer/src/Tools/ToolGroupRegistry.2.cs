using System.Text.Json.Nodes;

using ModelContextProtocol.Server;

namespace Gallerel.Core.McpServer.Tools;

/// <summary>
/// The record of which group each authored tool belongs to, and the single
/// place that stamps it onto the wire. Group membership is read from the
/// <c>[McpToolGroup]</c> attribute in each <c>McpServerTool</c>'s metadata.
/// Resolved at construction; the wire stamp itself is applied lazily, once.
/// </summary>
public sealed class ToolGroupRegistry
{
    private readonly System.Collections.Generic.IReadOnlyList<McpServerTool> _tools;
    private readonly Dictionary<string, ToolGroup> _groupsByToolName = new Dictionary<string, ToolGroup>(StringComparer.Ordinal);
    private readonly Lock _gate = new Lock();
    private bool _stamped;

    /// <param name="tools">Every <see cref="McpServerTool"/> the server registered</param>
    public ToolGroupRegistry(IEnumerable<McpServerTool> tools)
    {
        // Materialised once so the constructor and the later stamp walk the same tools even if the
        // source enumerable is lazy.
        _tools = tools.ToList();

        foreach (McpServerTool tool in _tools)
        {
            string name = tool.ProtocolTool.Name;

            // The group travels in the same metadata bag as method-level knobs - only
            // the declaring class makes sense for a whole tool class.
            McpToolGroupAttribute attribute = tool.Metadata.OfType<McpToolGroupAttribute>().FirstOrDefault()
                ?? throw new InvalidOperationException($"MCP tool '{name}' has no [McpToolGroup] attribute on its declaring class. Every tool class must name its group.");

            // Only ids present in the catalogue are accepted, so a typo in an attribute stops the
            // server at startup instead of producing an untagged tool.
            if (!ToolGroups.TryGet(attribute.GroupId, out ToolGroup group))
            {
                throw new InvalidOperationException($"MCP tool '{name}' names the unknown tool group '{attribute.GroupId}'. Use a constant from ToolGroups.");
            }

            // Keyed by wire name, so a duplicate name would make the lookup ambiguous; reject it
            // at construction.
            if (!_groupsByToolName.TryAdd(name, group))
            {
                throw new InvalidOperationException($"Two MCP tools share the wire name '{name}'.");
            }
        }
    }

    /// <summary>Tool name → group.</summary>
    public IReadOnlyDictionary<string, ToolGroup> GroupsByToolName => _groupsByToolName;

    /// <summary>Look up the group a tool belongs to by its wire name.</summary>
    public bool TryGetGroup(string toolName, out ToolGroup group) => _groupsByToolName.TryGetValue(toolName, out group!);

    /// <summary>
    /// Writes the group tag onto every tool's <c>Tool.Meta</c>, exactly once.
    /// Resolution is eager - it proves at construction that every tool has a
    /// group - but the wire stamp is deferred until this is called.
    /// </summary>
    public void EnsureStamped()
    {
        using Lock.Scope _ = _gate.EnterScope();

        // The lock plus this flag make repeated or concurrent calls write the meta bag only once.
        if (_stamped) return;

        foreach (McpServerTool tool in _tools)
        {
            // Cannot miss: the constructor added every tool in _tools under this name or threw.
            ToolGroup group = _groupsByToolName[tool.ProtocolTool.Name];

            // A [McpServerTool(Meta = ...)] developer override may already have filled the field.
            JsonObject meta = tool.ProtocolTool.Meta ?? (tool.ProtocolTool.Meta = new JsonObject());

            // Overwrites only the group key; other keys an override put in the meta bag are left
            // in place.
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
