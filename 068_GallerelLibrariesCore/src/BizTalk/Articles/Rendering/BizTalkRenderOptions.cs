/*
 * Holds the switches that decide what BizTalk markdown discloses. A new instance, like Default,
 * includes stages and configuration, shows orchestration design as ODX only, does not follow
 * loopbacks and caps diagrams at 60 nodes.
 */
namespace Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

using System.Security.Cryptography;

using Gallerel.Libraries.Core.BizTalk.Articles;

/// <summary>
/// Options controlling which details BizTalk markdown documents disclose.
/// </summary>
public sealed class BizTalkRenderOptions
{
  /// <summary>
  /// OrchestrationDesign is a plain string, so these constants are the only values this class
  /// names; Odx is the default.
  /// </summary>
  public const string OrchestrationDesignNone = "None";
  public const string OrchestrationDesignOdx = "Odx";
  public const string OrchestrationDesignOdxAndImage = "OdxAndImage";

  /// <summary>
  /// This is one shared instance with public setters. Changing a property on Default changes it for
  /// every caller that reads Default.
  /// </summary>
  public static readonly BizTalkRenderOptions Default = new BizTalkRenderOptions();

  /// <summary>
  /// Gets or sets a value indicating whether pipeline stage lists are disclosed (some organizations hide processing steps).
  /// </summary>
  public bool IncludePipelineStages { get; set; } = true;

  /// <summary>
  /// Gets or sets a value indicating whether binding configuration is disclosed. Sensitive values found in configuration
  /// are disclosed as-is and recorded in the document's sensitive scope; masking is refused (dual publication).
  /// </summary>
  public bool IncludeConfiguration { get; set; } = true;

  /// <summary>
  /// Gets or sets a value indicating how orchestration shapes are disclosed: none, as ODX XML, or as ODX plus an image.
  /// </summary>
  public string OrchestrationDesign { get; set; } = OrchestrationDesignOdx;

  /// <summary>
  /// Gets or sets a value indicating whether transport paths continue through an endpoint application back into a transport
  /// (BizTalk acting as service bus). When disabled, the diagram ends at the first transport-to-transport handoff.
  /// </summary>
  public bool FollowTransportLoopbacks { get; set; }

  /// <summary>
  /// Gets or sets the guard against blowing up markdown diagrams.
  /// </summary>
  public int MaxDiagramNodes { get; set; } = 60;
}
