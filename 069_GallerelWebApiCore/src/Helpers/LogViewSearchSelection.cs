/*
 * Picks the view ids a search loads. A non-administrator starts from their distinct owned views
 * and, when picks apply, keeps only the picks they own. An administrator starts from nothing and
 * takes the picks as given. The returned Dimension records whether the ids are limited to owned
 * views and whether the Show menu supplied them, and IsValid uses these to reject a limited search
 * with nothing left to search.
 */
namespace Gallerel.WebAPICore.Helpers
{
    /// <summary>
    /// Decides which of the caller's log views a Search POST loads. The views the caller chose
    /// with the Show menu take precedence over the caller's own saved views.
    /// </summary>
    public static class LogViewSearchSelection
    {
        /// <returns>For an administrator <see cref="Dimension.Ids"/> is what was picked, and
        /// <see cref="Dimension.Restricted"/> is false, because an administrator has no restrictions. For
        /// any other caller <paramref name="viewIds"/> is the views the caller owns on the server and
        /// every pick outside of it is ignored, so the caller cannot ask for a view it does not own.</returns>
        public static Dimension Select(bool isAdminView, IEnumerable<int> viewIds, bool show, bool load, IEnumerable<int>? requestedIds)
        {
            // For an administrator viewIds is ignored, so without picks the administrator gets an
            // empty list.
            var own = isAdminView ? new List<int>() : viewIds.Distinct().ToList();
            // A non-administrator who owns no views gets an empty list with Restricted and
            // Selected both false before any pick is looked at.
            if (!isAdminView && own.Count == 0)
            {
                return new Dimension(new List<int>(), false);
            }

            var ids = own;
            var selected = false;

            // Picks apply only when Show is set, Load is not, and picks were sent. Otherwise the
            // starting list is used with Selected false.
            if (show && !load && requestedIds is not null)
            {
                var chosen = requestedIds.Distinct().ToList();
                // With owned views 1, 2, 3 and picks 3, 9, a non-administrator gets [3] in owned
                // order with Selected true. Empty picks give an empty list, and since Restricted
                // is true, IsValid is false.
                ids = isAdminView ? chosen : own.Where(chosen.Contains).ToList();
                selected = chosen.Count > 0;
            }

            // Restricted is true exactly when the caller is not an administrator.
            return new Dimension(ids, !isAdminView, selected);
        }

        /// <param name="Ids">The view ids to load. May be empty.</param>
        /// <param name="Restricted">True when <paramref name="Ids"/> is limited to the views the
        /// caller owns, which holds for every caller that is not an administrator.</param>
        /// <param name="Selected">True when the caller chose at least one view with the Show menu
        /// this time, and false when the views come from what the caller owns.</param>
        public readonly record struct Dimension(List<int> Ids, bool Restricted, bool Selected = false)
        {
            /// <summary>False when the search is restricted and no view is left to search.</summary>
            public bool IsValid => !Restricted || Ids.Count > 0;
        }
    }
}
