using System.Collections.Generic;
using System.Linq;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// A listed prompt: the protocol shape plus the required tools named in the prompt's meta
/// (<c>com.gallerel/requiredTools</c>).
/// </summary>
public sealed record ListedPrompt(
    string Name,
    string Title,
    string Description,
    IReadOnlyList<ListedPromptArgument> Arguments,
    IReadOnlyList<string> RequiredTools)
{
    /// <summary>
    /// Title falls back to Name and Description to an empty string, so a listed prompt never
    /// carries null text; an argument counts as required only when the protocol says true, not when
    /// it is absent.
    /// </summary>
    public static ListedPrompt From(McpClientPrompt prompt) => new(
        prompt.Name,
        prompt.Title ?? prompt.Name,
        prompt.Description ?? string.Empty,
        (prompt.ProtocolPrompt.Arguments ?? [])
            .Select(a => new ListedPromptArgument(a.Name, a.Description ?? string.Empty, a.Required == true))
            .ToList(),
        RequiredToolsFrom(prompt.ProtocolPrompt.Meta));

    /// <summary>
    /// Reads <c>com.gallerel/requiredTools</c> from a prompt's meta. Any non-string element
    /// makes the metadata malformed, and an empty list is returned rather than a partial one.
    /// </summary>
    public static IReadOnlyList<string> RequiredToolsFrom(System.Text.Json.Nodes.JsonObject? meta)
    {
        // A missing meta, a missing key or a value that is not an array all mean the prompt
        // requires no tools.
        if (meta?["com.gallerel/requiredTools"] is not System.Text.Json.Nodes.JsonArray tools)
        {
            return [];
        }

        var names = new List<string>();
        foreach (var tool in tools)
        {
            // A number or nested object in the array rejects the whole list, so a caller never
            // sees a partial set of requirements.
            if (tool is not System.Text.Json.Nodes.JsonValue value || !value.TryGetValue<string>(out var name))
            {
                return [];
            }

            names.Add(name);
        }

        return names;
    }
}
