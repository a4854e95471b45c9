/*
 * Builds a function that asks the article manager which of the given article ids are hidden under
 * the link visibility. It returns null when either dependency is missing, so callers can tell when
 * no link rule applies.
 */
using Gallerel.Libraries.Core;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebAPICore.Helpers
{
    /// <summary>
    /// Supplies the article visibility rule to the log and C4 managers.
    /// </summary>
    public static class HiddenArticles
    {
        /// <summary>
        /// Articles hidden because of how the reader gets to them, given the articles reachable
        /// through a log view, an alert source or a snapshot reference. Null when there is no
        /// article manager or no link access to apply the rule with.
        /// </summary>
        public static Func<IEnumerable<int>, ISet<int>>? ByLinks(ArticleManager articleManager, IArticleLinkReadAccess? linkAccess)
        {
            if (articleManager is null || linkAccess is null)
            {
                return null;
            }

            // Visibility() sits inside the lambda, so it is read again each time the function runs
            // rather than once when it is built.
            return ids => articleManager.GetHiddenByLinks(ids, linkAccess.Visibility());
        }
    }
}
