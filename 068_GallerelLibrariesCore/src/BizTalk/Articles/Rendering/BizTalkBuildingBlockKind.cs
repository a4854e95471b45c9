namespace Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

/// <summary>
/// Kinds of BizTalk building block Articles.
/// </summary>
public enum BizTalkBuildingBlockKind
{
    /// <summary>A receive port.</summary>
    ReceivePort = 1,

    /// <summary>A send port.</summary>
    SendPort = 2,

    /// <summary>An orchestration.</summary>
    Orchestration = 3,

    /// <summary>A custom pipeline.</summary>
    Pipeline = 4,

    /// <summary>A map.</summary>
    Map = 5,
}
