/*
 * Resolves the named log view ids on one of two paths. A non-administrator's own views are
 * filtered to the named ids without any lookup. An administrator's named ids are fetched one by
 * one, and missing or soft-deleted views are dropped unless deleted views are allowed. IsRequested
 * tells callers whether to take this path at all.
 */
namespace Gallerel.WebAPICore.Helpers
{
    /// <summary>
    /// Picks the log views to load for a refine request that names the log view items it needs,
    /// for example when a shared link opens a message that sits in a view that is not loaded.
    /// </summary>
    public static class LogViewItemIds
    {
        /// <summary>
        /// Whether views have been named at all.
        /// </summary>
        public static bool IsRequested(List<int>? ids) => ids is { Count: > 0 };

        /// <summary>
        /// Resolves the named views into the list to load.
        /// </summary>
        /// <param name="isAdminView">True when the caller carries the administrator claim. They may
        /// load any named view, which is fetched through <paramref name="getById"/>.</param>
        /// <param name="ids">The named log view item ids, duplicates allowed.</param>
        /// <param name="viewItems">The caller's own views. Only called for a non-administrator.</param>
        /// <param name="getById">Fetches a view by id. Only called for an administrator.</param>
        /// <param name="idOf">The id of a view, null when the view is not stored.</param>
        /// <param name="isDeleted">Whether a view is soft deleted.</param>
        /// <param name="includeDeleted">Whether soft deleted views may be loaded. Only applies to
        /// views fetched for an administrator.</param>
        public static List<T> Select<T>(bool isAdminView, IEnumerable<int> ids, Func<IEnumerable<T>> viewItems, Func<int, T?> getById, Func<T, int?> idOf, Func<T, bool> isDeleted, bool includeDeleted) where T : class
        {
            // Removing duplicates means the administrator path fetches each id once and never
            // returns the same view twice.
            var wanted = ids.Distinct().ToList();

            if (!isAdminView)
            {
                // A set makes the membership check per view constant time.
                var wantedSet = new HashSet<int>();
                foreach (var id in wanted)
                {
                    wantedSet.Add(id);
                }

                // The result keeps the order of the caller's own views. A view with a null id
                // never matches, named ids the caller does not own are dropped silently, and
                // includeDeleted is not applied on this path.
                return viewItems().Where(item =>
                {
                    var id = idOf(item);
                    return id is { } itemId && wantedSet.Contains(itemId);
                }).ToList();
            }

            // The result follows first appearance in ids, so ids 7, 3, 7 call getById(7) then
            // getById(3).
            var named = new List<T>();
            foreach (var id in wanted)
            {
                var item = getById(id);

                // An id with no stored view is skipped rather than reported.
                if (item is null)
                {
                    continue;
                }

                if (!includeDeleted && isDeleted(item))
                {
                    continue;
                }

                named.Add(item);
            }

            return named;
        }
    }
}
