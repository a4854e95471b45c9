namespace Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

using System.Collections.Generic;

using Gallerel.Libraries.Core.BizTalk.Articles;

/// <summary>
/// Selects one integration from a state snapshot. An integration is explicitly configured by its route ids.
/// </summary>
public sealed class BizTalkIntegrationSelection
{
  /// <summary>
  /// Gets or sets the title used for the document.
  /// </summary>
  public string Title { get; set; }

  /// <summary>
  /// Gets or sets the integration key (stable slug; keeps generated keys stable when routes change).
  /// </summary>
  public string IntegrationKey { get; set; }

  /// <summary>
  /// Gets or sets the route pattern overriding <see cref="IntegrationKey"/> when the route matched several integrations
  /// (the strictest route per message type decides which integration sees which types).
  /// </summary>
  public string IntegrationKeyPattern { get; set; }

  /// <summary>
  /// Gets the message type route ids arriving at the integration's receive ports.
  /// </summary>
  public List<string> RouteIds { get; } = new List<string>();
}
