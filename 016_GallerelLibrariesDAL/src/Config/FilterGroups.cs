/*
 * Loads and saves nested filter groups and their filters, each tree owned by either a message view
 * or a transformation mapping, through stored procedures called with Dapper. Reads go through
 * Query, which folds joined group and filter rows into groups and then rebuilds the parent-child
 * tree with SetRecursiveChildrenFilterGroups. The insert-or-update path compares the submitted
 * tree with the previously loaded one and clears the IDs of groups and filters that match nothing
 * old. WithoutTransaction_InsertOrUpdateFilterGroup then walks the tree top-down, inserting rows
 * without an ID and updating only rows whose data differs. The delete path hard-deletes the old
 * filters and then the old groups that have no match in the new tree. In every save exactly one of
 * logViewId and mapId is non-null, and it is stamped on each group.
 */
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Gallerel.Libraries.DAL.Config
{
    public class FilterGroups : DataAccess
    {
        public FilterGroups(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        public List<FilterGroup> SelectByLogView(int logViewId)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@messageViewId", logViewId);
            return Query(dynamicParameters, "cnfg_FilterGroups_SelectByMessageViewId");
        }

        /// <summary>
        /// Selects all filter groups for transformation mappings.
        /// </summary>
        /// <param name="mapId">ID of the transformation mapping</param>
        /// <returns>List of filter groups</returns>
        public List<FilterGroup> SelectByMap(int mapId)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@mapId", mapId);
            return Query(dynamicParameters, "cnfg_FilterGroups_SelectByMapId");
        }

        /// <summary>
        /// Selects all filter groups for transformation mappings.
        /// </summary>
        /// <param name="mapId">ID of the transformation mapping</param>
        /// <returns>List of filter groups</returns>
        public List<FilterGroup> SelectByMapId(int mapId)
        {
            // Gives the same result as SelectByMap, through the same procedure.
            return SelectByMap(mapId);
        }

        /// <summary>
        /// Message-view counterpart of WithoutTransaction_InsertOrUpdateByMap: a null mapId means
        /// groups are stamped with the view ID only.
        /// </summary>
        public List<FilterGroup> WithoutTransaction_InsertOrUpdate(int logViewId, RestrictionType restrictionType, List<FilterGroup> filterGroups, List<FilterGroup> oldFilterGroups, Guid correlationId)
        {
            return WithoutTransaction_InsertOrUpdate(logViewId, null, restrictionType, filterGroups, oldFilterGroups, correlationId);
        }

        /// <summary>
        /// Insert or update filter groups for transformation mappings.
        /// </summary>
        /// <param name="mapId">ID of the transformation mapping</param>
        /// <param name="restrictionType">Restriction type (include/exclude)</param>
        /// <param name="filterGroups">New filter groups</param>
        /// <param name="oldFilterGroups">Existing filter groups</param>
        /// <param name="correlationId">Correlation ID for auditing</param>
        /// <returns>Updated filter groups</returns>
        public List<FilterGroup> WithoutTransaction_InsertOrUpdateByMap(int mapId, RestrictionType restrictionType, List<FilterGroup> filterGroups, List<FilterGroup> oldFilterGroups, Guid correlationId)
        {
            return WithoutTransaction_InsertOrUpdate(null, mapId, restrictionType, filterGroups, oldFilterGroups, correlationId);
        }

        /// <summary>
        /// Returns an empty list for a null tree; otherwise returns the same group objects after
        /// saving, with their IDs filled in.
        /// </summary>
        private List<FilterGroup> WithoutTransaction_InsertOrUpdate(int? logViewId, int? mapId, RestrictionType restrictionType, List<FilterGroup> filterGroups, List<FilterGroup> oldFilterGroups, Guid correlationId)
        {
            if (filterGroups == null)
                return new List<FilterGroup>();

            // A null old tree counts as empty, so every group and filter below is reset and
            // inserted as new.
            oldFilterGroups ??= new List<FilterGroup>();

            List<Filter> filters = GetAllFilters(filterGroups);
            List<Filter> oldFilters = GetAllFilters(oldFilterGroups);

            // Filters that FilterComparer matches to no old filter lose their ID, so the save
            // inserts them as new rows. ToList computes the whole difference before any ID is
            // changed. Except yields each distinct element once, so of two new filters the
            // comparer treats as equal, only the first is reset.
            foreach (Filter filter in filters.Except(oldFilters, new FilterComparer()).ToList())
            {
                filter.FilterId = null;
            }

            // Both trees are flattened across all nesting levels, so matching does not depend on
            // where a group sits in the tree.
            List<FilterGroup> fgs = GetAllFilterGroups(filterGroups);
            List<FilterGroup> allOldFilterGroups = GetAllFilterGroups(oldFilterGroups);

            foreach (FilterGroup filterGroup in fgs.Except(allOldFilterGroups, new FilterGroupComparer()).ToList())
            {
                filterGroup.FilterGroupId = null;
            }

            // The flattened old groups and filters are passed down so each nested group and filter
            // can look up its old copy; a null parent marks the top level.
            return WithoutTransaction_InsertOrUpdateFilterGroup(logViewId, mapId, restrictionType, null, filterGroups, allOldFilterGroups, oldFilters, correlationId);
        }

        /// <summary>
        /// Message-view counterpart of WithoutTransaction_DeleteByMap.
        /// </summary>
        internal void WithoutTransaction_Delete(int logViewId, RestrictionType restrictionType, List<FilterGroup> filterGroups, List<FilterGroup> oldFilterGroups, Guid correlationId)
        {
            WithoutTransaction_Delete(logViewId, null, restrictionType, filterGroups, oldFilterGroups, correlationId);
        }

        /// <summary>
        /// Delete filter groups for transformation mappings.
        /// </summary>
        /// <param name="mapId">ID of the transformation mapping</param>
        /// <param name="restrictionType">Restriction type (include/exclude)</param>
        /// <param name="filterGroups">New filter groups</param>
        /// <param name="oldFilterGroups">Existing filter groups</param>
        /// <param name="correlationId">Correlation ID for auditing</param>
        internal void WithoutTransaction_DeleteByMap(int mapId, RestrictionType restrictionType, List<FilterGroup> filterGroups, List<FilterGroup> oldFilterGroups, Guid correlationId)
        {
            WithoutTransaction_Delete(null, mapId, restrictionType, filterGroups, oldFilterGroups, correlationId);
        }

        /// <summary>
        /// Removes rows that are in the old tree but have no match in the new one; rows that remain
        /// are left to the insert-or-update path. Nothing is deleted when there is no old tree,
        /// while a null new tree deletes every old filter and group.
        /// </summary>
        private void WithoutTransaction_Delete(int? logViewId, int? mapId, RestrictionType restrictionType, List<FilterGroup> filterGroups, List<FilterGroup> oldFilterGroups, Guid correlationId)
        {
            if (oldFilterGroups == null || oldFilterGroups.Count == 0)
            {
                return;
            }

            List<Filter> filters = GetAllFilters(filterGroups);
            List<Filter> oldFilters = GetAllFilters(oldFilterGroups);

            // Removed filters are deleted before removed groups. Example: old filters {1,2,3} and
            // new {1,3} under FilterComparer: only filter 2 is hard-deleted.
            foreach (Filter filter in oldFilters.Except(filters, new FilterComparer()).ToList())
            {
                DeleteHard_Filter(filter, correlationId);
            }

            List<FilterGroup> fgs = GetAllFilterGroups(filterGroups);
            List<FilterGroup> oldAllFilterGroups = GetAllFilterGroups(oldFilterGroups);

            // ToList takes the difference before the parent IDs below are changed.
            foreach (FilterGroup oldFilterGroup in oldAllFilterGroups.Except(fgs, new FilterGroupComparer()).ToList())
            {
                DeleteHard_FilterGroup(oldFilterGroup, correlationId);

                // Old child groups that pointed at the deleted group get a null parent in memory,
                // so no old object still refers to a removed row.
                foreach (FilterGroup filterGroup in oldAllFilterGroups.Where(fg => fg.ParentFilterGroupId == oldFilterGroup.FilterGroupId))
                {
                    filterGroup.ParentFilterGroupId = null;
                }
            }
        }

        /// <summary>
        /// Collects filters depth-first: a group's own filters come first, then those of its child
        /// groups. A null list yields an empty result, and null Filters lists are skipped.
        /// </summary>
        private List<Filter> GetAllFilters(List<FilterGroup> filterGroups)
        {
            List<Filter> filters = new List<Filter>();

            if (filterGroups == null)
            {
                return filters;
            }

            foreach (FilterGroup filterGroup in filterGroups)
            {
                if (filterGroup.Filters != null)
                    filters.AddRange(filterGroup.Filters);

                filters.AddRange(GetAllFilters(filterGroup.FilterGroups));
            }

            return filters;
        }

        /// <summary>
        /// Each call adds the given groups first and then each group's subtree. Example: [A[A1],
        /// B[B1]] gives A, B, A1, B1. Null input or null child lists add nothing.
        /// </summary>
        private List<FilterGroup> GetAllFilterGroups(List<FilterGroup> filterGroups)
        {
            List<FilterGroup> fgs = new List<FilterGroup>();

            if (filterGroups == null)
            {
                return fgs;
            }

            fgs.AddRange(filterGroups);

            foreach (FilterGroup filterGroup in filterGroups)
            {
                fgs.AddRange(GetAllFilterGroups(filterGroup.FilterGroups));
            }

            return fgs;
        }

        /// <summary>
        /// Saves one level of the tree and recurses into the children. Returns the same list with
        /// IDs set, or null for a null list so that missing child lists stay missing. A parent is
        /// saved before its children because each child takes the parent's FilterGroupId as its
        /// ParentFilterGroupId.
        /// </summary>
        private List<FilterGroup> WithoutTransaction_InsertOrUpdateFilterGroup(int? logViewId, int? mapId, RestrictionType restrictionType, int? parentFilterGroupId, List<FilterGroup> filterGroups, List<FilterGroup> oldAllFilterGroups, List<Filter> oldFilters, Guid correlationId)
        {
            if (filterGroups == null)
            {
                return null;
            }

            var idComparer = new FilterGroup_Id_Comparer();
            var dataComparer = new FilterGroup_Data_Comparer();

            foreach (FilterGroup filterGroup in filterGroups)
            {
                // Whatever the caller put in these four fields is replaced by the owner, the
                // restriction type and the position in the tree being saved.
                filterGroup.MessageViewId = logViewId;
                filterGroup.MapId = mapId;
                filterGroup.RestrictionType = restrictionType;
                filterGroup.ParentFilterGroupId = parentFilterGroupId;

                if (filterGroup.FilterGroupId.HasValue)
                {
                    // SingleOrDefault throws if more than one old group matches by ID. An update
                    // is issued when the ID is unknown among the old groups or when the data
                    // comparer sees a change; an unchanged group causes no call.
                    FilterGroup oldFilterGroup = oldAllFilterGroups.SingleOrDefault(fg => idComparer.Equals(fg, filterGroup));

                    if (oldFilterGroup == null || !dataComparer.Equals(filterGroup, oldFilterGroup))
                        Update(filterGroup, correlationId);
                }
                else
                {
                    // Insert returns the group with its new ID, which the child filters and groups
                    // below rely on.
                    filterGroup.FilterGroupId = Insert(filterGroup, correlationId).FilterGroupId;
                }

                List<Filter> filters = new List<Filter>();
                // Requires a non-null Filters list. Each filter gets this group's ID, and the list
                // is then replaced by the returned filters: the rows read back after an insert or
                // update, or the same object when the filter is unchanged.
                foreach (Filter filter in filterGroup.Filters)
                {
                    filter.FilterGroupId = filterGroup.FilterGroupId.Value;

                    filters.Add(WithoutTransaction_InsertOrUpdateFilter(filter, oldFilters, correlationId));
                }
                filterGroup.Filters = filters;

                // Recurses with this group's ID as parent; the group either already had an ID or
                // received one from Insert above.
                filterGroup.FilterGroups = WithoutTransaction_InsertOrUpdateFilterGroup(logViewId, mapId, restrictionType, filterGroup.FilterGroupId.Value, filterGroup.FilterGroups, oldAllFilterGroups, oldFilters, correlationId);
            }

            return filterGroups;
        }

        /// <summary>
        /// Recursively sets every group ID and filter ID in the tree to null, so a later pass
        /// through WithoutTransaction_InsertOrUpdateFilterGroup inserts them all as new rows. Null
        /// group or filter lists are skipped.
        /// </summary>
        internal void ClearFilterGroupIdsAndFilterIds(List<FilterGroup> filterGroups)
        {
            if (filterGroups != null)
            {
                foreach (FilterGroup filterGroup in filterGroups)
                {
                    filterGroup.FilterGroupId = null;
                    if (filterGroup.Filters != null)
                    {
                        foreach (Filter filter in filterGroup.Filters)
                        {
                            filter.FilterId = null;
                        }
                    }

                    ClearFilterGroupIdsAndFilterIds(filterGroup.FilterGroups);
                }
            }
        }

        /// <summary>
        /// Deletes the row from database.
        /// </summary>
        private void DeleteHard_FilterGroup(FilterGroup filterGroup, Guid correlationId)
        {
            // FilterGroupId must have a value, since the row is deleted by ID alone; currentUser
            // and the correlation ID are sent alongside.
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@filterGroupId", filterGroup.FilterGroupId.Value);
            dynamicParameters.Add("@domainUser", currentUser);
            dynamicParameters.Add("@correlationId", correlationId);
            Execute(dynamicParameters, "cnfg_FilterGroups_DeleteHard");
        }

        /// <summary>
        /// Deletes the filter from database.
        /// </summary>
        private void DeleteHard_Filter(Filter filter, Guid correlationId)
        {
            // FilterId must have a value; deletion goes by that ID only.
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@filterId", filter.FilterId.Value);
            dynamicParameters.Add("@domainUser", currentUser);
            dynamicParameters.Add("@correlationId", correlationId);
            Execute(dynamicParameters, "cnfg_Filters_DeleteHard");
        }

        /// <summary>
        /// Update an existing FilterGroup.
        /// </summary>
        /// <returns>The updated FilterGroup.</returns>
        private FilterGroup Update(FilterGroup filterGroup, Guid correlationId)
        {
            // The group's ParentFilterGroupId is passed as the tree root so
            // SetRecursiveChildrenFilterGroups keeps the returned row, whose parent is that ID;
            // with the default null, a nested group would be filtered out. Single throws unless
            // exactly one group sits at that level.
            DynamicParameters dynamicParameters = CreateDefaultParameters(filterGroup, correlationId);
            dynamicParameters.Add("@filterGroupId", filterGroup.FilterGroupId.Value);
            return Query(dynamicParameters, "cnfg_FilterGroups_Update", filterGroup.ParentFilterGroupId).Single();
        }

        private FilterGroup Insert(FilterGroup filterGroup, Guid correlationId)
        {
            DynamicParameters p = CreateDefaultParameters(filterGroup, correlationId);
            // As in Update, the parent ID is passed as the root so Single finds the saved group.
            // Only its ID is copied back; the caller's object keeps its other values and its
            // children.
            FilterGroup savedFilterGroup = Query(p, "cnfg_FilterGroups_Insert", filterGroup.ParentFilterGroupId).Single();
            filterGroup.FilterGroupId = savedFilterGroup.FilterGroupId;
            return filterGroup;
        }

        /// <summary>
        /// Builds the parameters that insert and update share. Null IDs are sent with DbType.Int32
        /// so the provider receives a typed null, and the restriction type is sent as its integer
        /// value.
        /// </summary>
        private DynamicParameters CreateDefaultParameters(FilterGroup filterGroup, Guid correlationId)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();

            if (filterGroup.ParentFilterGroupId.HasValue)
                dynamicParameters.Add("@parentFilterGroupId", filterGroup.ParentFilterGroupId.Value);
            else
                dynamicParameters.Add("@parentFilterGroupId", null, DbType.Int32);

            dynamicParameters.Add("@logicalOperatorId", filterGroup.LogicalOperatorId);

            if (filterGroup.MapId.HasValue)
                dynamicParameters.Add("@mapId", filterGroup.MapId.Value);
            else
                dynamicParameters.Add("@mapId", null, DbType.Int32);

            if (filterGroup.MessageViewId.HasValue)
                dynamicParameters.Add("@messageViewId", filterGroup.MessageViewId.Value);
            else
                dynamicParameters.Add("@messageViewId", null, DbType.Int32);

            dynamicParameters.Add("@isPostGroup", filterGroup.IsPostGroup);
            dynamicParameters.Add("@displayOrder", filterGroup.DisplayOrder);
            dynamicParameters.Add("@restrictionType", (int)filterGroup.RestrictionType, DbType.Int32);
            dynamicParameters.Add("@domainUser", currentUser);
            dynamicParameters.Add("@correlationId", correlationId);
            return dynamicParameters;
        }

        /// <summary>
        /// Updates the filter.
        /// </summary>
        private Filter WithoutTransaction_InsertOrUpdateFilter(Filter filter, List<Filter> oldFilters, Guid correlationId)
        {
            // The parameters are built first because both the update and the insert branch use
            // them.
            DynamicParameters dynamicParameters = CreateDefaultFilterParameters(filter, correlationId);

            if (filter.FilterId.HasValue)
            {
                var idComparer = new Filter_Id_Comparer();
                var dataComparer = new Filter_Data_Comparer();

                // The same rule as for groups applies: a filter is updated only when its ID is
                // unknown among the old filters or the data comparer sees a change. An unchanged
                // filter is returned as it is, with no database call and no NormalizeFilter.
                Filter oldFilter = oldFilters.SingleOrDefault(fg => idComparer.Equals(fg, filter));
                if (oldFilter == null || !dataComparer.Equals(filter, oldFilter))
                {
                    dynamicParameters.Add("@filterId", filter.FilterId.Value);
                    return NormalizeFilter(Query_Filter(dynamicParameters, "cnfg_Filters_Update").Single());
                }

                return filter;
            }

            // No ID means a new row. The inserted row read back replaces the caller's object, so
            // its FilterId and FilterType come from the database result.
            return NormalizeFilter(Query_Filter(dynamicParameters, "cnfg_Filters_Insert").Single());
        }

        private DynamicParameters CreateDefaultFilterParameters(Filter filter, Guid correlationId)
        {
            // Unlike CreateDefaultParameters, null IDs here are added without a DbType.
            DynamicParameters dynamicParameters = new DynamicParameters();

            if (filter.SearchFieldId.HasValue)
                dynamicParameters.Add("@searchFieldId", filter.SearchFieldId.Value);
            else
                dynamicParameters.Add("@searchFieldId", null);

            if (filter.EventDetailId.HasValue)
                dynamicParameters.Add("@eventDetailId", filter.EventDetailId.Value);
            else
                dynamicParameters.Add("@eventDetailId", null);

            if (filter.EventCommentId.HasValue)
                dynamicParameters.Add("@eventCommentId", filter.EventCommentId.Value);
            else
                dynamicParameters.Add("@eventCommentId", null);

            if (filter.MapifyFieldId.HasValue)
                dynamicParameters.Add("@mapifyFieldId", filter.MapifyFieldId.Value);
            else
                dynamicParameters.Add("@mapifyFieldId", null);

            dynamicParameters.Add("@logicalOperatorId", filter.LogicalOperatorId);
            dynamicParameters.Add("@mathematicalOperatorId", filter.MathematicalOperatorId);
            dynamicParameters.Add("@postGroupOperatorId", filter.PostGroupOperatorId);
            // The caller sets FilterGroupId from the owning group just before this call.
            dynamicParameters.Add("@filterGroupId", filter.FilterGroupId);
            dynamicParameters.Add("@displayOrder", filter.DisplayOrder);
            dynamicParameters.Add("@value", filter.Value);
            dynamicParameters.Add("@placeholder", filter.Placeholder);
            dynamicParameters.Add("@domainUser", currentUser);
            dynamicParameters.Add("@correlationId", correlationId);

            return dynamicParameters;
        }

        /// <summary>
        /// Query data.
        /// </summary>
        private List<Filter> Query_Filter(DynamicParameters p, string procedureName)
        {
            // Opens a connection for each call, disposed when the method returns.
            using var connection = CreateConnection();
            return connection.Query<Filter>(procedureName, p, commandType: CommandType.StoredProcedure).ToList();
        }

        /// <summary>
        /// Normalize filter by setting the FilterType based on populated fields.
        /// Priority: SearchFieldId > EventDetailId > EventCommentId > MapifyFieldId
        /// </summary>
        private static Filter NormalizeFilter(Filter filter)
        {
            // Sets FilterType from the first populated ID in priority order. Example:
            // SearchFieldId 3 and EventDetailId 8 give SearchField. If no ID is set, FilterType
            // keeps the value read from the row.
            if (filter == null)
                return null;

            // Algorithm: Populated field determines FilterType
            if (filter.SearchFieldId.HasValue)
            {
                filter.FilterType = FilterType.SearchField;
            }
            else if (filter.EventDetailId.HasValue)
            {
                filter.FilterType = FilterType.EventDetail;
            }
            else if (filter.EventCommentId.HasValue)
            {
                filter.FilterType = FilterType.EventComment;
            }
            else if (filter.MapifyFieldId.HasValue)
            {
                filter.FilterType = FilterType.MapifyField;
            }

            return filter;
        }

        /// <summary>
        /// Query data.
        /// </summary>
        private List<FilterGroup> Query(DynamicParameters p, string procedureName, int? rootParentFilterGroupId = null)
        {
            // current holds the group being built as Dapper maps the joined rows. A new group
            // starts whenever FilterGroupId changes from the previous row, so the rows of one
            // group must arrive next to each other. Example: rows (G1,F1), (G1,F2), (G2,none)
            // yield G1 with two filters and G2 with none.
            FilterGroup current = null;
            List<FilterGroup> filterGroups = new List<FilterGroup>();

            using (var connection = CreateConnection())
            {
                // Each row is split at the FilterId column into a FilterGroup and a Filter. The
                // mapped results Dapper returns are not used, since the groups are collected in
                // filterGroups.
                connection.Query<FilterGroup, Filter, FilterGroup>(procedureName, (fg, f) =>
                {
                    if (current == null || current.FilterGroupId != fg.FilterGroupId)
                    {
                        fg.Filters = new List<Filter>();
                        fg.FilterGroups = new List<FilterGroup>();

                        filterGroups.Add(fg);
                        current = fg;
                    }

                    // A group row with no filter comes through with a null filter and adds
                    // nothing.
                    if (f != null)
                    {
                        current.Filters.Add(NormalizeFilter(f));
                    }

                    return current;
                }, p, null, true, "FilterId", null, CommandType.StoredProcedure);
            }

            // Turns the flat list into a tree under rootParentFilterGroupId; groups that cannot be
            // reached from that root are left out of the result.
            return SetRecursiveChildrenFilterGroups(filterGroups, rootParentFilterGroupId);
        }

        /// <summary>
        /// Picks the groups whose parent is parentFilterGroupId and recursively attaches their
        /// children. Example: groups 5 (parent null), 6 (parent 5) and 7 (parent 6) with root null
        /// give [5 -&gt; [6 -&gt; [7]]]. Each level scans the whole list, a group without children
        /// gets an empty list, and the method returns null only for a null list.
        /// </summary>
        private List<FilterGroup> SetRecursiveChildrenFilterGroups(List<FilterGroup> filterGroups, int? parentFilterGroupId)
        {
            if (filterGroups == null)
            {
                return null;
            }

            List<FilterGroup> filteredList = new List<FilterGroup>();

            foreach (FilterGroup filterGroup in filterGroups.Where(fg => fg.ParentFilterGroupId == parentFilterGroupId))
            {
                filteredList.Add(filterGroup);

                filterGroup.FilterGroups = SetRecursiveChildrenFilterGroups(filterGroups, filterGroup.FilterGroupId);
            }

            return filteredList;
        }
    }
}
