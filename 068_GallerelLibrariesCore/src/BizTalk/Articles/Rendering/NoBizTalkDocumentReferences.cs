/*
 * Reference resolver that resolves nothing: both slug lookups return null, and route lookups
 * return one shared empty list. Callers therefore get no targets and no articles to link.
 */
namespace Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

using System.Collections.Generic;

/// <summary>
/// Reference resolver without any generated articles; fragments render without links.
/// </summary>
public sealed class NoBizTalkDocumentReferences : IBizTalkDocumentReferences
{
  public static readonly NoBizTalkDocumentReferences Instance = new NoBizTalkDocumentReferences();

  private static readonly IReadOnlyList<KeyValuePair<string, string>> Empty = new List<KeyValuePair<string, string>>();

  public string BuildingBlockSlug(BizTalkBuildingBlockKind kind, string artifactName) => null;

  public string EntryPointArticleSlug(string receivePortName) => null;

  public IReadOnlyList<KeyValuePair<string, string>> IntegrationArticlesForRoute(string routeId) => Empty;
}
