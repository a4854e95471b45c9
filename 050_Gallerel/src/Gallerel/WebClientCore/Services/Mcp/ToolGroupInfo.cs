using System;
using System.Text.Json.Nodes;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>A tool's group from <c>_meta["com.gallerel/group"]</c>.</summary>
public sealed record ToolGroupInfo(string Id, string Title, int Order)
{
    /// <summary>
    /// Reads the tool group out of a tool's <c>_meta</c>; <c>null</c> for an ungrouped tool
    /// or unusable metadata.
    /// </summary>
    public static ToolGroupInfo? FromMeta(JsonObject? meta)
    {
        if (meta?["com.gallerel/group"] is not JsonObject group)
        {
            return null;
        }

        try
        {
            // GetValue throws when the node holds another JSON type, such as an id given as a
            // number; the catch below turns that into an ungrouped tool.
            var id = group["id"]?.GetValue<string>();
            var title = group["title"]?.GetValue<string>();
            var order = group["order"]?.GetValue<int>();
            // All three fields are needed; a group lacking any of them is treated as no group
            // rather than filled with defaults.
            return id is not null && title is not null && order is not null
                ? new ToolGroupInfo(id, title, order.Value)
                : null;
        }
        catch (Exception ex) when (ex is InvalidOperationException or FormatException)
        {
            return null;
        }
    }
}
