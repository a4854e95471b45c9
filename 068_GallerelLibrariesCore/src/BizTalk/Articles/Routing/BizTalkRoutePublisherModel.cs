using System.Collections.Generic;

namespace Gallerel.Libraries.Core.BizTalk.Articles.Routing;

/// <summary>
/// A publisher — a Send shape offered to the BizTalk message box — found in an orchestration
/// in a resolved assembly.
/// </summary>
public sealed class BizTalkRoutePublisherModel
{
    /// <summary>
    /// Full name of the orchestration declaring the shape.
    /// </summary>
    public string? OrchestrationFullName { get; set; }

    /// <summary>
    /// Name of the orchestration without its namespace.
    /// </summary>
    public string? OrchestrationName { get; set; }

    /// <summary>
    /// BizTalk application whose assembly holds the orchestration.
    /// </summary>
    public string? ApplicationName { get; set; }

    /// <summary>
    /// Send port the shape uses.
    /// </summary>
    public string? PortName { get; set; }

    /// <summary>
    /// Name of the Send shape.
    /// </summary>
    public string? ShapeName { get; set; }

    /// <summary>
    /// Whether this publisher certainly reaches the receive port.
    /// </summary>
    public bool IsCertain { get; set; }

    /// <summary>
    /// The properties the publisher was matched on.
    /// </summary>
    public List<string> MatchedProperties { get; } = [];
}
