namespace Gallerel.Libraries.Core.BizTalk.Articles.Routing;

/// <summary>
/// How a route source is linked to its receive port by the BizTalk configuration.
/// </summary>
public enum BizTalkRouteSourceKind
{
    /// <summary>The receive port is named by a subscription filter.</summary>
    Filter = 1,

    /// <summary>The receive port is bound directly to an orchestration logical port.</summary>
    Binding = 2,

    /// <summary>A receive port named by a subscription filter (same as Filter).</summary>
    ReceivePort = Filter
}

/// <summary>
/// The kind of artifact that a route reaches.
/// </summary>
public enum BizTalkRouteSubscriberKind
{
    /// <summary>A send port subscribing on a filter or receiving directly from an orchestration logical port.</summary>
    SendPort = 1,

    /// <summary>A send port group subscribing on a filter.</summary>
    SendPortGroup = 2,

    /// <summary>An orchestration subscribing on a filter.</summary>
    Orchestration = 3
}
