using System.Linq;
using Markdig;
using Markdig.Extensions.Tables;
using Markdig.Syntax;
using Microsoft.Extensions.Caching.Memory;
using ModelContextProtocol.Client;

namespace Gallerel.WebClientCore.Services.Mcp
{
    /// <summary>A detected MCP tool with the catalog's group tag (the doc's ``com.gallerel/group``).</summary>
    public sealed record ListedTool(string Name, string Description, ToolGroupInfo Group);

    /// <summary>Merge validation of a user's tool selection under the provider's tool cap (doc ``SelectForPrompt``).</summary>
    public sealed record ToolSelectionResult(IReadOnlyList<string> Selected, IReadOnlyList<string> Ignored, string Error);

    public static class ToolSelection
    {
        public const string MetaKey = "com.gallerel/group";
        public const string RequiredToolsMetaKey = "com.gallerel/requiredTools";

        // Default-on collections (doc tool-permission matrix item 2): navigation seed catalogs.
        public static readonly IReadOnlyList<string> DefaultGroupIds =
            new[] { "health", "monitor-agents", "monitor-views", "integrations", "log-views", "repository", "documentation" };

        /// <summary>Locked-default set for the Select field's preselection: tools whose tag is a default-on collection.</summary>
        public static IReadOnlyList<string> DefaultNames(IReadOnlyList<ListedTool> listed) =>
            listed.Where(t => t.Group != null && DefaultGroupIds.Contains(t.Group.Id))
                  .Select(t => t.Name).ToList();

        /// <summary>Union of the selected group tags' tools plus the always-on required set.</summary>
        public static ToolSelectionResult SelectForPrompt(IReadOnlyList<ListedTool> listed,
            IReadOnlyList<string> selectedNames, IReadOnlyList<string> requiredTools, int maxTools)
        {
            var names = selectedNames ?? (IReadOnlyList<string>)DefaultNames(listed);
            var combined = names.Concat(requiredTools).ToArray();
            return Select(listed, combined, maxTools);
        }

        /// <summary>Partition requested names against detected (ignored, error) and enforce the cap (doc ``Select``).</summary>
        public static ToolSelectionResult Select(IReadOnlyList<ListedTool> listed, IReadOnlyList<string> selectedNames, int maxTools)
        {
            List<string> selected;
            var ignored = new List<string>();
            if (selectedNames == null)
            {
                selected = DefaultNames(listed).ToList(); // locked default
            }
            else
            {
                var available = listed.Select(t => t.Name).ToHashSet(StringComparer.Ordinal);
                selected = new List<string>();
                foreach (var n in selectedNames.Distinct(StringComparer.Ordinal))
                {
                    if (available.Contains(n)) selected.Add(n);
                    else ignored.Add(n);
                }
            }
            if (selected.Count > maxTools)
                return new ToolSelectionResult(Array.Empty<string>(), ignored,
                    $"{selected.Count} tools selected; this provider accepts at most {maxTools}. Untick a group.");
            return new ToolSelectionResult(selected, ignored, null);
        }
    }
}
