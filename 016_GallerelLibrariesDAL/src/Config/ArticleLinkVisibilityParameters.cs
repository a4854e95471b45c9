using Dapper;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// Sends a caller's ArticleLinkVisibility to the procedures that trim linked entities. A null
/// visibility adds nothing, so nothing is trimmed.
/// </summary>
internal static class ArticleLinkVisibilityParameters
{
    internal static void AddArticleLinkVisibility(this DynamicParameters p, ArticleLinkVisibility? visibility)
    {
        if (visibility == null)
        {
            return;
        }

        p.Add("@linkRestricted", visibility.Restricted);
        p.AddIdTable(visibility.HiddenKinds, "hiddenLinkKinds");
        p.AddIntKeyValuePairTable(visibility.ReadableEntities, "readableLinkEntities");
    }
}
