/*
 * Reads and writes display-field configuration through SQL Server stored procedures using Dapper.
 * Each public read builds a DynamicParameters set and hands it to Query or QueryLogView. These run
 * the procedure as a multi-mapped query and fold consecutive rows that share a DisplayFieldId into
 * one DisplayField, with its type-specific detail object attached. The internal
 * WithoutTransaction_ methods compare a new list of display fields with the previously stored one
 * and make one delete, insert or update procedure call per changed field. Every such call carries
 * the current user and a correlation id supplied by the caller. For each link table the delete
 * half and the insert-or-update half are separate methods, so a full sync needs both calls.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Sql.DAL.Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Gallerel.Libraries.DAL.Config;

public class DisplayFields : DataAccess
{
    public DisplayFields(string connectionString, string currentUser) : base(connectionString, currentUser) { }

    /// <summary>
    /// Marked obsolete with error set to true, so any call site fails to compile; it only forwards
    /// to SelectById.
    /// </summary>
    [Obsolete("Use SelectById", true)]
    public DisplayField SelectByKey(int displayFieldId) => SelectById(displayFieldId);

    /// <summary>
    /// Returns the first mapped field, or null when the procedure yields no rows; the procedure
    /// name still says SelectByKey.
    /// </summary>
    public DisplayField SelectById(int displayFieldId)
    {
        var p = new Dapper.DynamicParameters();
        p.Add("@displayFieldId", displayFieldId);

        return Query(p, "cnfg_DisplayFields_SelectByKey")
            .FirstOrDefault();
    }

    /// <summary>
    /// The enum is sent as its integer value, and null is returned when nothing matches.
    /// </summary>
    public DisplayField SelectByFieldIdAndType(int fieldId, DisplayFieldType displayFieldType)
    {
        var p = new Dapper.DynamicParameters();
        p.Add("@fieldId", fieldId);
        p.Add("@type", (int)displayFieldType);

        return Query(p, "cnfg_DisplayFields_SelectByFieldIdAndType")
            .FirstOrDefault();
    }

    /// <summary>
    /// filter is left out entirely when null or empty, while orderBy is left out when null, empty
    /// or whitespace, so a whitespace-only filter still reaches the procedure. displayFieldTypes
    /// must not be null: it is projected to ints for the displayFieldTypes table parameter, and
    /// LINQ Select throws on a null source.
    /// </summary>
    public List<DisplayField> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter, List<DisplayFieldType> displayFieldTypes, string orderBy, IEnumerable<CustomMetaDataType>? customMetaDataTypes = null, CustomMetaDataRepositoryTypes repositoryTypes = CustomMetaDataRepositoryTypes.None)
    {
        var p = new Dapper.DynamicParameters();
        p.Add("@includeDeleted", includeDeleted);
        p.Add("@numberOfItems", numberOfItems);
        p.Add("@page", page);

        if (!string.IsNullOrEmpty(filter))
        {
            p.Add("@filter", filter);
        }

        p.AddIntTable(displayFieldTypes.Select(dft => (int)dft).ToList(), "displayFieldTypes");
        // The custom metadata table and repository types are added only when customMetaDataTypes
        // is non-null.
        AddCustomMetaDataFields(p, customMetaDataTypes, repositoryTypes);

        if (!string.IsNullOrWhiteSpace(orderBy))
            p.Add("@orderBy", orderBy);

        return Query(p, "cnfg_DisplayFields_SelectAll").ToList();
    }

    /// <summary>
    /// Builds the same filter and type parameters as SelectAll, without paging or ordering, and
    /// returns the procedure's result through the base Count helper.
    /// </summary>
    public int CountAll(bool includeDeleted, string filter, List<DisplayFieldType> displayFieldTypes, IEnumerable<CustomMetaDataType>? customMetaDataTypes = null, CustomMetaDataRepositoryTypes repositoryTypes = CustomMetaDataRepositoryTypes.None)
    {
        var p = new Dapper.DynamicParameters();
        p.Add("@includeDeleted", includeDeleted);

        if (!string.IsNullOrEmpty(filter))
        {
            p.Add("@filter", filter);
        }

        p.AddIntTable(displayFieldTypes.Select(dft => (int)dft).ToList(), "displayFieldTypes");
        AddCustomMetaDataFields(p, customMetaDataTypes, repositoryTypes);

        return Count(p, "cnfg_DisplayFields_CountAll");
    }

    public List<DisplayField> SelectForDisplayFieldConfiguration(int displayFieldConfigurationId)
    {
        var p = new Dapper.DynamicParameters();
        p.Add("@displayFieldConfigurationId", displayFieldConfigurationId);

        return Query(p, "cnfg_DisplayFields_SelectByDisplayFieldConfigurationId").ToList();
    }

    public List<DisplayField> SelectForMessageView(int logViewId)
    {
        var p = new Dapper.DynamicParameters();
        p.Add("@messageViewId", logViewId);

        return Query(p, "cnfg_DisplayFields_SelectByMessageViewId").ToList();
    }

    public List<DisplayField> SelectFieldsForLogView(int logViewId)
    {
        var p = new Dapper.DynamicParameters();
        p.Add("@logViewId", logViewId);

        return Query(p, "cnfg_DisplayFields_SelectByLogViewId").ToList();
    }

    /// <summary>
    /// Uses QueryLogView, which maps only the event detail, repository, search field and event
    /// comment parts, so ResourceDetail, ResourceDynamicValue and MapifyField stay unset on these
    /// results.
    /// </summary>
    public List<DisplayField> SelectLogViewGroupBy(int logViewId)
    {
        var p = new Dapper.DynamicParameters();
        p.Add("@logViewId", logViewId);

        return QueryLogView(p, "cnfg_LogViewsGroupByDisplayFields_SelectByLogViewId").ToList();
    }

    /// <summary>
    /// Deletes the group-by link for every old field that no longer appears in
    /// logView.GroupByFields, matched with DisplayField_Id_Comparer. For example, old fields 1, 2
    /// and 3 against new field 2 issue deletes for 1 and 3. A null GroupByFields is replaced with
    /// an empty list on the passed logView itself, which then deletes every old link.
    /// oldGroupByDisplayFields must not be null, and LogViewId and each removed field's
    /// DisplayFieldId must have values, or .Value throws.
    /// </summary>
    internal void WithoutTransaction_LogViewGroupBy_Delete(LogView logView, List<DisplayField> oldGroupByDisplayFields, Guid correlationId)
    {
        if (logView.GroupByFields == null)
            logView.GroupByFields = [];

        var groupByFields = oldGroupByDisplayFields.Except<DisplayField>(logView.GroupByFields, new DisplayField_Id_Comparer()).ToList();

        foreach (var df in groupByFields)
        {
            var p = new Dapper.DynamicParameters();
            p.Add("@logViewId", logView.LogViewId.Value);
            p.Add("@displayFieldId", df.DisplayFieldId.Value);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_LogViewsGroupByDisplayFields_Delete");
        }
    }

    /// <summary>
    /// Only adds or changes links; removals are handled by
    /// WithoutTransaction_LogViewGroupBy_Delete. A null or empty GroupByFields therefore returns
    /// here without touching the database.
    /// </summary>
    internal void WithoutTransaction_LogViewGroupBy_InsertOrUpdate(LogView logView, List<DisplayField> oldGroupByDisplayFields, Guid correlationId)
    {
        if (logView.GroupByFields == null || logView.GroupByFields.Count == 0)
            return;

        if (oldGroupByDisplayFields == null)
            oldGroupByDisplayFields = [];

        foreach (var displayField in logView.GroupByFields)
        {
            var p = new Dapper.DynamicParameters();
            p.Add("@logViewId", logView.LogViewId.Value);
            p.Add("@displayFieldId", displayField.DisplayFieldId.Value);

            // A null, empty or whitespace-only renaming is stored as null.
            if (!string.IsNullOrWhiteSpace(displayField.ArtifactRenaming))
                p.Add("@artifactRenaming", displayField.ArtifactRenaming);
            else
                p.Add("@artifactRenaming", null);

            p.Add("@order", displayField.Order);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Standard_Id_Comparer cmp = new DisplayField_Id_Comparer();
            if (!oldGroupByDisplayFields.Contains(displayField, cmp))
            {
                // Insert
                Execute(p, "cnfg_LogViewsGroupByDisplayFields_Insert");
            }
            else
            {
                // Single throws if the old list holds more than one entry matching this field.
                var oldDisplayField = oldGroupByDisplayFields.Single(df => cmp.Equals(df, displayField));

                // An update is sent only when the renaming or the order changed. For example, old
                // order 2 and new order 3 with the same renaming cause one update call, while
                // equal values cause none.
                if (oldDisplayField.ArtifactRenaming != displayField.ArtifactRenaming || oldDisplayField.Order != displayField.Order)
                {
                    Execute(p, "cnfg_LogViewsGroupByDisplayFields_Update");
                }
            }
        }
    }

    /// <summary>
    /// Deletes the message-view column link for each old column missing from customizedColumns, and
    /// a null new list deletes them all. oldCustomizedColumns gets no null check, so it must be
    /// supplied.
    /// </summary>
    internal void WithoutTransaction_DeleteCustomizedColumnsInMessageView(int messageViewId, List<DisplayField> customizedColumns, List<DisplayField> oldCustomizedColumns, Guid correlationId)
    {
        if (customizedColumns == null)
            customizedColumns = [];

        var except = oldCustomizedColumns.Except<DisplayField>(customizedColumns, new DisplayField_Id_Comparer()).ToList();
        var customizedColumnsToDelete = except;

        foreach (var customizedColumn in customizedColumnsToDelete)
        {
            var p = new Dapper.DynamicParameters();
            p.Add("@displayFieldId", customizedColumn.DisplayFieldId.Value);
            p.Add("@messageViewId", messageViewId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_CustomizedColumnsInMessageViews_Delete");
        }
    }

    /// <summary>
    /// Uses the same diff as the message-view delete, against the log-view field link table;
    /// oldFields must not be null.
    /// </summary>
    internal void WithoutTransaction_DeleteFieldsInLogView(int logViewId, List<DisplayField> fields, List<DisplayField> oldFields, Guid correlationId)
    {
        if (fields == null)
            fields = [];

        var except = oldFields.Except<DisplayField>(fields, new DisplayField_Id_Comparer()).ToList();
        var fieldsToDelete = except;

        foreach (var field in fieldsToDelete)
        {
            var p = new Dapper.DynamicParameters();
            p.Add("@displayFieldId", field.DisplayFieldId.Value);
            p.Add("@logViewId", logViewId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_DisplayFieldsInLogViews_Delete");
        }
    }

    /// <summary>
    /// Inserts columns that are absent from the old list and updates matched ones whose order or
    /// renaming changed. Deletions belong to
    /// WithoutTransaction_DeleteCustomizedColumnsInMessageView.
    /// </summary>
    internal void WithoutTransaction_InsertOrUpdateCustomizedColumnsInMessageView(int messageViewId, List<DisplayField> customizedColumns, List<DisplayField> oldCustomizedColumns, Guid correlationId)
    {
        if (customizedColumns == null || customizedColumns.Count == 0)
            return;

        if (oldCustomizedColumns == null)
            oldCustomizedColumns = [];

        Standard_Id_Comparer cmp = new DisplayField_Id_Comparer();

        foreach (var displayField in customizedColumns)
        {
            var p = new Dapper.DynamicParameters();
            // Unlike the group-by path, the nullable id and the renaming are sent as they are,
            // without .Value or any blank-to-null conversion.
            p.Add("@displayFieldId", displayField.DisplayFieldId);
            p.Add("@messageViewId", messageViewId);
            p.Add("@order", displayField.Order);
            p.Add("@artifactRenaming", displayField.ArtifactRenaming);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // FirstOrDefault takes the first match, so duplicates in the old list do not throw
            // here as Single does in the group-by path.
            var oldDisplayField = oldCustomizedColumns.FirstOrDefault(d => cmp.Equals(displayField, d));
            if (oldDisplayField == null)
            {
                // Insert
                Execute(p, "cnfg_CustomizedColumnsInMessageViews_Insert");
            }
            else
            {
                // An update is sent when the order differs or when Strings.Compare returns false
                // for the old and new renamings.
                if (oldDisplayField.Order != displayField.Order || !Strings.Compare(oldDisplayField.ArtifactRenaming, displayField.ArtifactRenaming, false))
                {
                    Execute(p, "cnfg_CustomizedColumnsInMessageViews_Update");
                }
            }
        }
    }

    /// <summary>
    /// Mirrors the message-view insert-or-update, but this link carries no order, so only a
    /// renaming change leads to an update.
    /// </summary>
    internal void WithoutTransaction_InsertOrUpdateFieldsInLogView(int logViewId, List<DisplayField> fields, List<DisplayField> oldFields, Guid correlationId)
    {
        if (fields == null || fields.Count == 0)
            return;

        if (oldFields == null)
            oldFields = [];

        Standard_Id_Comparer cmp = new DisplayField_Id_Comparer();

        foreach (var displayField in fields)
        {
            var p = new Dapper.DynamicParameters();
            p.Add("@displayFieldId", displayField.DisplayFieldId);
            p.Add("@logViewId", logViewId);
            p.Add("@artifactRenaming", displayField.ArtifactRenaming);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            var oldDisplayField = oldFields.FirstOrDefault(d => cmp.Equals(displayField, d));
            if (oldDisplayField == null)
            {
                // Insert
                Execute(p, "cnfg_DisplayFieldsInLogViews_Insert");
            }
            else
            {
                if (!Strings.Compare(oldDisplayField.ArtifactRenaming, displayField.ArtifactRenaming, false))
                {
                    Execute(p, "cnfg_DisplayFieldsInLogViews_Update");
                }
            }
        }
    }

    /// <summary>
    /// Returns one page of fields plus two counts, both read from output parameters after the query
    /// has run.
    /// </summary>
    public List<DisplayField> SelectByLogViewIdPaged(int? logViewId, bool includeDeleted, int? displayFieldType, string filter, bool isAdmin, int? numberOfItems, int? page, bool includeGroupBy, bool includeColumnConfiguration, bool includeRestrictions, bool forGroupBy, bool matchOnDisplayName, out int totalCount, out int unfilteredCount)
    {
        var p = new Dapper.DynamicParameters();
        p.Add("@logViewId", logViewId);
        p.Add("@includeDeleted", includeDeleted);
        p.Add("@displayFieldType", displayFieldType);
        if (!string.IsNullOrEmpty(filter))
        {
            p.Add("@filter", filter);
        }
        p.Add("@isAdmin", isAdmin);
        // Null paging values are sent as -1, so the procedure never receives NULL for them.
        p.Add("@numberOfItems", numberOfItems ?? -1);
        p.Add("@page", page ?? -1);
        p.Add("@includeGroupBy", includeGroupBy);
        p.Add("@includeColumnConfiguration", includeColumnConfiguration);
        p.Add("@includeRestrictions", includeRestrictions);
        p.Add("@forGroupBy", forGroupBy);
        p.Add("@matchOnDisplayName", matchOnDisplayName);
        // Output parameters are declared as Int32 with no value, and the procedure fills them.
        p.Add("@totalCount", dbType: DbType.Int32, direction: ParameterDirection.Output);
        p.Add("@unfilteredCount", dbType: DbType.Int32, direction: ParameterDirection.Output);

        var result = Query(p, "cnfg_DisplayFields_SelectByLogViewIdPaged").ToList();
        // Read only after ToList has consumed the whole result set, since SQL Server output values
        // are not available before that.
        totalCount = p.Get<int>("@totalCount");
        unfilteredCount = p.Get<int>("@unfilteredCount");
        return result;
    }

    /// <summary>
    /// Every lookup key is nullable and passed through as it is, so the procedure decides which
    /// keys narrow the search; the first mapped field or null is returned.
    /// </summary>
    public DisplayField SelectSingleByLogViewId(int? logViewId, bool includeDeleted, int? displayFieldId, int? fieldId, int? displayFieldType, bool includeGroupBy, bool includeColumnConfiguration, bool includeRestrictions)
    {
        var p = new Dapper.DynamicParameters();
        p.Add("@logViewId", logViewId);
        p.Add("@displayFieldId", displayFieldId);
        p.Add("@fieldId", fieldId);
        p.Add("@displayFieldType", displayFieldType);
        p.Add("@includeDeleted", includeDeleted);
        p.Add("@includeGroupBy", includeGroupBy);
        p.Add("@includeColumnConfiguration", includeColumnConfiguration);
        p.Add("@includeRestrictions", includeRestrictions);

        return Query(p, "cnfg_DisplayFields_SelectSingleByLogViewId")
            .FirstOrDefault();
    }

    /// <summary>
    /// Each row starts a new DisplayField only when its DisplayFieldId differs from the previous
    /// row's. The procedure must therefore return the rows for one field next to each other, or
    /// that field appears twice in the result. Details from continuing rows are attached to the
    /// first instance, which is the one held in the list.
    /// </summary>
    private IEnumerable<DisplayField> Query(Dapper.DynamicParameters p, string procedureName)
    {
        DisplayField current = null;

        var displayFields = new List<DisplayField>();

        using (var connection = CreateConnection())
        {
            var _connection = AsSqlConnection(connection);

            // The returned enumerable is unused, and results are collected in displayFields
            // through the closure. buffered true makes every row pass through the callback before
            // the connection is disposed. Each splitOn name marks the column where the next
            // generic type begins, in the same order as the type arguments, so renaming any of
            // those columns in the procedure breaks the split.
            var query = _connection.Query<DisplayField, EventDetail, Repository, SearchField, SearchFieldDataType, EventComment, ResourceDetail, ResourceDynamicValue, MapifyField, DisplayField>(procedureName,
                (df, ed, r, sf, sfdt, ec, rd, rdv, mf) =>
                {
                    // Rows with ids 5, 5 and 7 yield two fields, and the second row only adds
                    // details to field 5.
                    if (current == null || current.DisplayFieldId != df.DisplayFieldId)
                    {
                        displayFields.Add(df);
                        current = df;
                    }

                    // Each part is attached only when it is non-null and matches the field's
                    // DisplayFieldType, so a repository on the row of an EventDetail field leaves
                    // Repository unset.
                    if (ed != null && current.DisplayFieldType == DisplayFieldType.EventDetail)
                    {
                        current.EventDetail = ed;
                    }
                    if (r != null && current.DisplayFieldType == DisplayFieldType.Repository)
                    {
                        current.Repository = r;
                    }
                    if (sf != null && current.DisplayFieldType == DisplayFieldType.SearchField)
                    {
                        current.SearchField = sf;
                        // The data type is assigned as it is, so it can be null even when the
                        // search field is present.
                        current.SearchField.SearchFieldDataType = sfdt;
                    }
                    if (ec != null && current.DisplayFieldType == DisplayFieldType.EventComment)
                    {
                        current.EventComment = ec;
                    }
                    if (rd != null && current.DisplayFieldType == DisplayFieldType.ResourceDetail)
                    {
                        current.ResourceDetail = rd;
                    }
                    if (rdv != null && current.DisplayFieldType == DisplayFieldType.ResourceDynamicValue)
                    {
                        current.ResourceDynamicValue = rdv;
                    }
                    if (mf != null && current.DisplayFieldType == DisplayFieldType.MapifyField)
                    {
                        current.MapifyField = mf;
                    }

                    return df;
                },
                    p,
                    commandType: CommandType.StoredProcedure,
                    buffered: true,
                    splitOn: "EventDetailId,RepositoryId,SearchFieldId,SearchFieldDataTypeId,EventCommentId,ResourceDetailId,ResourceDynamicValueId,MapifyFieldId");
        }

        return displayFields;
    }

    /// <summary>
    /// Uses the same folding as Query, limited to six types and five split columns, for procedures
    /// that return no resource or Mapify columns.
    /// </summary>
    private IEnumerable<DisplayField> QueryLogView(Dapper.DynamicParameters p, string procedureName)
    {
        DisplayField current = null;

        var displayFields = new List<DisplayField>();

        using (var connection = CreateConnection())
        {
            var _connection = AsSqlConnection(connection);

            var query = _connection.Query<DisplayField, EventDetail, Repository, SearchField, SearchFieldDataType, EventComment, DisplayField>(procedureName,
                (df, ed, r, sf, sfdt, ec) =>
                {
                    if (current == null || current.DisplayFieldId != df.DisplayFieldId)
                    {
                        displayFields.Add(df);
                        current = df;
                    }

                    if (ed != null && current.DisplayFieldType == DisplayFieldType.EventDetail)
                    {
                        current.EventDetail = ed;
                    }
                    if (r != null && current.DisplayFieldType == DisplayFieldType.Repository)
                    {
                        current.Repository = r;
                    }
                    if (sf != null && current.DisplayFieldType == DisplayFieldType.SearchField)
                    {
                        current.SearchField = sf;
                        current.SearchField.SearchFieldDataType = sfdt;
                    }
                    if (ec != null && current.DisplayFieldType == DisplayFieldType.EventComment)
                    {
                        current.EventComment = ec;
                    }

                    return df;
                },
                    p,
                    commandType: CommandType.StoredProcedure,
                    buffered: true,
                    splitOn: "EventDetailId,RepositoryId,SearchFieldId,SearchFieldDataTypeId,EventCommentId");
        }

        return displayFields;
    }

    /// <summary>
    /// Adds the custom metadata fields of the given data types on the given repository types to the
    /// listed fields; null adds none.
    /// </summary>
    private static void AddCustomMetaDataFields(Dapper.DynamicParameters p, IEnumerable<CustomMetaDataType>? customMetaDataTypes, CustomMetaDataRepositoryTypes repositoryTypes)
    {
        // With no types, neither the table nor the repository types are sent, so repositoryTypes
        // is ignored.
        if (customMetaDataTypes == null)
        {
            return;
        }

        // The enum values travel as ints in the customMetaDataTypes table, and the repository
        // types go as one combined int.
        p.AddIntTable(customMetaDataTypes.Select(type => (int)type).ToList(), "customMetaDataTypes");
        p.Add("@customMetaDataRepositoryTypes", (int)repositoryTypes);
    }
}
