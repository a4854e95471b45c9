namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>Selects the narrative mode for the C4 dynamic diagram.</summary>
public enum BizTalkDynamicDiagramMode
{
    /// <summary>Default: ordered container flow narrative only, no runtime KPI data.</summary>
    HappyPathSummary,

    /// <summary>Narrative enriched with observed runtime signals.</summary>
    ObservedRuntimeHotspots
}
