/*
 * Reads and writes monitor views and their related rows through stored procedures, using Dapper on
 * connections from the base data-access class. Reads come in three forms: flat or light lists,
 * counts with matching filters, and full views whose alarms, roles, users and tags are assembled
 * by the Query and QueryMultiSelect helpers in the second part. Insert and Update run inside one
 * TransactionScope and drive several other data-access objects built from the same connection
 * string and user. Update first snapshots the current roles, alarms, display fields and tags,
 * deletes whatever the incoming view no longer holds, then inserts what is new. Status history is
 * written as a table-valued batch and read back as four result sets that are stitched together per
 * view.
 */
using Dapper;

using static Gallerel.Libraries.DAL.Base.DataAccess;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    /// MonitorViews
    /// </summary>
    public partial class MonitorViews : Base.MessageViews
    {
        /// <summary>
        /// Nothing is stored here; connectionString and currentUser go to the base class, and
        /// Insert and Update pass them on to the other data-access objects they create.
        /// </summary>
        public MonitorViews(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        #region Read


        public IEnumerable<MonitorView> SelectAll(bool includeDeleted)
        {
            var d = new DynamicParameters();
            d.Add("@includeDeleted", includeDeleted);
            return Query(d, "cnfg_MonitorViews_SelectAll");
        }
        /// <summary>
        /// Paged variant that builds its parameters and then uses the same Query assembly as the
        /// unpaged overload.
        /// </summary>
        public IEnumerable<MonitorView> SelectAll(
            bool includeDeleted,
            int numberOfItems,
            int page,
            string filter = "",
            int? statusCode = null,
            int? integrationId = null,
            string orderBy = null,
            List<int> tagIds = null)
        {
            var d = new DynamicParameters();
            d.Add("@includeDeleted", includeDeleted);
            d.Add("@numberOfItems", numberOfItems);
            d.Add("@page", page);
            // The filter text goes out as @s here and in CountAll, while the light, agent and role
            // variants send it as @filter. An empty string and null are both left out, so the
            // procedure falls back to its own default.
            if (!string.IsNullOrEmpty(filter))
                d.Add("@s", filter);

            if (statusCode.HasValue)
                d.Add("@statusCode", statusCode.Value);

            if (integrationId.HasValue)
                d.Add("@integrationId", integrationId.Value);

            if (!string.IsNullOrWhiteSpace(orderBy))
                d.Add("@orderBy", orderBy);

            // Tag ids are sent as an integer table-valued parameter; AddIntTable receives the list
            // even when tagIds is null.
            d.AddIntTable(tagIds, "tagIds");

            return Query(d, "cnfg_MonitorViews_SelectAll");
        }
        /// <summary>
        /// Light listing with the same filters as the paged SelectAll, but it calls a different
        /// procedure and maps the rows through QueryLightWithTags instead of the multi-level Query.
        /// </summary>
        public List<MonitorView> SelectAllLight(
        bool includeDeleted,
        int numberOfItems,
        int page,
        string filter = "",
        int? statusCode = null,
        int? integrationId = null,
        string orderBy = null,
        List<int> tagIds = null)
        {
            var d = new DynamicParameters();
            d.Add("@includeDeleted", includeDeleted);
            d.Add("@numberOfItems", numberOfItems);
            d.Add("@page", page);
            // This procedure takes the filter as @filter, not @s.
            if (!string.IsNullOrEmpty(filter))
                d.Add("@filter", filter);

            if (!string.IsNullOrWhiteSpace(orderBy))
                d.Add("@orderBy", orderBy);

            if (statusCode.HasValue)
                d.Add("@statusCode", statusCode.Value);

            if (integrationId.HasValue)
                d.Add("@integrationId", integrationId.Value);

            d.AddIntTable(tagIds, "tagIds");

            return QueryLightWithTags<MonitorView>(d, "cnfg_MonitorViews_SelectAllLight");
        }

        /// <summary>
        /// Maps each row straight to a MonitorView, so alarms, roles and tags are not filled in,
        /// unlike the Query-based selects.
        /// </summary>
        public List<MonitorView> SelectAllByMonitorAgentId(int monitorAgentId, bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = null)
        {
            var d = new DynamicParameters();
            d.Add("@monitorAgentId", monitorAgentId);
            d.Add("@includeDeleted", includeDeleted);
            d.Add("@numberOfItems", numberOfItems);
            d.Add("@page", page);
            if (!string.IsNullOrEmpty(filter))
                d.Add("@filter", filter);

            if (!string.IsNullOrWhiteSpace(orderBy))
                d.Add("@orderBy", orderBy);

            List<MonitorView> result = null;
            // The query is buffered (the true argument) and then turned into a list, so every row
            // is read before the using block disposes the connection.
            using (DbConnection cn = CreateConnection())
            {
                result = cn.Query<MonitorView>("cnfg_MonitorViews_SelectAllByMonitorAgentId"
                    , d, null, true, null, CommandType.StoredProcedure).ToList();
            }
            return result;
        }
        public int CountAllByMonitorAgentId(int monitorAgentId, bool includeDeleted, string filter = "")
        {
            var d = new DynamicParameters();
            d.Add("@monitorAgentId", monitorAgentId);
            d.Add("@includeDeleted", includeDeleted);
            if (!string.IsNullOrEmpty(filter))
                d.Add("@filter", filter);

            return Count(d, "cnfg_MonitorViews_CountAllByMonitorAgentId");
        }
        public int CountAll(bool includeDeleted,
            string filter = "",
            int? statusCode = null,
            int? integrationId = null,
            List<int> tagIds = null)
        {
            var d = new DynamicParameters();
            d.Add("@includeDeleted", includeDeleted);

            if (!string.IsNullOrEmpty(filter))
                d.Add("@s", filter);

            if (statusCode.HasValue)
                d.Add("@statusCode", statusCode.Value);

            if (integrationId.HasValue)
                d.Add("@integrationId", integrationId.Value);

            d.AddIntTable(tagIds, "tagIds");

            return Count(d, "cnfg_MonitorViews_CountAll");
        }
        /// <summary>
        /// Returns flat status rows, mapped one per row by QueryStatus.
        /// </summary>
        public List<MonitorStatus> SelectStatusAll(bool includeDeleted)
        {
            var d = new DynamicParameters();
            d.Add("@includeDeleted", includeDeleted);
            return QueryStatus(d, "cnfg_MonitorViews_Status_SelectAll");
        }
        /// <summary>
        /// Role ids are sent as an id table, so the procedure decides which views the roles may
        /// see.
        /// </summary>
        public List<MonitorStatus> SelectStatusByRoles(List<int> roleIds)
        {
            var d = new DynamicParameters();
            d.AddIdTable(roleIds, "roleIds");

            return QueryStatus(d, "cnfg_MonitorViews_Status_SelectByRoles");
        }

        /// <summary>
        /// Select all MonitorViews that should be evaluated by AlarmAutoPilot as Alarms with recurrence.
        /// </summary>
        /// <returns>List of MonitorViews including Alarm configuration.</returns>
        public List<MonitorView> SelectByRecurrence()
        {
            // The procedure needs no inputs, so an empty parameter set is passed, and the full
            // Query assembly supplies each view's alarms.
            var d = new DynamicParameters();

            return Query(d, "cnfg_MonitorViews_SelectByAlarmRecurrence").ToList();
        }
        /// <summary>
        /// Because Obsolete is given true, any call to this member is a compile error. The body
        /// would only forward to SelectById, and `.Value` throws InvalidOperationException on a
        /// null id.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public MonitorView SelectByKey(int? monitorViewId) => SelectById(monitorViewId!.Value);

        /// <summary>
        /// Loads one fully populated view through the single-view read configuration.
        /// SingleOrDefault returns null when no row matches and throws if the procedure yields more
        /// than one view.
        /// </summary>
        public MonitorView SelectById(int monitorViewId)
        {
            var d = new DynamicParameters();
            // The procedure's key parameter is named @messageViewId, the base naming, not
            // @monitorViewId.
            d.Add("@messageViewId", monitorViewId);
            return QueryMultiSelect(d, "cnfg_MonitorViews_SelectByKey"
                , GetDataToFetchSingle(), m => m.MonitorViewId!.Value, null).SingleOrDefault();
        }
        /// <summary>
        /// Uses the multi-level Query, so the match includes its children. SingleOrDefault gives
        /// null when no view has the name and throws when two views share it.
        /// </summary>
        public MonitorView SelectByName(string name)
        {
            var d = new DynamicParameters();
            d.Add("@name", name);
            return Query(d, "cnfg_MonitorViews_SelectByName").SingleOrDefault();
        }
        #endregion
        #region Create - Update
        /// <summary>
        /// Creates the view and all of its child links in one transaction, then returns a fresh
        /// read of the stored view.
        /// </summary>
        public MonitorView Insert(MonitorView monitorView, Guid correlationId)
        {
            // The false flag leaves out the IsActive and Deleted parameters on insert, which
            // Update does include.
            var d = CreateDefaultInsertUpdateParameters(monitorView, correlationId, false);

            DisplayFields dfDal = new DisplayFields(this.connectionString, this.currentUser);
            MonitorAgents monitorAgentsDal = new MonitorAgents(this.connectionString, this.currentUser);
            Roles rolesDal = new Roles(this.connectionString, this.currentUser);
            Permissions permissionsDal = new Permissions(this.connectionString, this.currentUser);
            ArticleTags articleTagsDal = new ArticleTags(this.connectionString, this.currentUser);

            MonitorView item;
            // Every write below, and the calls made on the other data-access objects, join this
            // ambient transaction. If anything throws before Complete, disposing the scope rolls
            // all of them back.
            using (TransactionScope ts = new TransactionScope())
            {
                var monitorViewResult = QueryMultiSelect(d, "cnfg_MonitorViews_Insert"
                    , GetDataToFetchSingle(), m => m.MonitorViewId!.Value, null).SingleOrDefault();
                // The new id is copied onto the caller's object before any child rows are written,
                // because every following call reads monitorView.MonitorViewId.
                monitorView.MonitorViewId = monitorViewResult.MonitorViewId;


                // Passing null as the current roles means there is nothing existing to compare
                // against, so every role and permission on the view is written.
                InsertOrUpdateRolesAndPermissions(monitorView, null, rolesDal, permissionsDal, correlationId);

                // Insert Customized columns
                // Use without transaction because we are already in a transaction
                dfDal.WithoutTransaction_InsertOrUpdateCustomizedColumnsInMessageView(monitorView.MonitorViewId!.Value, monitorView.CustomizedColumns, null, correlationId);

                UpdateFilteredResources(monitorView.MonitorViewId!.Value, monitorView.FilteredResources, correlationId);

                // When Resources is null the `?.` yields null, and InsertResourcesInMonitorView
                // returns without writing anything.
                this.InsertResourcesInMonitorView(monitorView.Resources?.Select(c => c.GetItemId()!.Value).ToList(), monitorView.MonitorViewId!.Value, correlationId);

                // A null old-alarm list makes every alarm on the view count as new.
                this.InsertAlarmsInMonitorView(monitorView, null, correlationId);

                // Insert Excluded resources
                InsertResourcesExcludedFromMonitorView(monitorView, correlationId);

                // Integrations id List
                InsertIntegrationsInMessageView(monitorView.MonitorViewId, monitorView.Integrations, correlationId);

                // Tags
                articleTagsDal.InsertOrUpdateTagsInMessageView(monitorView.MonitorViewId!.Value, ArticleTags.AsArticleTags(monitorView.Tags), null, correlationId);

                // The read happens inside the scope, after all child writes, so the returned view
                // shows the committed state including generated child ids.
                item = SelectById(monitorViewResult.MonitorViewId!.Value);

                // Complete marks the transaction to commit when the scope is disposed at the end
                // of the using block.
                ts.Complete();
            }

            return item;
        }


        /// <summary>
        /// Brings the stored view in line with the given object. Children that are gone are
        /// deleted, the view row is updated, and new or changed children are inserted, all in one
        /// transaction. The result is re-read afterwards.
        /// </summary>
        public MonitorView Update(MonitorView monitorView, Guid correlationId)
        {
            Alarms alarmsDal = new Alarms(this.connectionString, this.currentUser);
            DisplayFields dfDal = new DisplayFields(this.connectionString, this.currentUser);
            MonitorAgents monitorAgentsDal = new MonitorAgents(this.connectionString, this.currentUser);
            Roles rolesDal = new Roles(this.connectionString, this.currentUser);
            Permissions permissionsDal = new Permissions(this.connectionString, this.currentUser);
            ArticleTags articleTagsDal = new ArticleTags(this.connectionString, this.currentUser);

            var d = CreateDefaultInsertUpdateParameters(monitorView, correlationId);
            // Update identifies the row by @messageViewId on top of the shared insert/update
            // parameters.
            d.Add("@messageViewId", monitorView.MonitorViewId);

            using (TransactionScope ts = new TransactionScope())
            {

                // The current roles, alarms, display fields and tags are read before any delete.
                // The delete and insert steps below both compare against this same snapshot, so
                // rows deleted here are not treated as still present when the inserts run.
                var currentRoles = Gallerel.Libraries.DAL.Base.MessageViews.SelectRoles(monitorView, rolesDal, permissionsDal);
                var currentAlarms = alarmsDal.SelectForMonitorView(monitorView.MonitorViewId!.Value);
                var currentDisplayFields = dfDal.SelectForMessageView(monitorView.MonitorViewId!.Value);
                var currentTags = articleTagsDal.SelectByMessageViewId(monitorView.MonitorViewId!.Value, true);
                // Removes tags that are in currentTags but no longer on the view; the matching
                // insert near the end adds the new ones.
                articleTagsDal.DeleteTagsInMessageView(monitorView.MonitorViewId!.Value, ArticleTags.AsArticleTags(monitorView.Tags), currentTags, correlationId);

                DeleteRolesAndPermissions(monitorView, currentRoles, rolesDal, permissionsDal, correlationId);

                DeleteAlarmsInMonitorView(monitorView, currentAlarms, correlationId);

                // Delete Customized columns
                // Use without transaction because we are already in a transaction
                dfDal.WithoutTransaction_DeleteCustomizedColumnsInMessageView(monitorView.MonitorViewId!.Value, monitorView.CustomizedColumns, currentDisplayFields, correlationId);


                // Deletes included resources the view no longer lists and returns through the out
                // parameter the ids that still need inserting.
                DeleteResourcesInMessageViews(monitorView, correlationId, out var resourcesToInsert);

                // The update procedure's returned view is discarded, because the method re-reads
                // the view after the transaction.
                QueryMultiSelect(d, "cnfg_MonitorViews_Update"
                    , GetDataToFetchSingle(), m => m.MonitorViewId!.Value, null).SingleOrDefault();

                UpdateFilteredResources(monitorView.MonitorViewId!.Value, monitorView.FilteredResources, correlationId);

                // Given currentRoles, this step only has to add or change what differs from the
                // snapshot taken before the deletes.
                InsertOrUpdateRolesAndPermissions(monitorView, currentRoles, rolesDal, permissionsDal, correlationId);

                this.InsertAlarmsInMonitorView(monitorView, currentAlarms, correlationId);

                // Insert Customized columns
                // Use without transaction because we are already in a transaction
                dfDal.WithoutTransaction_InsertOrUpdateCustomizedColumnsInMessageView(monitorView.MonitorViewId!.Value, monitorView.CustomizedColumns, currentDisplayFields, correlationId);

                // Only the resource ids computed by DeleteResourcesInMessageViews are inserted, so
                // existing links are not duplicated.
                this.InsertResourcesInMonitorView(resourcesToInsert, monitorView.MonitorViewId!.Value, correlationId);

                // Insert Excluded resources
                InsertResourcesExcludedFromMonitorView(monitorView, correlationId);

                // Integrations id List
                InsertIntegrationsInMessageView(monitorView.MonitorViewId, monitorView.Integrations, correlationId);

                // Tags
                articleTagsDal.InsertOrUpdateTagsInMessageView(monitorView.MonitorViewId!.Value, ArticleTags.AsArticleTags(monitorView.Tags), currentTags, correlationId);

                ts.Complete();
            }

            // The final read runs after the scope is disposed, outside the transaction.
            return SelectById(monitorView.MonitorViewId!.Value);

        }

        /// <summary>
        /// Reads the stored filter rules for a view, one ResourcesInMonitorViews per row, with no
        /// child objects.
        /// </summary>
        public List<ResourcesInMonitorViews> GetFilteredResourcesByMonitorViewId(int monitorViewId)
        {
            var d = new DynamicParameters();
            d.Add("@monitorViewId", monitorViewId);

            using (DbConnection cn = CreateConnection())
            {
                return cn.Query<ResourcesInMonitorViews>("cnfg_ResourcesFilteredInMonitorViews_SelectByMonitorViewId"
                    , d, null, true, null, CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Synchronises a view's filter rules with the given list in three passes: update, delete,
        /// insert. Rows are matched by id through Standard_Id_Comparer.
        /// </summary>
        private void UpdateFilteredResources(int monitorViewId, List<ResourcesInMonitorViews> filteredResources, Guid correlationId)
        {
            // A null list leaves the stored rules unchanged. An empty list instead deletes every
            // stored rule, because nothing is left to match in the delete pass.
            if (filteredResources == null)
                return;

            // The owning id is stamped onto every incoming rule, including new ones without an id.
            filteredResources.ForEach(i => i.MonitorViewId = monitorViewId);

            // The stored rules are read once, before any writes, so the three passes all compare
            // against the same set.
            var currentFilteredInMonitorViews = GetFilteredResourcesByMonitorViewId(monitorViewId);

            // Update Current
            var fiosToUpdate = filteredResources.Where(i => i.ResourcesInMonitorViewsId.HasValue).Intersect(currentFilteredInMonitorViews, new Standard_Id_Comparer()).Select(i => (ResourcesInMonitorViews)i);

            // Updates go only to incoming rules that have an id and whose id also appears among
            // the stored rules. Intersect also yields each id once. An incoming rule whose id is
            // not stored is neither updated nor inserted.
            foreach (var fio in fiosToUpdate)
            {
                var d = new DynamicParameters();
                d.Add("@monitorViewId", monitorViewId);
                d.Add("@resourcesFilteredInMonitorViewsId", fio.ResourcesInMonitorViewsId.Value);
                d.Add("@monitorAgentId", fio.MonitorAgentId);
                d.Add("@categoryId", fio.CategoryId);
                d.Add("@applicationId", fio.ApplicationId);
                d.Add("@applicationName", fio.ApplicationName);
                d.Add("@resourceName", fio.ResourceName);
                d.Add("@exclude", fio.Exclude);
                d.Add("@domainUser", this.currentUser);
                d.Add("@correlationId", correlationId);

                Execute(d, "cnfg_ResourcesFilteredInMonitorViews_Update");
            }

            // Delete missing items
            var fiosToDelete = currentFilteredInMonitorViews.Except(filteredResources.Where(i => i.ResourcesInMonitorViewsId.HasValue), new Standard_Id_Comparer());

            // Deletes stored rules whose id is absent from the incoming rules that carry an id.
            // Example: stored ids 4 and 7 with incoming ids 7 and none: 7 is updated, 4 is deleted
            // and the rule without an id is inserted.
            foreach (var fio in fiosToDelete)
            {
                var d = new DynamicParameters();

                d.Add("@resourcesFilteredInMonitorViewsId", fio.GetItemId());
                d.Add("@domainUser", this.currentUser);
                d.Add("@correlationId", correlationId);

                Execute(d, "cnfg_ResourcesFilteredInMonitorViews_Delete");
            }

            // Insert New Items
            var fiosToInsert = filteredResources.Where(i => !i.ResourcesInMonitorViewsId.HasValue);

            // Rules without an id are new and are inserted, each as a separate procedure call.
            foreach (var fio in fiosToInsert)
            {
                var d = new DynamicParameters();
                d.Add("@monitorViewId", monitorViewId);
                d.Add("@monitorAgentId", fio.MonitorAgentId);
                d.Add("@categoryId", fio.CategoryId);
                d.Add("@applicationId", fio.ApplicationId);
                d.Add("@applicationName", fio.ApplicationName);
                d.Add("@resourceName", fio.ResourceName);
                d.Add("@exclude", fio.Exclude);
                d.Add("@domainUser", this.currentUser);
                d.Add("@correlationId", correlationId);

                Execute(d, "cnfg_ResourcesFilteredInMonitorViews_Insert");
            }

        }

        /// <summary>
        /// Compares the view's specifically included resources with the stored ones by
        /// Resource_Id_Comparer. It deletes links for the stored resources that are no longer
        /// listed and reports the listed resources that are not yet stored.
        /// </summary>
        private void DeleteResourcesInMessageViews(MonitorView monitorView, Guid correlationId, out List<int> resourcesToInsert)
        {
            Resources resourcesDal = new Resources(this.connectionString, this.currentUser);
            Applications applicationsDal = new Applications(this.connectionString, this.currentUser);
            Categories categoriesDal = new Categories(this.connectionString, this.currentUser);

            var currentResources = resourcesDal.GetSpecificallyIncludedResourcesByMonitorViewId(monitorView.MonitorViewId!.Value);
            resourcesToInsert = new List<int>();

            // When Resources is null nothing is deleted and resourcesToInsert stays empty, so the
            // included resources are left as they are.
            if (monitorView.Resources != null)
            {

                // Example: stored ids 1 and 2 with incoming ids 2 and 3 give resourcesToInsert =
                // [3], and id 1 is deleted below.
                resourcesToInsert = monitorView.Resources.Except(currentResources, new Resource_Id_Comparer()).Select(r => (int)r.GetItemId()!.Value).ToList();

                var resourcesToDelete = currentResources.Except(monitorView.Resources, new Resource_Id_Comparer());
                foreach (var r in resourcesToDelete)
                {
                    var d = new DynamicParameters();

                    d.Add("@messageViewId", monitorView.MonitorViewId!.Value);
                    d.Add("@resourceId", r.GetItemId()!.Value);
                    d.Add("@domainUser", this.currentUser);
                    d.Add("@correlationId", correlationId);

                    Execute(d, "cnfg_ResourcesInMessageViews_DeleteByResourceIdAndMessageViewId");
                }
            }
        }




        /// <summary>
        /// Runs the delete procedure for the view's id alone, with no transaction and no child
        /// cleanup in this code. Restore below calls the matching restore procedure.
        /// </summary>
        public void Delete(MonitorView monitorView, Guid correlationId)
        {
            var d = new DynamicParameters();
            d.Add("@monitorViewId", monitorView.MonitorViewId);
            d.Add("@domainUser", this.currentUser);
            d.Add("@correlationId", correlationId);

            Execute(d, "cnfg_MonitorViews_Delete");
        }

        public void Restore(MonitorView monitorView, Guid correlationId)
        {
            var d = new DynamicParameters();
            d.Add("@monitorViewId", monitorView.MonitorViewId);
            d.Add("@domainUser", this.currentUser);
            d.Add("@correlationId", correlationId);

            Execute(d, "cnfg_MonitorViews_Restore");
        }

        #endregion Create - Update
        #region SpecificSelect
        /// <summary>
        /// Role-scoped light listing. The shared paging parameters come from GetDefaultParameters,
        /// and each filter list becomes a table-valued parameter.
        /// </summary>
        public IEnumerable<MonitorView> SelectLightByRoles(
            bool includeDeleted,
            List<int> roleIds,
            int numberOfItems,
            int page,
            string filter = "",
            List<int> statusCodes = null,
            List<int> integrationIds = null,
            string orderBy = null,
            List<int> tagIds = null)
        {
            var d = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
            // Role and integration ids go through AddIdTable while status codes and tag ids go
            // through AddIntTable, so each matches the table type the procedure expects.
            d.AddIdTable(roleIds, "roleIds");
            d.AddIntTable(statusCodes, "statusCodes");
            d.AddIdTable(integrationIds, "integrationIds");
            d.AddIntTable(tagIds, "tagIds");

            return QueryLight<MonitorView>(d, "cnfg_MonitorViews_SelectLightByRoles");
        }




        /// <summary>
        /// `alarm.AlarmId.Value` throws InvalidOperationException when the alarm has no id, so only
        /// stored alarms can be passed. SelectLightByResource below needs the same of the resource
        /// id.
        /// </summary>
        public List<MonitorView> SelectLightByAlarm(Alarm alarm)
        {
            var d = new DynamicParameters();
            d.Add("@alarmId", alarm.AlarmId.Value);
            return QueryLight<MonitorView>(d, "cnfg_MonitorViews_SelectLightByAlarmId").ToList();
        }

        public List<MonitorView> SelectLightByResource(Resource resource)
        {
            var d = new DynamicParameters();
            d.Add("@resourceId", resource.ResourceId.Value);
            return QueryLight<MonitorView>(d, "cnfg_MonitorViews_SelectLightByResourceId").ToList();
        }

        public int CountByRoles(bool includeDeleted,
            List<int> roleIds,
            string filter = "",
            List<int> statusCodes = null,
            List<int> integrationIds = null,
            List<int> tagIds = null)
        {
            var d = new DynamicParameters();
            d.Add("@includeDeleted", includeDeleted);
            d.AddIdTable(roleIds, "roleIds");

            if (!string.IsNullOrEmpty(filter))
                d.Add("@filter", filter);

            d.AddIntTable(statusCodes, "statusCodes");
            d.AddIdTable(integrationIds, "integrationIds");
            d.AddIntTable(tagIds, "tagIds");

            return Count(d, "cnfg_MonitorViews_CountByRoles");
        }

        // Used to get Light MonitorViews for a List of MonitorViewIds
        public List<MonitorView> GetAllLightByIds(List<int> monitorViewIds)
        {
            var d = new DynamicParameters();
            d.AddIdTable(monitorViewIds, "monitorViewIds");

            return QueryLight<MonitorView>(d, "cnfg_MonitorViews_SelectAllLightByIds").ToList();
        }


        /// <summary>
        /// Uses the multi-view read configuration and not the single-view one, because one resource
        /// can belong to many views.
        /// </summary>
        public List<MonitorView> SelectByResource(int resourceId)
        {
            DynamicParameters d = new DynamicParameters();
            d.Add("@resourceId", resourceId);

            return QueryMultiSelect(d, "cnfg_MonitorViews_SelectByResource"
              , GetDataToFetch(), mv => mv.MonitorViewId!.Value, null);
        }

        /// <summary>
        /// Gets MonitorViews by resourceIds
        /// </summary>
        /// <param name="resourceIds">resourceIds</param>
        /// <returns>Key is resourceId, value is a list of MonitorViewIds</returns>
        public Dictionary<int, List<int>> SelectMonitorViewIdsByResources(List<int> resourceIds)
        {
            var d = new DynamicParameters();
            d.AddIdTable(resourceIds, "resourceIds");

            var result = new Dictionary<int, List<int>>();

            using (DbConnection cn = CreateConnection())
            {
                // Dapper splits each row at the MessageViewId column: the first column becomes
                // resourceId and the rest the view id. The callback only fills the dictionary, and
                // its return value is discarded. Rows (5,10), (5,11) and (7,10) give {5:[10,11],
                // 7:[10]}. Resources without rows get no key.
                cn.Query<int, int, int>("cnfg_MonitorViewIds_SelectByResources"
                    , (resourceId, monitorViewId) =>
                    {
                        if (result.ContainsKey(resourceId))
                        {
                            result[resourceId].Add(monitorViewId);
                        }
                        else
                        {
                            result[resourceId] = new List<int> { monitorViewId };
                        }

                        return 1;
                    }
                    , d, null, true, "MessageViewId", null, CommandType.StoredProcedure);
            }

            return result;
        }
        #endregion SpecificSelect

        #region Changes - Resources
        /// <summary>
        /// Removes a single resource link. Unlike the other writes, it sends no correlation id.
        /// </summary>
        public void DeleteResource(int messageViewId, int resourceId)
        {
            var d = new DynamicParameters();
            d.Add("@resourceId", resourceId);
            d.Add("@messageViewId", messageViewId);
            d.Add("@domainUser", this.currentUser);

            Execute(d, "cnfg_ResourcesInMessageViews_DeleteByResourceIdAndMessageViewId");
        }

        /// <summary>
        /// Records one exclusion for a view outside any transaction. It uses the same procedure as
        /// InsertResourcesExcludedFromMonitorView.
        /// </summary>
        public void ExcludeResource(int messageViewId, ResourceExcluded resourceToExclude)
        {
            var d = new DynamicParameters();
            d.Add("@resourceId", resourceToExclude.ResourceId);
            d.Add("@messageViewId", messageViewId);
            d.Add("@excludeNote", resourceToExclude.ExcludeNote);
            // A set end time is sent explicitly as DateTime2, and an open-ended exclusion sends
            // null.
            if (resourceToExclude.ExcludeUntilDateTime.HasValue)
                d.Add("@excludeUntilDateTime", resourceToExclude.ExcludeUntilDateTime, DbType.DateTime2);
            else
                d.Add("@excludeUntilDateTime", null);
            d.Add("@domainUser", this.currentUser);

            Execute(d, "cnfg_ResourcesExcludedFromMessageViews_Insert");
        }

        #endregion Changes - Resources

        #region StatusHistory

        /// <summary>
        /// Writes a batch of status records in one procedure call. Each enum status is cast to its
        /// integer value and sent with its view id as a pair in an integer key/value table.
        /// </summary>
        public void AddStatusHistory(IEnumerable<KeyValuePair<int, MonitorStatusCode>> monitorViewIdsStatuses)
        {
            var d = new DynamicParameters();
            d.AddIntKeyValuePairTable(monitorViewIdsStatuses.Select(kv => new KeyValuePair<int, int>(kv.Key, (int)kv.Value))
                .ToList(), "monitorIdStatuses");

            Execute(d, "cnfg_MonitorViews_StatusHistory_Insert");
        }

        /// <summary>
        /// Retrieves Monitor Views history between times.
        /// </summary>
        public List<MonitorViewStatusHistoryInTimeSpan> SelectStatusHistoryBetweenTimes(List<int> roleIds, DateTime? from = null, DateTime? to = null, int? monitorViewId = null, bool alwaysIncludePreviousAndNext = false)
        {
            // All filters are sent even when null, so the procedure itself treats a null view id
            // or a null time bound as unrestricted.
            var d = new DynamicParameters();
            d.Add("@monitorViewId", monitorViewId);
            d.Add("@from", from);
            d.Add("@to", to);
            d.AddIdTable(roleIds, "roleIds");
            d.Add("@alwaysIncludePreviousAndNext", alwaysIncludePreviousAndNext);

            // The result is keyed by view id. monitorViews is filled from the first result set
            // before the local function below reads it.
            Dictionary<int, MonitorViewStatusHistoryInTimeSpan> result = new Dictionary<int, MonitorViewStatusHistoryInTimeSpan>();
            Dictionary<int?, MonitorView> monitorViews = null;


            // Returns the bucket for the entry's view and creates it on first use. The dictionary
            // indexer throws KeyNotFoundException if an entry names a view that the first result
            // set did not return.
            MonitorViewStatusHistoryInTimeSpan CreateMonitorViewStatusHistoryItemIfNotExists(MonitorViewStatusHistory e)
            {
                if (!result.ContainsKey(e.MonitorViewId))
                {
                    result[e.MonitorViewId] =
                    new MonitorViewStatusHistoryInTimeSpan()
                    {
                        MonitorView = monitorViews[e.MonitorViewId],
                        List = new List<MonitorViewStatusHistory>()
                    };

                }

                return result[e.MonitorViewId];
            }

            using (DbConnection cn = CreateConnection())
            {
                // The procedure returns four result sets, which must be read in this order: views,
                // entries inside the range, the entry before it, and the entry after it.
                var gridReader = cn.QueryMultiple("cnfg_MonitorViews_StatusHistory_SelectBetweenTimes"
                        , d, null, null, CommandType.StoredProcedure);

                // ToDictionary throws if the same view id appears twice or a view id is null.
                monitorViews = gridReader.Read<MonitorView>().ToDictionary(mv => mv.MonitorViewId);

                // Entries in the range are appended to their view's list in the order the
                // procedure returns them.
                gridReader.Read<MonitorViewStatusHistory>().ToList()
                    .ForEach(e => CreateMonitorViewStatusHistoryItemIfNotExists(e).List.Add(e));

                // Previous and Next are single values, so if a view has several such rows, the
                // last one read wins.
                gridReader.Read<MonitorViewStatusHistory>().ToList()
                    .ForEach(e => CreateMonitorViewStatusHistoryItemIfNotExists(e).Previous = e);

                gridReader.Read<MonitorViewStatusHistory>().ToList()
                    .ForEach(e => CreateMonitorViewStatusHistoryItemIfNotExists(e).Next = e);
            }

            // Only views that have at least one entry in some history result set appear in the
            // result; views with no history are dropped.
            return result.Values.ToList();
        }

        /// <summary>
        /// Returns the latest history entries the given roles may see, mapped flat by QueryLight.
        /// </summary>
        public List<MonitorViewStatusHistory> SelectAllLatestHistory(List<int> roleIds)
        {
            var d = new DynamicParameters();
            d.AddIdTable(roleIds, "roleIds");

            return QueryLight<MonitorViewStatusHistory>(d, "cnfg_MonitorViews_StatusHistory_SelectAllLatest").ToList();
        }

        /// <summary>
        /// Only the correlation id and user are sent; the procedure itself decides what history to
        /// remove.
        /// </summary>
        public void CleanupStatusHistory(Guid correlationId)
        {
            var d = new DynamicParameters();
            d.Add("@correlationId", correlationId);
            d.Add("@domainUser", this.currentUser);

            Execute(d, "cnfg_MonitorViews_StatusHistory_Cleanup");
        }

        #endregion StatusHistory
    }
}
