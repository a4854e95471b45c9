/*
 * Reads and writes log view configurations through stored procedures using Dapper. Each public
 * method builds a DynamicParameters set and hands it, with a procedure name, to a base-class
 * helper. Full reads use a result-set description that GetDataToFetch builds once and caches in
 * _dataToFetch. That description attaches end points, services, role users, tags and other child
 * sets to each LogView by its id. Insert and Update write the main row and the child collections
 * inside one TransactionScope, using the other data-access classes for the children. Both then
 * reload the view with SelectById once the scope has closed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Transactions;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using static Gallerel.Libraries.DAL.Base.DataAccess;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using LogView = Gallerel.Libraries.Model.Config.LogView;
using ConfigSystem = Gallerel.Libraries.Model.Config.System;

// ReSharper disable IdentifierTypo

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
///     The LogViews class.
/// </summary>
/// <seealso cref="MessageViews" />
public class LogViews : MessageViews
{
    /// <summary>
    ///     A user together with the role it belongs to.
    /// </summary>
    /// <seealso cref="User" />
    internal class UserInRole : User
    {
        /// <summary>
        /// Holds the id of the role that a user row belongs to. The role-user read in
        /// GetDataToFetch uses it to find the matching Role on the log view, and drops rows whose
        /// RoleId matches no role of that view.
        /// </summary>
        public int RoleId { get; set; }
    }

    /// <summary>
    ///     The data to fetch
    /// </summary>
    private List<QueryMultiSelectData<LogView>> _dataToFetch;

    /// <summary>
    ///     Initializes a new instance of the <see cref="LogViews" /> class.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    /// <param name="currentUser">The current user.</param>
    public LogViews(string connectionString, string currentUser)
        : base(connectionString, currentUser)
    {
    }

    /// <summary>
    ///     Selects all.
    /// </summary>
    /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
    /// <returns>List&lt;LogView&gt;.</returns>
    public List<LogView> SelectAll(bool includeDeleted)
    {
        // Only @includeDeleted is sent, so no paging, filter, tag or admin-view parameter reaches
        // the procedure. The paged overload below calls this same procedure with all of those.
        var parameters = new DynamicParameters();
        parameters.Add("@includeDeleted", includeDeleted);

        // The key selector maps each returned LogView to its LogViewId, which is the key the child
        // result sets are attached under. The ! asserts that every row the procedure returns
        // carries an id.
        return QueryMultiSelect<LogView>(parameters, "cnfg_LogViews_SelectAll", GetDataToFetch(), mv => mv.LogViewId!.Value);
    }

    /// <summary>
    ///     Selects all.
    /// </summary>
    /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="orderBy">The order by.</param>
    /// <param name="tagIds">The tag ids.</param>
    /// <returns>List&lt;LogView&gt;.</returns>
    public List<LogView> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = null, List<int> tagIds = null, bool excludeAdminView = false)
    {
        // Paging values are passed through unchanged; this method does not check their range.
        var parameters = new DynamicParameters();
        parameters.Add("@includeDeleted", includeDeleted);
        parameters.Add("@numberOfItems", numberOfItems);
        parameters.Add("@page", page);

        // An empty filter is left out entirely, but a whitespace-only filter such as " " is sent.
        // orderBy below uses IsNullOrWhiteSpace, so " " is left out there.
        if (!string.IsNullOrEmpty(filter)) parameters.Add("@filter", filter);

        if (!string.IsNullOrWhiteSpace(orderBy)) parameters.Add("@orderBy", orderBy);

        // Tag ids travel as a table-valued parameter named tagIds. What a null list turns into is
        // decided inside AddIntTable.
        IntArrayTableType.AddIntTable(parameters, tagIds, "tagIds");
        parameters.Add("@excludeAdminView", excludeAdminView);

        // Uses the same multi-select and cached description as the unpaged overload, so each
        // returned view comes back with its end points, services, role users and other child sets
        // attached.
        return QueryMultiSelect<LogView>(parameters, "cnfg_LogViews_SelectAll", GetDataToFetch(), mv => mv.LogViewId!.Value);
    }

    /// <summary>
    ///     Selects all light.
    /// </summary>
    /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="orderBy">The order by.</param>
    /// <param name="tagIds">The tag ids.</param>
    /// <returns>List&lt;LogView&gt;.</returns>
    public List<LogView> SelectAllLight(bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = null, List<int> tagIds = null, bool excludeAdminView = false)
    {
        // Takes the same parameters as the paged SelectAll but goes to a separate light procedure.
        var parameters = new DynamicParameters();
        parameters.Add("@includeDeleted", includeDeleted);
        parameters.Add("@numberOfItems", numberOfItems);
        parameters.Add("@page", page);

        if (!string.IsNullOrEmpty(filter)) parameters.Add("@filter", filter);

        if (!string.IsNullOrWhiteSpace(orderBy)) parameters.Add("@orderBy", orderBy);

        IntArrayTableType.AddIntTable(parameters, tagIds, "tagIds");
        parameters.Add("@excludeAdminView", excludeAdminView);

        // Goes through the light query with tags, not the multi-select, so none of the child sets
        // described by GetDataToFetch are attached to the results.
        return QueryLightWithTags<LogView>(parameters, "cnfg_LogViews_SelectAllLight");
    }

    /// <summary>
    ///     Selects all Log Views based on the searchFieldId
    /// </summary>
    /// <param name="searchFieldIds">The search field ids.</param>
    /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
    /// <returns></returns>
    public List<LogView> SelectAllLightBySearchFields(List<int> searchFieldIds, bool includeDeleted)
    {
        var parameters = new DynamicParameters();

        // Search field ids go as a table-valued parameter named searchFieldIds. No paging, filter
        // or ordering is sent.
        IntArrayTableType.AddIntTable(parameters, searchFieldIds, "searchFieldIds");

        parameters.Add("@includeDeleted", includeDeleted);

        return QueryLightWithTags<LogView>(parameters, "cnfg_LogViews_SelectAllLightBySearchFields");
    }

    /// <summary>
    ///     Counts all.
    /// </summary>
    /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
    /// <param name="filter">The filter.</param>
    /// <param name="tagIds">The tag ids.</param>
    /// <returns>System.Int32.</returns>
    public int CountAll(bool includeDeleted, string filter = "", List<int> tagIds = null, bool excludeAdminView = false)
    {
        // Sends the same filter, tag and admin-view parameters as the paged SelectAll, minus
        // paging and orderBy, so the two can be paired to get a page and its total. The same
        // empty-filter rule applies.
        var parameters = new DynamicParameters();
        parameters.Add("@includeDeleted", includeDeleted);

        if (!string.IsNullOrEmpty(filter)) parameters.Add("@filter", filter);

        IntArrayTableType.AddIntTable(parameters, tagIds, "tagIds");
        parameters.Add("@excludeAdminView", excludeAdminView);

        return Count(parameters, "cnfg_LogViews_CountAll");
    }

    /// <summary>
    ///     Selects by identifier.
    /// </summary>
    /// <param name="logViewId">The log view identifier.</param>
    /// <returns>LogView.</returns>
    public LogView SelectById(int logViewId)
    {
        var parameters = new DynamicParameters();
        // The id is sent as @messageViewId, the same name Update uses for the view id.
        parameters.Add("@messageViewId", logViewId);

        // SingleOrDefault gives null when no view has this id, and throws if the procedure's rows
        // resolve to more than one LogView.
        return QueryMultiSelect<LogView>(parameters, "cnfg_LogViews_SelectById", GetDataToFetch(), mv => mv.LogViewId!.Value).SingleOrDefault();
    }

    /// <summary>
    ///     Selects by name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>LogView.</returns>
    public LogView SelectByName(string name)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@name", name);

        // Uses the same single-result rule as SelectById: null when nothing matches the name, an
        // exception when more than one view comes back.
        return QueryMultiSelect<LogView>(parameters, "cnfg_LogViews_SelectByName", GetDataToFetch(), mv => mv.LogViewId!.Value).SingleOrDefault();
    }

    /// <summary>
    ///     Insert a LogView
    /// </summary>
    /// <param name="logView">The log view.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    /// <returns>LogView.</returns>
    public LogView Insert(LogView logView, Guid correlationId)
    {
        // Each helper data-access object gets this instance's connection string and current user.
        // They are created before the scope, and their writes happen inside it so they can join
        // the ambient transaction.
        var displayFieldsDataAccess = new DisplayFields(connectionString, currentUser);
        var filterGroupsDataAccess = new FilterGroups(connectionString, currentUser);
        var logAgentDataAccess = new LogAgents(connectionString, currentUser);
        var rolesDAL = new Roles(connectionString, currentUser);
        var permissionsDAL = new Permissions(connectionString, currentUser);
        var articleTagsDAL = new ArticleTags(connectionString, currentUser);

        // false leaves out the active and deleted flags for the insert. Update calls the same
        // builder with the default true.
        var parameters = CreateDefaultInsertUpdateParameters(logView, correlationId, false);

        LogView result;
        // Required joins an ambient transaction if one exists, otherwise it starts one. If any
        // step throws before Complete, disposing the scope rolls back all of it, including the new
        // main row.
        using (var transaction = new TransactionScope(TransactionScopeOption.Required))
        {
            // The insert procedure returns the new row, which is read through the same
            // multi-select description as the queries.
            result = QueryMultiSelect(parameters, "cnfg_LogViews_Insert", GetDataToFetch(), mv => mv.LogViewId!.Value).SingleOrDefault();

            // Copies the generated id onto the caller's object, because every later child write
            // reads it through logView.LogViewId.Value. The caller's LogView keeps this id even if
            // the scope later rolls back.
            logView.LogViewId = result.LogViewId;

            // null is passed where Update passes the roles it read first, since a view that was
            // just created has none yet.
            InsertOrUpdateRolesAndPermissions(logView, null, rolesDAL, permissionsDAL, correlationId);

            // Every child write in Insert passes null where Update passes the snapshot of existing
            // rows.
            displayFieldsDataAccess.WithoutTransaction_InsertOrUpdateCustomizedColumnsInMessageView(logView.LogViewId.Value, logView.CustomizedColumns, null, correlationId);
            displayFieldsDataAccess.WithoutTransaction_InsertOrUpdateFieldsInLogView(logView.LogViewId.Value, logView.AvailableDisplayFields, null, correlationId);

            logAgentDataAccess.WithoutTransaction_InsertOrUpdateLogAgentsInLogView(logView.LogViewId.Value, logView.LogAgents, null, correlationId);

            // These two calls run before the filter-group writes below, so search fields and
            // restrictions are written after ClearFilterGroupIdsAndFilterIds has processed them.
            // PostGroupFilterGroups is not passed through it.
            filterGroupsDataAccess.ClearFilterGroupIdsAndFilterIds(logView.SearchFields);
            filterGroupsDataAccess.ClearFilterGroupIdsAndFilterIds(logView.Restrictions);

            // Writes the group-by fields from the whole LogView rather than from a single
            // collection.
            displayFieldsDataAccess.WithoutTransaction_LogViewGroupBy_InsertOrUpdate(logView, null, correlationId);

            // Search fields and post-group filter groups are both written as Unrestricted, and
            // restrictions as Restricted. Update tells them apart again by that type together with
            // IsPostGroup.
            filterGroupsDataAccess.WithoutTransaction_InsertOrUpdate(logView.LogViewId.Value, RestrictionType.Unrestricted, logView.SearchFields, null, correlationId);
            filterGroupsDataAccess.WithoutTransaction_InsertOrUpdate(logView.LogViewId.Value, RestrictionType.Restricted, logView.Restrictions, null, correlationId);
            filterGroupsDataAccess.WithoutTransaction_InsertOrUpdate(logView.LogViewId.Value, RestrictionType.Unrestricted, logView.PostGroupFilterGroups, null, correlationId);

            // These five link writes belong to this class and read logView.LogViewId, set above.
            // Integrations go through a base-class helper that takes the id and the collection
            // separately.
            InsertEndPointsInMessageView(logView, correlationId);
            InsertIntegrationsInMessageView(logView.LogViewId, logView.Integrations, correlationId);
            InsertMessageTypesInMessageView(logView, correlationId);
            InsertServicesInMessageView(logView, correlationId);
            InsertSystemsInMessageView(logView, correlationId);

            // AsArticleTags converts the view's tags into the form the tag writer expects.
            articleTagsDAL.InsertOrUpdateTagsInMessageView(logView.LogViewId.Value, ArticleTags.AsArticleTags(logView.Tags), null, correlationId);

            // Marks the scope to commit when it is disposed; without this call everything above is
            // rolled back.
            transaction.Complete();
        }

        // Runs after the scope is disposed, so it reads the committed data and returns the fully
        // assembled view rather than the partial row from the insert.
        return SelectById(result.LogViewId.Value);
    }

    /// <summary>
    ///     Update a LogView.
    /// </summary>
    /// <param name="logView">The log view.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    /// <returns>LogView.</returns>
    public LogView Update(LogView logView, Guid correlationId)
    {
        var rolesDAL = new Roles(connectionString, currentUser);
        var displayFieldsDataAccess = new DisplayFields(connectionString, currentUser);
        var searchFieldsDataAccess = new SearchFields(connectionString, currentUser);
        var filterGroupsDataAccess = new FilterGroups(connectionString, currentUser);
        var logAgentDataAccess = new LogAgents(connectionString, currentUser);
        var permissionsDAL = new Permissions(connectionString, currentUser);
        var articleTagsDAL = new ArticleTags(connectionString, currentUser);

        // Uses the default true, so the active and deleted flags are sent, unlike Insert.
        var parameters = CreateDefaultInsertUpdateParameters(logView, correlationId);
        // The view id goes in as @messageViewId, matching SelectById.
        parameters.Add("@messageViewId", logView.LogViewId);

        using (var transaction = new TransactionScope(TransactionScopeOption.Required))
        {
            // Roles and every existing child set are read before any delete. The delete calls and
            // the later insert-or-update calls receive the same snapshots, so both compare the
            // incoming LogView against the state before this update.
            var roles = SelectRoles(logView, rolesDAL, permissionsDAL);
            var existingCustomizedColumns = displayFieldsDataAccess.SelectForMessageView(logView.LogViewId.Value);
            var existingLogViewDisplayField = displayFieldsDataAccess.SelectFieldsForLogView(logView.LogViewId.Value);
            var existingLogViewGroupDisplayField = displayFieldsDataAccess.SelectLogViewGroupBy(logView.LogViewId.Value);
            var existingLogAgents = logAgentDataAccess.SelectAllByLogViewId(logView.LogViewId.Value, true, -1, -1);
            var existingFilterGroups = filterGroupsDataAccess.SelectByLogView(logView.LogViewId.Value);
            // Splits the existing filter groups into three lists. Example: a group with
            // RestrictionType Restricted and IsPostGroup true fits none of the three, so it goes
            // to no delete or update call below.
            var existingSearches = existingFilterGroups.Where(fg => fg.RestrictionType == RestrictionType.Unrestricted && !fg.IsPostGroup).ToList();
            var existingRestrictions = existingFilterGroups.Where(fg => fg.RestrictionType == RestrictionType.Restricted && !fg.IsPostGroup).ToList();
            var existingPostGroupFilters = existingFilterGroups.Where(fg => fg.RestrictionType == RestrictionType.Unrestricted && fg.IsPostGroup).ToList();
            // Existing tags are read with true as the second argument, and the same snapshot feeds
            // both the delete and the insert-or-update of tags.
            var existingTags = articleTagsDAL.SelectByMessageViewId(logView.LogViewId.Value, true);

            //Delete Existing Tags
            articleTagsDAL.DeleteTagsInMessageView(logView.LogViewId.Value, ArticleTags.AsArticleTags(logView.Tags), existingTags, correlationId);

            //Delete Roles and Permissions
            DeleteRolesAndPermissions(logView, roles, rolesDAL, permissionsDAL, correlationId);

            // Each delete receives the incoming collection and the snapshot, so it can tell which
            // existing rows the new collection no longer has.
            displayFieldsDataAccess.WithoutTransaction_DeleteCustomizedColumnsInMessageView(logView.LogViewId.Value, logView.CustomizedColumns, existingCustomizedColumns, correlationId);
            displayFieldsDataAccess.WithoutTransaction_DeleteFieldsInLogView(logView.LogViewId.Value, logView.AvailableDisplayFields, existingLogViewDisplayField, correlationId);
            displayFieldsDataAccess.WithoutTransaction_LogViewGroupBy_Delete(logView, existingLogViewGroupDisplayField, correlationId);

            // Log agents follow the same delete-then-write pattern as display fields, using the
            // snapshot taken above.
            logAgentDataAccess.WithoutTransaction_DeleteLogAgentsInLogView(logView.LogViewId.Value, logView.LogAgents, existingLogAgents, correlationId);

            // The three filter-group deletes use the same type and collection pairs as the writes
            // further down.
            filterGroupsDataAccess.WithoutTransaction_Delete(logView.LogViewId.Value, RestrictionType.Unrestricted, logView.SearchFields, existingSearches, correlationId);
            filterGroupsDataAccess.WithoutTransaction_Delete(logView.LogViewId.Value, RestrictionType.Restricted, logView.Restrictions, existingRestrictions, correlationId);
            filterGroupsDataAccess.WithoutTransaction_Delete(logView.LogViewId.Value, RestrictionType.Unrestricted, logView.PostGroupFilterGroups, existingPostGroupFilters, correlationId);

            //Update MessageView
            QueryMultiSelect(parameters, "cnfg_LogViews_Update", GetDataToFetch(), mv => mv.LogViewId!.Value).SingleOrDefault();

            // Roles and permissions are written after the main row update, with the roles read at
            // the start.
            InsertOrUpdateRolesAndPermissions(logView, roles, rolesDAL, permissionsDAL, correlationId);

            // Each insert-or-update gets the pre-delete snapshot, not a fresh read, so it sees the
            // same existing rows the delete step saw.
            displayFieldsDataAccess.WithoutTransaction_InsertOrUpdateCustomizedColumnsInMessageView(logView.LogViewId.Value, logView.CustomizedColumns, existingCustomizedColumns, correlationId);
            displayFieldsDataAccess.WithoutTransaction_InsertOrUpdateFieldsInLogView(logView.LogViewId.Value, logView.AvailableDisplayFields, existingLogViewDisplayField, correlationId);
            displayFieldsDataAccess.WithoutTransaction_LogViewGroupBy_InsertOrUpdate(logView, existingLogViewGroupDisplayField, correlationId);

            logAgentDataAccess.WithoutTransaction_InsertOrUpdateLogAgentsInLogView(logView.LogViewId.Value, logView.LogAgents, existingLogAgents, correlationId);

            filterGroupsDataAccess.WithoutTransaction_InsertOrUpdate(logView.LogViewId.Value, RestrictionType.Unrestricted, logView.SearchFields, existingSearches, correlationId);
            filterGroupsDataAccess.WithoutTransaction_InsertOrUpdate(logView.LogViewId.Value, RestrictionType.Restricted, logView.Restrictions, existingRestrictions, correlationId);
            filterGroupsDataAccess.WithoutTransaction_InsertOrUpdate(logView.LogViewId.Value, RestrictionType.Unrestricted, logView.PostGroupFilterGroups, existingPostGroupFilters, correlationId);

            // These five collections have no delete step and no snapshot in this method. Each item
            // is sent straight to its insert procedure.
            InsertIntegrationsInMessageView(logView.LogViewId, logView.Integrations, correlationId);
            InsertServicesInMessageView(logView, correlationId);
            InsertSystemsInMessageView(logView, correlationId);
            InsertEndPointsInMessageView(logView, correlationId);
            InsertMessageTypesInMessageView(logView, correlationId);

            //Insert or Update Tags
            articleTagsDAL.InsertOrUpdateTagsInMessageView(logView.LogViewId.Value, ArticleTags.AsArticleTags(logView.Tags), existingTags, correlationId);

            // Commits every delete, update and insert above as one unit.
            transaction.Complete();
        }

        // Reloads the view after the commit so the caller gets the stored state with all child
        // sets attached.
        return SelectById(logView.LogViewId.Value);
    }

    /// <summary>
    ///     Creates the default insert update parameters.
    /// </summary>
    /// <param name="logView">The log view.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    /// <returns>DynamicParameters.</returns>
    private DynamicParameters CreateDefaultInsertUpdateParameters(LogView logView, Guid correlationId, bool includeIsActiveAndDeleted = true)
    {
        // Starts from the base-class defaults for the view, then adds the log-view-specific
        // settings.
        var parameters = GetDefaultInsertUpdateParameters(logView, correlationId, includeIsActiveAndDeleted);

        parameters.Add("@showLogText", logView.ShowLogText);
        parameters.Add("@showIntegrations", logView.ShowIntegrations);
        parameters.Add("@showSystems", logView.ShowSystems);
        parameters.Add("@showEndpoints", logView.ShowEndPoints);
        parameters.Add("@showSeqNo", logView.ShowSeqNo);
        parameters.Add("@showServices", logView.ShowServices);
        parameters.Add("@showContracts", logView.ShowContracts);
        parameters.Add("@showLogAgents", logView.ShowLogAgents);
        parameters.Add("@showSearchFields", logView.ShowSearchFields);
        parameters.Add("@showRestrictedSearchFields", logView.ShowRestrictedSearchFields);
        // The customized-columns enum is sent as its byte value.
        parameters.Add("@showCustomizedColumns", (byte)logView.ShowCustomizedColumns);
        parameters.Add("@searchByProcessingStateAllowed", logView.SearchByProcessingStateAllowed);
        parameters.Add("@searchByLogStatusAllowed", logView.SearchByLogStatusAllowed);
        parameters.Add("@messageViewType", logView.MessageViewType);
        parameters.Add("@showMessageTypes", logView.ShowMessageTypes);
        parameters.Add("@autoStartSearch", logView.AutoStartSearch);
        parameters.Add("@searchByLocalInterchangeIdAllowed", logView.SearchByLocalInterchangeIdAllowed);
        parameters.Add("@displaySearchFieldsCollapsed", logView.DisplaySearchFieldsCollapsed);

        // Group settings
        parameters.Add("@lockGroupByFields", logView.LockGroupByFields);
        parameters.Add("@groupDisplaySummary", logView.GroupDisplaySummary);
        // GroupCountFilter is read without a null check, so it must be set on every LogView passed
        // to Insert or Update.
        parameters.Add("@groupCountFilterFrom", logView.GroupCountFilter.From);
        parameters.Add("@groupCountFilterTo", logView.GroupCountFilter.To);
        parameters.Add("@groupSortByDescending", logView.GroupSortByDescending);
        parameters.Add("@groupHeaderLastEvent", logView.GroupHeaderLastEvent);

        //Add Interval, could be null, so let's handle that.
        if (logView.TimeIntervalConfig != null)
            parameters.Add("@timeIntervalConfigId", logView.TimeIntervalConfig.TimeIntervalConfigId);
        else
            parameters.Add("@timeIntervalConfigId", null);

        // Example: when ShowCustomizedColumns is DisplayFieldConfiguration,
        // CustomizedColumnsDisplayFieldConfiguration must be non-null and its id is sent. For any
        // other value, null is sent and that property is not read.
        if (logView.ShowCustomizedColumns == CustomizedColumsConfigurationType.DisplayFieldConfiguration)
            // Add the DisplayFieldConfiguration 
            parameters.Add("@customizedColumnsOnDisplayFieldConfigurationId",
                logView.CustomizedColumnsDisplayFieldConfiguration.DisplayFieldConfigurationId);
        else
            parameters.Add("@customizedColumnsOnDisplayFieldConfigurationId", null);

        // The same parameter set is used by both cnfg_LogViews_Insert and cnfg_LogViews_Update.
        return parameters;
    }

    /// <summary>
    ///     Deletes the specified log view.
    /// </summary>
    /// <param name="logView">The log view.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    public void Delete(LogView logView, Guid correlationId)
    {
        // Only the id, the current user and the correlation id are sent, and no transaction scope
        // is opened here.
        var parameters = new DynamicParameters();
        parameters.Add("@logViewId", logView.LogViewId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        Execute(parameters, "cnfg_LogViews_Delete");
    }

    /// <summary>
    ///     Restores the specified log view.
    /// </summary>
    /// <param name="logView">The log view.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    public void Restore(LogView logView, Guid correlationId)
    {
        // Has the same parameter shape as Delete but calls the restore procedure.
        var parameters = new DynamicParameters();
        parameters.Add("@logViewId", logView.LogViewId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        Execute(parameters, "cnfg_LogViews_Restore");
    }

    /// <summary>
    ///     Selects the light by roles.
    /// </summary>
    /// <param name="roleIds">The role ids.</param>
    /// <returns>List&lt;LogView&gt;.</returns>
    public List<LogView> SelectLightByRoles(List<int> roleIds)
    {
        // Sends only the role ids, so no paging, filter, tags or admin-view flag reach the
        // procedure, unlike the paged overload below.
        var parameters = new DynamicParameters();

        // Role ids go through IdArrayTableType, while tag ids elsewhere use IntArrayTableType.
        IdArrayTableType.AddIdTable(parameters, roleIds, "roleIds");

        return QueryLight<LogView>(parameters, "cnfg_LogViews_SelectLightByRoles");
    }

    /// <summary>
    ///     Selects the light by roles.
    /// </summary>
    /// <param name="roleIds">The role ids.</param>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="orderBy">The order by.</param>
    /// <param name="tagIds">The tag ids.</param>
    /// <returns>List&lt;LogView&gt;.</returns>
    public List<LogView> SelectLightByRoles(List<int> roleIds, int numberOfItems, int page, string filter = "", string orderBy = null, List<int> tagIds = null, bool excludeAdminView = false)
    {
        // Uses the same procedure as the overload above, with paging, filter, ordering, tags and
        // the admin-view flag added. The empty-filter and whitespace-orderBy rules match
        // SelectAll.
        var parameters = new DynamicParameters();

        IdArrayTableType.AddIdTable(parameters, roleIds, "roleIds");

        parameters.Add("@numberOfItems", numberOfItems);
        parameters.Add("@page", page);

        if (!string.IsNullOrEmpty(filter)) parameters.Add("@filter", filter);

        if (!string.IsNullOrWhiteSpace(orderBy)) parameters.Add("@orderBy", orderBy);

        IntArrayTableType.AddIntTable(parameters, tagIds, "tagIds");
        parameters.Add("@excludeAdminView", excludeAdminView);

        return QueryLight<LogView>(parameters, "cnfg_LogViews_SelectLightByRoles");
    }

    /// <summary>
    ///     Counts all by roles.
    /// </summary>
    /// <param name="roleIds">The role ids.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="tagIds">The tag ids.</param>
    /// <returns>System.Int32.</returns>
    public int CountByRoles(List<int> roleIds, string filter = "", List<int> tagIds = null, bool excludeAdminView = false)
    {
        var parameters = new DynamicParameters();

        IdArrayTableType.AddIdTable(parameters, roleIds, "roleIds");

        // Unlike CountAll, @filter is always sent here, even when it is the empty string.
        parameters.Add("@filter", filter);

        IntArrayTableType.AddIntTable(parameters, tagIds, "tagIds");
        parameters.Add("@excludeAdminView", excludeAdminView);

        return Count(parameters, "cnfg_LogViews_CountByRoles");
    }

    /// <summary>
    ///     Gets the data to fetch.
    /// </summary>
    /// <returns>List&lt;QueryMultiSelectData&lt;LogView&gt;&gt;.</returns>
    private List<QueryMultiSelectData<LogView>> GetDataToFetch()
    {
        // The description is built once per LogViews instance and reused by every full read.
        // Changing the list affects all later queries on this instance.
        if (_dataToFetch != null)
            // No Need to setup this every time.
            return _dataToFetch;

        // The six arguments after the lambda line up with the six type arguments after LogView. A
        // null entry means that result set gets no custom read method here.
        _dataToFetch = MakeReadMethods<LogView, EndPoint, Integration, MessageType, Role, Service, ConfigSystem>(
            new ReadMethod<LogView>((tpl, lvD, g) =>
            {
                //EndPoint
                g.Read<int, EndPoint, EndPointType, LogAgent, int>
                (
                    (logViewId, endPoint, ept, logAgent) =>
                    {
                        // The first column of each row is the log view id, split off before
                        // EndPointId. Example: a row (7, end point 12, type 3, agent 5) adds end
                        // point 12 to view 7's EndPoints, with its type and agent set on it.
                        var currentLogView = lvD[logViewId];

                        endPoint.EndPointType = ept;
                        endPoint.LogAgent = logAgent;

                        currentLogView.EndPoints.Add(endPoint);

                        // The return value is thrown away; the map works through its side effect,
                        // and ToList forces it to run for every row.
                        return 1;
                    },
                    "EndPointId, EndPointTypeId, LogAgentId"
                ).ToList();
            })
            // Integration(no read method needed, as we fetch from JSON in the classes or Class).,
            ,
            null
            // Message Types(no read method needed, as we fetch from JSON in the classes or Class).,
            ,
            null
            // Roles.
            ,
            null
            // Services.
            ,
            new ReadMethod<LogView>((tpl, lvD, g) =>
            {
                //Service
                g.Read<int, Service, ConfigSystem, int>
                (
                    (logViewId, service, system) =>
                    {
                        // Each row yields a service and its system; the system is set on the
                        // service before it is added to that view's Services.
                        var currentLogView = lvD[logViewId];

                        service.System = system;

                        currentLogView.Services.Add(service);

                        return 1;
                    },
                    "ServiceId, SystemId"
                ).ToList();
            }),
            null);

        // Appended only while the cache is first built, so these entries are added once and follow
        // the six entries above.
        _dataToFetch.AddRange(
            new List<QueryMultiSelectData<LogView>>
            {
                MakeReadMethod<LogView, UserInRole>(
                    new ReadMethod<LogView>((tpl, lvD, g) =>
                    {
                        //This will make sure that we attach all users to the correct place.
                        g.Read<int, UserInRole, int>
                        (
                            (id, uir) =>
                            {
                                // Splitting on RoleId makes the UserInRole part start at that
                                // column. A user whose RoleId matches no role already on view id
                                // is skipped.
                                var role = lvD[id].Roles.FirstOrDefault(r => r.RoleId == uir.RoleId);
                                if (role != null)
                                {
                                    // Users is created on first use, so a role with no user rows
                                    // keeps whatever Users value it had.
                                    if (role.Users == null) role.Users = new List<User>();

                                    role.Users.Add(uir);
                                }

                                return 1;
                            },
                            "RoleId"
                        ).ToList();
                    }), null, null, null),

                //Logagents
                MakeReadMethod<LogView, LogAgent>(null, null, null, null),

                // TimeInterval configurations.
                MakeReadMethod<LogView, TimeIntervalConfig>(null, null, null, null),

                //Tags or ArticleTags.
                MakeReadMethod<LogView, ArticleTag>(null, "ArticleTagId", null, "Tags"),

                // Customized Columns
                MakeReadMethod<LogView, List<DisplayField>>((tpl, lvD, g) =>
                {
                    // Clear the Customized Columns as we get a copy of all...
                    foreach (var logViewKeyValuePair in lvD)
                        logViewKeyValuePair.Value.CustomizedColumns =
                            new List<DisplayField>();
                }, null, null, null)
            }
        );

        return _dataToFetch;
    }

    /// <summary>
    ///     Inserts the end points in message view.
    /// </summary>
    /// <param name="logView">The log view.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    private void InsertEndPointsInMessageView(LogView logView, Guid correlationId)
    {
        // Returns early on null or empty. Otherwise it runs one insert procedure call per end
        // point, carrying its ArtifactRenaming.
        if (logView.EndPoints == null || logView.EndPoints.Count == 0) return;

        foreach (var endPoint in logView.EndPoints)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@endPointId", endPoint.EndPointId);
            parameters.Add("@messageViewId", logView.LogViewId);
            parameters.Add("@artifactRenaming", endPoint.ArtifactRenaming);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            Execute(parameters, "cnfg_EndPointsInMessageViews_Insert");
        }
    }

    /// <summary>
    ///     Inserts the message types in message view.
    /// </summary>
    /// <param name="logView">The log view.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    private void InsertMessageTypesInMessageView(LogView logView, Guid correlationId)
    {
        // Uses the same per-item pattern as the end points, calling the message-type insert
        // procedure once per entry.
        if (logView.MessageTypes == null || logView.MessageTypes.Count == 0) return;

        foreach (var systemType in logView.MessageTypes)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@messageTypeId", systemType.MessageTypeId);
            parameters.Add("@messageViewId", logView.LogViewId);
            parameters.Add("@artifactRenaming", systemType.ArtifactRenaming);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            Execute(parameters, "cnfg_MessageTypesInMessageViews_Insert");
        }
    }

    /// <summary>
    ///     Inserts the services in message view.
    /// </summary>
    /// <param name="logView">The log view.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    private void InsertServicesInMessageView(LogView logView, Guid correlationId)
    {
        // Only null is checked here; an empty list just runs the loop zero times.
        if (logView.Services == null) return;

        foreach (var service in logView.Services)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@serviceId", service.ServiceId);
            parameters.Add("@messageViewId", logView.LogViewId);
            parameters.Add("@artifactRenaming", service.ArtifactRenaming);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            Execute(parameters, "cnfg_ServicesInMessageViews_Insert");
        }
    }

    /// <summary>
    ///     Inserts the systems in message view.
    /// </summary>
    /// <param name="logView">The log view.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    private void InsertSystemsInMessageView(LogView logView, Guid correlationId)
    {
        // Sends one system link per item, each with its own ArtifactRenaming, the view id and the
        // current user.
        if (logView.Systems == null || logView.Systems.Count == 0) return;

        foreach (var system in logView.Systems)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@systemId", system.SystemId);
            parameters.Add("@messageViewId", logView.LogViewId);
            parameters.Add("@artifactRenaming", system.ArtifactRenaming);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            Execute(parameters, "cnfg_SystemsInMessageViews_Insert");
        }
    }
}
