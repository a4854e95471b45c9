namespace Gallerel.Core.McpServer.Tools;

/// <summary>
/// The ordered catalogue of curated tool groups - one coherent slice of
/// Gallerel each. Ids are stable kebab-case machine values; ordering is an
/// explicit field, never inferred from declaration order or the id itself.
/// </summary>
public static class ToolGroups
{
    /// <summary>The <c>Tool.Meta</c> key the group tag is stamped under.</summary>
    public const string MetaKey = "com.gallerel/group";

    /// <summary>The <c>Tool.Meta</c> key for a tool's required tools.</summary>
    public const string RequiredToolsMetaKey = "com.gallerel/requiredTools";

    // -- The curated groups -------------------------------------------------
    public const string Health = "health";
    /// <summary>
    /// Order values are the sort key the tool list uses; they must stay unique here or two groups
    /// interleave by tool name.
    /// </summary>
    public const string MonitorAgents = "monitor-agents";
    public const string MonitorViews = "monitor-views";
    public const string Integrations = "integrations";
    public const string LogViews = "log-views";
    public const string Repository = "repository";
    public const string Documentation = "documentation";
    public const string C4Diagrams = "c4-diagrams";
    public const string BizTalk = "biztalk";

    // -- The ordered catalogue ----------------------------------------------
    public static readonly IReadOnlyList<ToolGroup> All =
    [
        new(Health, "Health", 1),
        new(MonitorAgents, "Monitor Agents", 2),
        new(MonitorViews, "Monitor Views", 3),
        new(Integrations, "Integrations", 4),
        new(LogViews, "Log Views", 5),
        new(Repository, "Repository", 6),
        new(Documentation, "Documentation", 7),
        new(C4Diagrams, "C4 Diagrams", 8),
        new(BizTalk, "BizTalk", 9),
    ];

    /// <summary>
    /// ToDictionary throws on a duplicate id, so a repeated constant fails at type initialisation
    /// rather than silently shadowing a group. Ordinal comparison means ids are case-sensitive.
    /// </summary>
    private static readonly Dictionary<string, ToolGroup> ById = All.ToDictionary(group => group.Id, StringComparer.Ordinal);

    /// <summary>Look up a catalogue entry by its id.</summary>
    public static bool TryGet(string id, out ToolGroup group) => ById.TryGetValue(id, out group!);
}
