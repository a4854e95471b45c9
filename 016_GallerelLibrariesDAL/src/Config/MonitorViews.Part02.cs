/*
 * Holds the private assembly logic for MonitorViews. It supplies grid readers that hang alarms and
 * users onto views already loaded by QueryMultiSelect, and two cached read configurations, one for
 * lists and one for a single view. It also has a row-by-row Query that rebuilds views from a
 * flattened join, and the alarm, resource and exclusion writers that Insert and Update call inside
 * their transaction. The readers depend on the views being keyed by id in the dictionary they are
 * given.
 */
using Dapper;

using static Gallerel.Libraries.DAL.Base.DataAccess;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;


namespace Gallerel.Libraries.DAL.Config
{
    public partial class MonitorViews
    {
        /// <summary>
        /// Reads one result set of rows, each holding a view id, an alarm, its recurrence and its
        /// assembly. The row is split at the AlarmId, OkTimeIntervalId and PluginGUID columns, and
        /// each alarm is attached to its view.
        /// </summary>
        private void AlarmReader(QueryMultiSelectData<MonitorView> tpl, Dictionary<int, MonitorView> mvD, SqlMapper.GridReader g)
        {
            g.Read<int, Alarm, AlarmRecurrence, AlarmAssembly, int
       >((mvId, alarm, recurrence, assembly) =>
       {
           // Rows whose view id is not in the dictionary are ignored. The recurrence and assembly
           // are set on the alarm before it is added.
           if (mvD.TryGetValue(mvId, out MonitorView mv))
           {
               alarm.Recurrence = recurrence;
               alarm.Assembly = assembly;
               mv.Alarms.Add(alarm);
           }
           return 1;
       }, splitOn: "AlarmId,OkTimeIntervalId,PluginGUID").ToList();
        }

        /// <summary>
        /// Reads rows pairing a role id with a user and adds the user to every loaded view's role
        /// with that id. The Users list is created on first use.
        /// </summary>
        private void UserReader(QueryMultiSelectData<MonitorView> tpl, Dictionary<int, MonitorView> mvD, SqlMapper.GridReader g)
        {
            g.Read<int, User, int
             >((roleId, u) =>
             {
                 // The row carries no view id, so every loaded view is searched. One user row can
                 // therefore land in several views that share the role.
                 foreach (var kv in mvD)
                 {
                     var role = kv.Value.Roles.FirstOrDefault(rr => rr.RoleId == roleId);
                     if (role != null)
                     {
                         if (role.Users == null)
                             role.Users = new List<User>();

                         role.Users.Add(u);
                     }
                 }
                 return 1;
             }, splitOn: "UserId").ToList();
        }



        List<QueryMultiSelectData<MonitorView>> _dataToFetch = null;
        /// <summary>
        /// Built on first use and cached per instance. It uses the alarm and user readers, a null
        /// role reader and a tag reader that fills the Tags property, and the list-returning
        /// selects use it.
        /// </summary>
        List<QueryMultiSelectData<MonitorView>> GetDataToFetch()
        {
            if (_dataToFetch == null)
            {
                _dataToFetch =
              MakeReadMethods<MonitorView, Alarm, Role, User>(AlarmReader, null, UserReader);
                _dataToFetch.Add(MakeReadMethod<MonitorView, ArticleTag>(null, null, null, "Tags"));
            }

            return _dataToFetch;
        }
        List<QueryMultiSelectData<MonitorView>> _dataToFetch_Single = null;
        /// <summary>
        /// Single-view configuration used by SelectById, Insert and Update. It differs from
        /// GetDataToFetch by reading roles and tags with DefaultReadMethod_List_Single.
        /// </summary>
        List<QueryMultiSelectData<MonitorView>> GetDataToFetchSingle()
        {
            if (_dataToFetch_Single == null)
            {
                _dataToFetch_Single =
            MakeReadMethods<MonitorView, Alarm, Role, User>(AlarmReader,
                DefaultReadMethod_List_Single<MonitorView, Role>, UserReader);

                _dataToFetch_Single.Add(MakeReadMethod<MonitorView, ArticleTag>(
                DefaultReadMethod_List_Single<MonitorView, ArticleTag>, string.Empty, null, "Tags"));
            }

            return _dataToFetch_Single;
        }

        /// <summary>
        /// Removes alarm links that exist in oldAlarms but not in the view's current Alarms,
        /// matched by Alarm_Id_Comparer. monitorView.Alarms must not be null here, because Except
        /// throws on a null sequence. ToList materialises the set before any deletes run.
        /// </summary>
        void DeleteAlarmsInMonitorView(MonitorView monitorView, List<Alarm> oldAlarms, Guid correlationId)
        {
            foreach (var oldAlarmWhichIsNotInCurrentMonitorView in
                oldAlarms.Except<Alarm>(monitorView.Alarms, new Alarm_Id_Comparer()).ToList())
            {

                var d = new DynamicParameters();
                d.Add("@alarmId", oldAlarmWhichIsNotInCurrentMonitorView.AlarmId.Value);
                d.Add("@messageViewId", monitorView.MonitorViewId.Value);
                d.Add("@domainUser", this.currentUser);
                d.Add("@correlationId", correlationId);

                Execute(d, "cnfg_AlarmsInMessageViews_Delete");
            }
        }

        /// <summary>
        /// Rebuilds views from a flattened join with one row per view/alarm/role/user/tag
        /// combination, split at the AlarmId, RoleId, UserId and ArticleTagId columns. Rows of one
        /// view must be contiguous. If a view's rows are interleaved with another's, it is emitted
        /// as several objects.
        /// </summary>
        IEnumerable<MonitorView> Query(DynamicParameters p, string procedureName)
        {
            MonitorView current = null;
            Role currentRole = null;
            Resource currentResource = null;

            var monitorViews = new List<MonitorView>();

            using (DbConnection cn = CreateConnection())
            {
                cn.Query<MonitorView, Alarm, Role, User, ArticleTag, MonitorView>(procedureName,
             (mv, a, r, u, at) =>
             {
                 // When you look at the resultset, you will see that 
                 // MonitorViewId will be set on each row of the result
                 // Therefore we need to build a "parent object" when
                 // MessageViewId changes (from ?->1)
                 // Then we can attach our child objects mapped in relation (spid's)


                 if (current == null || current.MonitorViewId != mv.MonitorViewId)
                 {
                     // A new parent starts with empty child lists. Resources stays empty because
                     // this query maps no resource column, and the current role is reset so users
                     // cannot attach to the previous view's role.
                     current = mv;
                     current.Alarms = new List<Alarm>();
                     current.Resources = new List<Resource>();
                     current.Roles = new List<Role>();
                     current.Tags = new List<Tag>();
                     monitorViews.Add(current);

                     // New Monitor View Object -> Reset Current Role
                     currentRole = null;

                     // New Monitor View Object -> Reset Current Resource
                     currentResource = null;
                 }

                 // Distinct AlarmId's
                 if (a != null && !current.Alarms.Any(c => c.AlarmId == a.AlarmId))
                     current.Alarms.Add(a);

                 // Distinct RoleId's within MonitorView
                 if (r != null && !current.Roles.Any(c => c.RoleId == r.RoleId))
                 {
                     // A role seen for the first time gets a fresh user collection. A repeated
                     // role becomes the current role again, so the user on this row attaches to
                     // the role on this row, and duplicates are skipped by UserId. Tags are
                     // compared by TagId against ArticleTagId and converted with
                     // ArticleTags.AsTag.
                     currentRole = r;
                     currentRole.Users = new System.Collections.ObjectModel.Collection<User>();
                     current.Roles.Add(r);
                 }
                 else if (r != null)
                     currentRole = current.Roles.First(c => c.RoleId == r.RoleId);

                 // Add User
                 if (u != null && currentRole != null && currentRole.Users.All(u2 => u2.UserId != u.UserId))
                     currentRole.Users.Add(u);

                 // Add Tag
                 if (at != null && !current.Tags.Any(v => v.TagId == at.ArticleTagId))
                     current.Tags.Add(ArticleTags.AsTag(at));

                 // The mapped value that is returned is not used, because the views are collected
                 // in monitorViews as the rows arrive.
                 return current;
             }
             , p, null, true, "AlarmId,RoleId,UserId,ArticleTagId", null, CommandType.StoredProcedure);
            }

            return monitorViews;
        }


        /// <summary>
        /// Links each alarm on the view that is not already in oldAlarms, by Alarm_Id_Comparer. It
        /// returns at once when the view has no alarms.
        /// </summary>
        void InsertAlarmsInMonitorView(MonitorView monitorView, List<Alarm> oldAlarms, Guid correlationId)
        {
            if (monitorView.Alarms == null || monitorView.Alarms.Count == 0)
                return;

            // Insert passes null here, and treating that as empty makes every alarm on the view
            // count as new.
            if (oldAlarms == null)
            {
                oldAlarms = new List<Alarm>();
                // old alarms are empty when we insert a new MonitorView.
            }


            foreach (var alarm in monitorView.Alarms)
            {
                var d = new Dapper.DynamicParameters();
                d.Add("@alarmId", alarm.AlarmId);
                d.Add("@messageViewId", monitorView.MonitorViewId);
                d.Add("@domainUser", this.currentUser);
                d.Add("@correlationId", correlationId);

                // Insert Alarm only if it is not already attached
                if (!oldAlarms.Contains(alarm, new Alarm_Id_Comparer()))
                    Execute(d, "cnfg_AlarmsInMessageViews_Insert");
            }
        }

        /// <summary>
        /// Links each id in turn with one procedure call per id. A null or empty list writes
        /// nothing, and the ids are not de-duplicated here.
        /// </summary>
        void InsertResourcesInMonitorView(List<int> resourceIds, int monitorViewId, Guid correlationId)
        {
            if (resourceIds == null || resourceIds.Count == 0)
                return;

            resourceIds.ForEach(resourceId =>
            {
                var d = new DynamicParameters();
                d.Add("@resourceId", resourceId);
                d.Add("@messageViewId", monitorViewId);
                d.Add("@domainUser", this.currentUser);
                d.Add("@correlationId", correlationId);

                Execute(d, "cnfg_ResourcesInMessageViews_Insert");
            });
        }

        /// <summary>
        /// Writes one exclusion row per excluded resource. Nothing happens when the list is null or
        /// empty.
        /// </summary>
        void InsertResourcesExcludedFromMonitorView(MonitorView monitorView, Guid correlationId)
        {
            if (monitorView.ExcludedResources == null || monitorView.ExcludedResources.Count == 0)
                return;

            foreach (var r in monitorView.ExcludedResources)
            {
                var d = new DynamicParameters();
                d.Add("@resourceId", r.ResourceId);
                d.Add("@messageViewId", monitorView.MonitorViewId);
                d.Add("@excludeNote", r.ExcludeNote);
                d.Add("@correlationId", correlationId);

                // A set end time is sent as DateTime2, and an open-ended exclusion sends null.
                if (r.ExcludeUntilDateTime.HasValue)
                    d.Add("@excludeUntilDateTime", r.ExcludeUntilDateTime, DbType.DateTime2);
                else
                    d.Add("@excludeUntilDateTime", null);

                d.Add("@domainUser", this.currentUser);

                Execute(d, "cnfg_ResourcesExcludedFromMessageViews_Insert");
            }
        }

        /// <summary>
        /// Adds the customized-column settings to the shared parameters; the enum is sent as a
        /// byte.
        /// </summary>
        DynamicParameters CreateDefaultInsertUpdateParameters(MonitorView monitorView, Guid correlationId, bool includeIsActiveAndDeleted = true)
        {
            var d = GetDefaultInsertUpdateParameters(monitorView, correlationId, includeIsActiveAndDeleted);

            d.Add("@showCustomizedColumns", (byte)monitorView.ShowCustomizedColumns);

            // The configuration id is read only in DisplayFieldConfiguration mode, so
            // CustomizedColumnsDisplayFieldConfiguration must be set then. In every other mode
            // null is sent.
            if (monitorView.ShowCustomizedColumns == CustomizedColumsConfigurationType.DisplayFieldConfiguration)
                d.Add("@customizedColumnsOnDisplayFieldConfigurationId", monitorView.CustomizedColumnsDisplayFieldConfiguration.DisplayFieldConfigurationId);
            else
                d.Add("@customizedColumnsOnDisplayFieldConfigurationId", null);

            return d;
        }

        /// <summary>
        /// Maps each row straight to a MonitorStatus. The query is buffered and turned into a list
        /// before the connection is disposed.
        /// </summary>
        private List<MonitorStatus> QueryStatus(DynamicParameters p, string pn)
        {
            using (DbConnection cn = CreateConnection())
            {
                return cn.Query<MonitorStatus>(pn, p, null, true, null, CommandType.StoredProcedure).ToList();
            }
        }
    }
}
