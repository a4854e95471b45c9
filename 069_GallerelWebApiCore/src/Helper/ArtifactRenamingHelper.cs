/*
 * Looks up the renamed label for a search field or for a repository item.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.WebAPICore.Helper
{
    internal static class ArtifactRenamingHelper
    {
        internal static string ArtifactRenaming_SearchField(SearchField searchField, List<SearchField> artifactRenamingSearchFields)
        {
            // Matching is by SearchFieldId and the first match is used. No match returns null,
            // whereas the repository variant returns string.Empty for a null item.
            var artifactRenamingSearchField = artifactRenamingSearchFields.Where(arsf => arsf.SearchFieldId == searchField.SearchFieldId).FirstOrDefault();

            if (artifactRenamingSearchField != null)
            {
                return artifactRenamingSearchField.ArtifactRenaming;
            }

            return null;
        }

        internal static string ArtifactRenaming_Repository(IRepositoryItem repositoryItem)
        {
            return repositoryItem != null ? repositoryItem.ArtifactRenaming : string.Empty;
        }
    }
}
