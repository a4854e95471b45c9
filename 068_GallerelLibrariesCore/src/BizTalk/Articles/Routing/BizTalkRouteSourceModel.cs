namespace Gallerel.Libraries.Core.BizTalk.Articles.Routing;

/// <summary>
/// One source a message arrives through: a receive port in a BizTalk application.
/// </summary>
public sealed class BizTalkRouteSourceModel
{
    /// <summary>Name of the receive port.</summary>
    public string? ReceivePortName { get; set; }

    /// <summary>Name of the BizTalk application holding the receive port.</summary>
    public string? ApplicationName { get; set; }

    /// <summary>How the receive port is bound.</summary>
    public BizTalkRouteSourceKind Kind { get; set; }

    /// <summary>
    /// True when the application holding the receive port is known.
    /// </summary>
    public bool Exists => ApplicationName != null;
}
