/*
 * Looks up the ArtifactRenaming text for a search field or for a repository item.
 */
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.WebAPICore.Helper;

internal static class ArtifactRenamingHelper
{
    internal static string ArtifactRenaming_SearchField(SearchField searchField, List<SearchField> artifactRenamingSearchFields)
    {
        // The field is matched by SearchFieldId and the first match in the list wins. With no
        // match the method returns null, whereas a null repository item below yields an empty
        // string.
        SearchField artifactRenamingSearchField = artifactRenamingSearchFields.Where(arsf => arsf.SearchFieldId == searchField.SearchFieldId).FirstOrDefault();

        if (artifactRenamingSearchField != null)
        {
            return artifactRenamingSearchField.ArtifactRenaming;
        }

        return null;
    }

    internal static string ArtifactRenaming_Repository(IRepositoryItem repositoryItem)
    {
        if (repositoryItem != null)
        {
            return repositoryItem.ArtifactRenaming;
        }

        return string.Empty;
    }
}
