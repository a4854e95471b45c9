/*
 * Reads and writes workflow history rows for a single Dynamics instance by calling SQL Server
 * stored procedures through Dapper. The constructor tries to get a connection once and stores the
 * result in CanConnect. If that fails, it logs the server and database taken from the connection
 * string. The read methods return the latest modified timestamp, row counts, or pages of rows,
 * filtered by active workflow or processing step plus a completion time. The write methods delete,
 * clear, age out or bulk insert rows. A bulk insert takes a DataTable built by
 * CreateWorkflowHistoryTableType and filled with rows from CreateDataRowFromWorkflowHistory, which
 * the caller must add to the table.
 */
using Dapper;
using log4net;
using Gallerel.MonitoringAgent.DynamicsCRM.DAL.Base;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data
{
    /// <summary>
    /// Connection creation and the Count, Execute and ExecuteWithNoTimeout helpers come from the
    /// DataAccess base class, which is built from the same connection string.
    /// </summary>
    public class WorkflowHistoryDataAccess : DataAccess
    {
        /// <summary>
        /// Set only in the constructor, so it records whether the first connection attempt worked
        /// and is never checked again.
        /// </summary>
        private bool _canConnect;
        public bool CanConnect
        {
            get { return _canConnect; }
        }

        public WorkflowHistoryDataAccess(string connectionString) : base(connectionString)
        {
            try
            {
                // The connection is disposed at once; it serves only as a probe. Any exception
                // from getting it sends control to the catch below.
                GetSqlConnection().Dispose();
                _canConnect = true;
            }
            catch (Exception ex)
            {
                _canConnect = false;

                try
                {
                    // Parsing can throw on a malformed string, which falls through to the generic
                    // "not correct" message. Key lookups are case-insensitive, but a string that
                    // uses other keywords such as "Data Source" leaves server or database null, so
                    // that part of the message is empty.
                    DbConnectionStringBuilder dbConnectionString = new DbConnectionStringBuilder { ConnectionString = connectionString };
                    dbConnectionString.TryGetValue("server", out object server);
                    dbConnectionString.TryGetValue("database", out object database);

                    _log.Error($"Could not connect to {database} on server {server}", ex);
                }
                catch
                {
                    _log.Error("ConnectionString is not correct", ex);
                }
            }
        }

        /// <summary>
        /// Keeps the input's own offset instead of converting to UTC; for example, 14:30 at +02:00
        /// becomes 00:00:00.000 at +02:00 on the same calendar day.
        /// </summary>
        public static DateTimeOffset GetStartOfDay(DateTimeOffset dateTime)
        {
            return new DateTimeOffset(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0, 0, dateTime.Offset);
        }

        /// <summary>
        /// The result stops at millisecond 999, so a value such as 23:59:59.9995 on that day is
        /// later than the returned end.
        /// </summary>
        public static DateTimeOffset GetEndOfDay(DateTimeOffset dateTime)
        {
            return new DateTimeOffset(dateTime.Year, dateTime.Month, dateTime.Day, 23, 59, 59, 999, dateTime.Offset);
        }

        internal DateTimeOffset SelectHistoryLastModifiedOn(DbDynamicsInstance dynamicsInstance)
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@dynamicsInstanceId", dynamicsInstance.DynamicsInstanceId);

            using (var conn = GetSqlConnection())
            {
                // The fourth argument turns on buffering, so all rows are read before the
                // connection is disposed. SingleOrDefault returns DateTimeOffset.MinValue when the
                // procedure yields no row and throws if it yields more than one.
                return conn.Query<DateTimeOffset>("WorkflowHistory_SelectLastModifiedOn", parameters, null, true, null, CommandType.StoredProcedure).SingleOrDefault();
            }
        }

        /// <summary>
        /// The completedOn value is passed through unchanged; the procedure decides how it is
        /// compared. Pairs with SelectHistoryByActiveWorkflowId to give a total for paging.
        /// </summary>
        internal int CountHistoryByActiveWorkflowId(DbDynamicsInstance dynamicsInstance, Guid activeWorkflowId, DateTimeOffset completedOn)
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@dynamicsInstanceId", dynamicsInstance.DynamicsInstanceId);
            parameters.Add("@activeWorkflowId", activeWorkflowId);
            parameters.Add("@completedOn", completedOn);

            return Count("WorkflowHistory_CountByActiveWorkflowId", parameters);
        }

        internal int CountHistoryByProcessingStepId(DbDynamicsInstance dynamicsInstance, Guid processingStepId, DateTimeOffset completedOn)
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@dynamicsInstanceId", dynamicsInstance.DynamicsInstanceId);
            parameters.Add("@processingStepId", processingStepId);
            parameters.Add("@completedOn", completedOn);

            return Count("WorkflowHistory_CountByProcessingStepId", parameters);
        }

        /// <summary>
        /// The page and numberOfItems values reach the procedure unchecked, so the procedure alone
        /// decides the paging and how zero or negative values behave.
        /// </summary>
        internal List<DbWorkflowHistory> SelectHistoryByActiveWorkflowId(DbDynamicsInstance dynamicsInstance, Guid activeWorkflowId, int numberOfItems, int page, DateTimeOffset completedOn)
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@dynamicsInstanceId", dynamicsInstance.DynamicsInstanceId);
            parameters.Add("@activeWorkflowId", activeWorkflowId);
            parameters.Add("@page", page);
            parameters.Add("@numberOfItems", numberOfItems);
            parameters.Add("@completedOn", completedOn);

            return QueryHistory("WorkflowHistory_SelectByActiveWorkflowId", parameters).ToList();
        }

        internal List<DbWorkflowHistory> SelectHistoryByProcessingStepId(DbDynamicsInstance dynamicsInstance, Guid processingStepId, int numberOfItems, int page, DateTimeOffset completedOn)
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@dynamicsInstanceId", dynamicsInstance.DynamicsInstanceId);
            parameters.Add("@processingStepId", processingStepId);
            parameters.Add("@page", page);
            parameters.Add("@numberOfItems", numberOfItems);
            parameters.Add("@completedOn", completedOn);

            return QueryHistory("WorkflowHistory_SelectByProcessingStepId", parameters).ToList();
        }

        /// <summary>
        /// Unlike the other parameters, the name here is written in lower case.
        /// </summary>
        internal List<DbWorkflowHistory> SelectHistoryByModifiedOn(DbDynamicsInstance dynamicsInstance, DateTimeOffset modifiedOn)
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@dynamicsInstanceId", dynamicsInstance.DynamicsInstanceId);
            parameters.Add("@modifiedon", modifiedOn);

            return QueryHistory("WorkflowHistory_SelectByModifiedOn", parameters).ToList();
        }

        internal void Cleanup(DbDynamicsInstance dynamicsInstance, TimeSpan timeSpan)
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@dynamicsInstanceId", dynamicsInstance.DynamicsInstanceId);
            // The cutoff is the current UTC time minus the span; a 7-day span at 12:00 UTC gives
            // 12:00 UTC seven days earlier. A negative span pushes the cutoff into the future.
            parameters.Add("@cleanDateTime", DateTimeOffset.UtcNow.Subtract(timeSpan));

            Execute("WorkflowHistory_Cleanup", parameters);
        }

        internal void Delete(DbDynamicsInstance dynamicsInstance, Guid workflowHistoryId)
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@dynamicsInstanceId", dynamicsInstance.DynamicsInstanceId);
            parameters.Add("@workflowHistoryId", workflowHistoryId);

            Execute("WorkflowHistory_Delete", parameters);
        }

        /// <summary>
        /// Takes the same arguments as Delete but calls a different procedure,
        /// WorkflowHistory_Clear.
        /// </summary>
        internal void Clear(DbDynamicsInstance dynamicsInstance, Guid workflowHistoryId)
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@dynamicsInstanceId", dynamicsInstance.DynamicsInstanceId);
            parameters.Add("@workflowHistoryId", workflowHistoryId);

            Execute("WorkflowHistory_Clear", parameters);
        }

        internal void InsertHistory(DbDynamicsInstance dynamicsInstance, DataTable data)
        {
            DynamicParameters parameters = new DynamicParameters();
            // Dapper sends a DataTable as a table-valued parameter. The instance id travels inside
            // each row's DynamicsInstanceId column, not as a separate parameter.
            parameters.Add("@data", data);

            ExecuteWithNoTimeout("WorkflowHistory_BulkInsert", parameters);
        }

        internal static DataTable CreateWorkflowHistoryTableType()
        {
            var data = new DataTable();
            // The order of these columns is the order in which the table-valued parameter sends
            // them, so it has to stay in step with the procedure's table type.
            data.Columns.Add(new DataColumn("DynamicsInstanceId", typeof(Guid)));
            data.Columns.Add(new DataColumn("WorkflowHistoryId", typeof(Guid)));
            data.Columns.Add(new DataColumn("WorkflowActivationId", typeof(Guid)) { AllowDBNull = true });
            data.Columns.Add(new DataColumn("ProcessingStepId", typeof(Guid)) { AllowDBNull = true });
            data.Columns.Add(new DataColumn("CreatedOn", typeof(DateTimeOffset)));
            data.Columns.Add(new DataColumn("ModifiedOn", typeof(DateTimeOffset)) { AllowDBNull = true });
            data.Columns.Add(new DataColumn("StartedOn", typeof(DateTimeOffset)) { AllowDBNull = true });
            data.Columns.Add(new DataColumn("CompletedOn", typeof(DateTimeOffset)) { AllowDBNull = true });
            data.Columns.Add(new DataColumn("FriendlyMessage", typeof(string)) { AllowDBNull = true });
            data.Columns.Add(new DataColumn("Message", typeof(string)) { AllowDBNull = true });
            data.Columns.Add(new DataColumn("OperationState", typeof(int)) { AllowDBNull = true });
            data.Columns.Add(new DataColumn("Status", typeof(int)));
            data.Columns.Add(new DataColumn("RegardingObjectId", typeof(Guid)) { AllowDBNull = true });
            data.Columns.Add(new DataColumn("RegardingEntityType", typeof(string)) { AllowDBNull = true });
            data.Columns.Add(new DataColumn("RegardingObjectName", typeof(string)) { AllowDBNull = true });

            return data;
        }

        internal static DataRow CreateDataRowFromWorkflowHistory(DataTable data, Guid dynamicsInstanceId, DbWorkflowHistory workflowHistory)
        {
            // NewRow gives a row with this table's schema but does not add it to data.Rows; the
            // caller has to add the returned row.
            var row = data.NewRow();

            row["DynamicsInstanceId"] = dynamicsInstanceId;
            row["WorkflowHistoryId"] = workflowHistory.WorkflowHistoryId;

            // A DataRow stores a missing value as DBNull.Value, not a C# null, so each nullable
            // field below is unwrapped or replaced the same way.
            if (workflowHistory.WorkflowActivationId.HasValue)
            {
                row["WorkflowActivationId"] = workflowHistory.WorkflowActivationId.Value;
            }
            else
            {
                row["WorkflowActivationId"] = DBNull.Value;
            }

            // Reads ProcessingStepId_Internal, not a property named ProcessingStepId, to fill the
            // ProcessingStepId column.
            if (workflowHistory.ProcessingStepId_Internal.HasValue)
            {
                row["ProcessingStepId"] = workflowHistory.ProcessingStepId_Internal.Value;
            }
            else
            {
                row["ProcessingStepId"] = DBNull.Value;
            }

            row["CreatedOn"] = workflowHistory.CreatedOn;

            if (workflowHistory.ModifiedOn.HasValue)
            {
                row["ModifiedOn"] = workflowHistory.ModifiedOn.Value;
            }
            else
            {
                row["ModifiedOn"] = DBNull.Value;
            }

            if (workflowHistory.StartedOn.HasValue)
            {
                row["StartedOn"] = workflowHistory.StartedOn.Value;
            }
            else
            {
                row["StartedOn"] = DBNull.Value;
            }

            if (workflowHistory.CompletedOn.HasValue)
            {
                row["CompletedOn"] = workflowHistory.CompletedOn.Value;
            }
            else
            {
                row["CompletedOn"] = DBNull.Value;
            }

            if (workflowHistory.FriendlyMessage != null)
            {
                row["FriendlyMessage"] = workflowHistory.FriendlyMessage;
            }
            else
            {
                row["FriendlyMessage"] = DBNull.Value;
            }

            if (workflowHistory.Message != null)
            {
                row["Message"] = workflowHistory.Message;
            }
            else
            {
                row["Message"] = DBNull.Value;
            }

            if (workflowHistory.OperationState.HasValue)
            {
                // Enum values are stored as their underlying integers to match the int column; the
                // same applies to Status below.
                row["OperationState"] = (int)workflowHistory.OperationState.Value;
            }
            else
            {
                row["OperationState"] = DBNull.Value;
            }

            row["Status"] = (int)workflowHistory.Status;
            // Assigned directly, unlike the other optional fields, which are null-checked first.
            row["RegardingObjectId"] = workflowHistory.RegardingObjectId;

            if (workflowHistory.RegardingEntityType != null)
            {
                row["RegardingEntityType"] = workflowHistory.RegardingEntityType;
            }
            else
            {
                row["RegardingEntityType"] = DBNull.Value;
            }

            if (workflowHistory.RegardingObjectName != null)
            {
                row["RegardingObjectName"] = workflowHistory.RegardingObjectName;
            }
            else
            {
                row["RegardingObjectName"] = DBNull.Value;
            }

            return row;
        }

        private IEnumerable<DbWorkflowHistory> QueryHistory(string storedProcedure, DynamicParameters p)
        {
            using (var conn = GetSqlConnection())
            {
                // Buffered mode loads every row into memory before the using block disposes the
                // connection, which is why the sequence can be returned from inside it; the
                // callers then copy it with ToList.
                return conn.Query<DbWorkflowHistory>(storedProcedure, p, null, true, null, CommandType.StoredProcedure);
            }
        }

        private static object cleanupLock = new object();
    }
}
