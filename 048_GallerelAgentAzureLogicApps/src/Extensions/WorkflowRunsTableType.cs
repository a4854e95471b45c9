/*
 * Turns lists of DbWorkflowRun into DataTables shaped like the SQL table type
 * [dbo].[WorkflowRunsTableType] and attaches them to Dapper DynamicParameters. CreateEmpty defines
 * the columns, and Create fills one row per run. The two Add methods choose between them, so a
 * null or empty list still sends an empty table rather than no parameter. AddWorkflowRunsTable
 * passes the plain DataTable, while AddNamedWorkflowRunsTable wraps it with AsTableValuedParameter
 * and the type name.
 */
using System.Data;
using Dapper;
using Gallerel.Agent.AzureLogicApps.Models.Database;

namespace Gallerel.Agent.AzureLogicApps.Extensions;

/// <summary>
/// Helper class to create DataTables for use as table-valued parameters in Dapper queries.
/// </summary>
public static class WorkflowRunsTableType
{
    /// <summary>
    /// Creates an empty DataTable matching SQL WorkflowRunsTableType.
    /// </summary>
    public static DataTable CreateEmpty()
    {
        // SQL Server matches table-valued parameter columns by position, so the order and types
        // added here must follow the column list of [dbo].[WorkflowRunsTableType]. A column added,
        // dropped or moved here has to change there too, and in Create.
        var dt = new DataTable();

        dt.Columns.Add(new DataColumn("WorkflowRunId", typeof(Guid)));
        dt.Columns.Add(new DataColumn("WorkflowId", typeof(Guid)));
        dt.Columns.Add(new DataColumn("AzureId", typeof(string)));
        dt.Columns.Add(new DataColumn("AzureName", typeof(string)));
        dt.Columns.Add(new DataColumn("Status", typeof(string)));
        // Enum-valued properties are held in int columns, and Create casts them to their
        // underlying number when it fills the row.
        dt.Columns.Add(new DataColumn("StatusCode", typeof(int)));
        dt.Columns.Add(new DataColumn("EventHubRecords", typeof(byte[])));
        dt.Columns.Add(new DataColumn("EventHubRecordsCount", typeof(int)));
        dt.Columns.Add(new DataColumn("EventHubRecordsCountToLog", typeof(int)));
        dt.Columns.Add(new DataColumn("LoggedEventHubRecordsCount", typeof(int)));
        dt.Columns.Add(new DataColumn("StartTime", typeof(DateTime)));
        dt.Columns.Add(new DataColumn("EndTime", typeof(DateTime)));
        dt.Columns.Add(new DataColumn("Duration", typeof(double)));
        dt.Columns.Add(new DataColumn("ClientTrackingId", typeof(string)));
        dt.Columns.Add(new DataColumn("TriggerName", typeof(string)));
        dt.Columns.Add(new DataColumn("ErrorCode", typeof(string)));
        dt.Columns.Add(new DataColumn("ErrorMessage", typeof(string)));
        dt.Columns.Add(new DataColumn("IsResubmitted", typeof(bool)));
        dt.Columns.Add(new DataColumn("ResubmittedCount", typeof(int)));
        dt.Columns.Add(new DataColumn("LoggingStatus", typeof(int)));
        dt.Columns.Add(new DataColumn("LoggingErrorMessage", typeof(string)));
        dt.Columns.Add(new DataColumn("LoggingIgnore", typeof(bool)));
        dt.Columns.Add(new DataColumn("IsLogged", typeof(bool)));
        dt.Columns.Add(new DataColumn("IsDeleted", typeof(bool)));
        dt.Columns.Add(new DataColumn("Comment", typeof(string)));
        dt.Columns.Add(new DataColumn("CreatedBy", typeof(string)));
        // Created and Changed keep their offset as DateTimeOffset, while StartTime and EndTime are
        // plain DateTime columns.
        dt.Columns.Add(new DataColumn("Created", typeof(DateTimeOffset)));
        dt.Columns.Add(new DataColumn("ChangedBy", typeof(string)));
        dt.Columns.Add(new DataColumn("Changed", typeof(DateTimeOffset)));
        dt.Columns.Add(new DataColumn("IsFired", typeof(bool)));
        dt.Columns.Add(new DataColumn("TriggerStatusCode", typeof(int)));

        return dt;
    }

    /// <summary>
    /// Creates a DataTable matching SQL WorkflowRunsTableType and populates it with the provided values.
    /// </summary>
    public static DataTable Create(List<DbWorkflowRun> values)
    {
        var dt = CreateEmpty();

        // Rows follow list order. Absent optional values are written as DBNull.Value, the marker a
        // DataTable uses for a database NULL, and the object cast in each conditional gives both
        // branches one type. AzureId, AzureName, Status, CreatedBy and ChangedBy are assigned
        // without that fallback.
        foreach (var v in values)
        {
            var row = dt.NewRow();
            row["WorkflowRunId"] = v.WorkflowRunId;
            row["WorkflowId"] = v.WorkflowId;
            row["AzureId"] = v.AzureId;
            row["AzureName"] = v.AzureName;
            row["Status"] = v.Status;
            row["StatusCode"] = (int)v.StatusCode;
            row["EventHubRecords"] = v.EventHubRecords ?? (object)DBNull.Value;
            row["EventHubRecordsCount"] = v.EventHubRecordsCount;
            row["EventHubRecordsCountToLog"] = v.EventHubRecordsCountToLog;
            row["LoggedEventHubRecordsCount"] = v.LoggedEventHubRecordsCount;
            row["StartTime"] = v.StartTime;
            row["EndTime"] = v.EndTime.HasValue ? (object)v.EndTime.Value : DBNull.Value;
            row["Duration"] = v.Duration.HasValue ? (object)v.Duration.Value : DBNull.Value;
            row["ClientTrackingId"] = v.ClientTrackingId ?? (object)DBNull.Value;
            row["TriggerName"] = v.TriggerName ?? (object)DBNull.Value;
            row["ErrorCode"] = v.ErrorCode ?? (object)DBNull.Value;
            row["ErrorMessage"] = v.ErrorMessage ?? (object)DBNull.Value;
            row["IsResubmitted"] = v.IsResubmitted;
            row["ResubmittedCount"] = v.ResubmittedCount;
            row["LoggingStatus"] = (int)v.LoggingStatus;
            row["LoggingErrorMessage"] = v.LoggingErrorMessage ?? (object)DBNull.Value;
            row["LoggingIgnore"] = v.LoggingIgnore;
            row["IsLogged"] = v.IsLogged;
            row["IsDeleted"] = v.IsDeleted;
            row["Comment"] = v.Comment ?? (object)DBNull.Value;
            row["CreatedBy"] = v.CreatedBy;
            row["Created"] = v.Created;
            row["ChangedBy"] = v.ChangedBy;
            row["Changed"] = v.Changed;
            row["IsFired"] = v.IsFired;
            // TriggerStatusCode is a nullable enum: its number is stored when it is set, and
            // DBNull otherwise.
            row["TriggerStatusCode"] = v.TriggerStatusCode.HasValue ? (object)(int)v.TriggerStatusCode.Value : DBNull.Value;

            dt.Rows.Add(row);
        }

        // The table holds one row per list entry, and an empty list yields just the schema from
        // CreateEmpty.
        return dt;
    }

    /// <summary>
    /// Adds a table-valued parameter of [dbo].[WorkflowRunsTableType] to the given DynamicParameters as a plain DataTable.
    /// </summary>
    public static void AddWorkflowRunsTable(this DynamicParameters p, List<DbWorkflowRun> values, string name)
    {
        // The parameter name is passed without "@", which is prefixed here. A null or empty list
        // gets an empty table with the same columns, so the parameter is always supplied. Count()
        // is the LINQ extension and equals the list's Count.
        if (values != null && values.Count() > 0)
        {
            p.Add("@" + name, Create(values), dbType: DbType.Object);
        }
        else
        {
            p.Add("@" + name, CreateEmpty(), dbType: DbType.Object);
        }
    }

    /// <summary>
    /// Adds a table-valued parameter of [dbo].[WorkflowRunsTableType] to the given DynamicParameters using Dapper's AsTableValuedParameter API.
    /// </summary>
    public static void AddNamedWorkflowRunsTable(this DynamicParameters p, List<DbWorkflowRun> values, string name)
    {
        if (values != null && values.Count() > 0)
        {
            // AsTableValuedParameter attaches the SQL table type name to the DataTable, so Dapper
            // sends the parameter as that named type. The empty case below does the same, so both
            // paths give the command the same parameter type.
            p.Add("@" + name, Create(values).AsTableValuedParameter("[dbo].[WorkflowRunsTableType]"), dbType: DbType.Object);
        }
        else
        {
            p.Add("@" + name, CreateEmpty().AsTableValuedParameter("[dbo].[WorkflowRunsTableType]"), dbType: DbType.Object);
        }
    }
}
