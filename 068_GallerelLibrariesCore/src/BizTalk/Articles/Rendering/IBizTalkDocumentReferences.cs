namespace Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

using System.Collections.Generic;

/// <summary>
/// Where other artifacts of the BizTalk Article set live. The publish of each Article assigns the id, the document folder
/// and the slug, so every link into the set is made here and takes shape at publish time. A link to an artifact outside
/// the set (an application profile Article, another Integration Article outside the run) is built where that artifact's
/// slug is known, not here.
/// </summary>
public interface IBizTalkDocumentReferences
{
    /// <summary>
    /// Slug of a building block Article of this set, by kind and artifact name.
    /// </summary>
    string BuildingBlockSlug(BizTalkBuildingBlockKind kind, string artifactName);

    /// <summary>
    /// Slug of the entry point Article of a receive port.
    /// </summary>
    string EntryPointArticleSlug(string receivePortName);

    /// <summary>
    /// The Integration Articles of this set that document the route, one pair per Article: its display name and its slug.
    /// Empty when no Article of the set documents the route.
    /// </summary>
    IReadOnlyList<KeyValuePair<string, string>> IntegrationArticlesForRoute(string routeId);
}
