/*
 * Defines the fixed set of tool groups. It holds the string ids used with the group marker, the
 * catalogue list that gives each group its title and order, and the id lookup that
 * ToolGroupRegistry uses.
 */
namespace Gallerel.Core.McpServer.Tools;

/// <summary>One client-side tool group: its stable <see cref="Id"/> and display <see cref="Title"/>.</summary>
public sealed record ToolGroup(string Id, string Title, int Order);

/// <summary>The closed vocabulary for declaring which tool group a tool class belongs to.</summary>
/// <remarks>
/// Use the <c>const</c> fields below with <see cref="McpToolGroupAttribute"/>; <see cref="ToolGroupRegistry"/>
/// rejects any other value at startup.
/// </remarks>
public static class ToolGroups
{
    /// <summary>The <c>_meta</c> key the stamp writes.</summary>
    public const string MetaKey = "com.gallerel/group";

    /// <summary>The <c>_meta</c> key for a tool's list of required tool wire names.</summary>
    public const string RequiredToolsMetaKey = "com.gallerel/requiredTools";

    /// <summary>
    /// A constant is accepted only if a matching entry exists in All; adding one here without
    /// listing it makes the registry reject every tool that uses it. The Order numbers in All are
    /// written by hand and must track list position.
    /// </summary>
    public const string Health = "health";
    public const string MonitorAgents = "monitor-agents";
    public const string MonitorViews = "monitor-views";
    public const string Integrations = "integrations";
    public const string LogViews = "log-views";
    public const string Repository = "repository";
    public const string Documentation = "documentation";
    public const string C4Diagrams = "c4-diagrams";
    public const string BizTalk = "biztalk";

    /// <summary>The groups in catalogue order; <see cref="Order"/> follows this position.</summary>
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
    /// Must stay below All: static initialisers run in text order, and All would still be null here
    /// otherwise. A repeated id in All throws when the type initialises.
    /// </summary>
    private static readonly Dictionary<string, ToolGroup> ById = All.ToDictionary(group => group.Id, StringComparer.Ordinal);

    /// <summary>Resolves a group id to its <see cref="ToolGroup"/>.</summary>
    public static bool TryGet(string id, out ToolGroup group) => ById.TryGetValue(id, out group!);
}
