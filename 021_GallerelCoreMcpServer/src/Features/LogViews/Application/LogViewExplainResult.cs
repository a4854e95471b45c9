namespace Gallerel.Core.McpServer.Features.LogViews.Application;

/// <summary>
/// Combined structural + computed-activity view of a Log View: the resolved definition (members, buckets, agent
/// sources) plus a per-endpoint × message-type matrix of what actually flowed in the recent window. The default
/// "read this view" answer.
/// </summary>
public record LogViewExplainResult(
    LogViewExplainResult.LogViewInfo LogView,
    IReadOnlyList<LogViewExplainResult.IntegrationInfo> Integrations,
    IReadOnlyList<LogViewExplainResult.SystemInfo> Systems,
    IReadOnlyList<LogViewExplainResult.ServiceInfo> Services,
    IReadOnlyList<LogViewExplainResult.EndPointInfo> EndPoints,
    IReadOnlyList<LogViewExplainResult.MessageTypeInfo> MessageTypes,
    IReadOnlyList<LogViewExplainResult.LogAgentSourceInfo> LogAgentSources,
    IReadOnlyList<LogViewExplainResult.LogActivityInfo> LogActivity)
{
    /// <summary>
    /// A single Log View's identity and summary flags.
    /// </summary>
    public record LogViewInfo(
        int Id,
        string Name,
        string Description,
        bool IsActive,
        DateTime CreatedUtc);

    /// <summary>An Integration member: a folder used to organize artifacts.</summary>
    public record IntegrationInfo(int Id, string Name, string Description);

    /// <summary>A System member: an IT system in the integration landscape, used for logical grouping.</summary>
    public record SystemInfo(int Id, string Name, string Description);

    /// <summary>A Service member: the transport-independent service layer.</summary>
    public record ServiceInfo(int Id, string Name, int Direction, string SystemName);

    /// <summary>An Endpoint member: the actual transport-specific processing using adapters.</summary>
    public record EndPointInfo(int Id, string Name, string Uri, string TypeName, int Direction);

    /// <summary>A MessageType codename-bucket member.</summary>
    public record MessageTypeInfo(int Id, string Name, int? DaysToKeepEvents);

    /// <summary>
    /// A LogAgentSource filter member.
    /// </summary>
    public record LogAgentSourceInfo(int Id, string Name);

    /// <summary>
    /// One row of the activity matrix: endpoint × message-type with the event count and seen-window for the
    /// recent activity window.
    /// </summary>
    public record LogActivityInfo(
        string EndPointName,
        string MessageTypeName,
        long EventCount,
        DateTime? FirstSeen,
        DateTime? LastSeen);
}
