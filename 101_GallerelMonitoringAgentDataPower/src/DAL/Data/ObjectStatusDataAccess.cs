/*
 * Keeps the object status rows of each appliance, keyed by appliance and instance. A caller builds
 * a DataTable with CreateObjectStatusTableType, fills it with rows from
 * CreateDataRowFromObjectStatus and passes it to BulkInsert, which merges it into dbo.ObjectStatus
 * through a table-valued parameter. Rows stay until Delete removes them one by one.
 */
using Dapper;
using Gallerel.MonitoringAgent.DataPower.Models.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Gallerel.MonitoringAgent.DataPower.DAL.Data
{
    /// <summary>
    /// The status of each object of an appliance, one row per instance.
    /// </summary>
    public class ObjectStatusDataAccess : DataAccessBase
    {
        public ObjectStatusDataAccess(string connectionString) : base(connectionString)
        {
        }

        public List<DpObjectStatus> SelectAll(Guid dataPowerId)
        {
            using (var connection = Open())
            {
                // ToList reads every row before the connection closes.
                return connection.Query<DpObjectStatus>(
                    "SELECT ObjectStatusId, DataPowerId, Instance, Class, OpState, AdminState, Name, EventCode, ErrorCode, ConfigState, Domain, Node FROM dbo.ObjectStatus WHERE DataPowerId = @dataPowerId",
                    new { dataPowerId }).ToList();
            }
        }

        public void Delete(Guid dataPowerId, Guid objectStatusId)
        {
            using (var connection = Open())
            {
                // Both ids must match, so an object id that belongs to another appliance deletes
                // nothing.
                connection.Execute("DELETE FROM dbo.ObjectStatus WHERE DataPowerId = @dataPowerId AND ObjectStatusId = @objectStatusId", new { dataPowerId, objectStatusId });
            }
        }

        /// <summary>
        /// Writes the rows of a table made by CreateObjectStatusTableType: a row whose appliance
        /// and instance are stored updates that row, any other is added.
        /// </summary>
        public void BulkInsert(DataTable objectStatuses)
        {
            using (var connection = Open())
            {
                // Stored rows that are not in the table are left as they are. New rows get their
                // id from NEWID().
                connection.Execute(
                    "MERGE dbo.ObjectStatus AS t USING @objectStatuses AS s ON t.DataPowerId = s.DataPowerId AND t.Instance = s.Instance " +
                    "WHEN MATCHED THEN UPDATE SET Class = s.Class, OpState = s.OpState, AdminState = s.AdminState, Name = s.Name, EventCode = s.EventCode, ErrorCode = s.ErrorCode, ConfigState = s.ConfigState, Domain = s.Domain, Node = s.Node " +
                    "WHEN NOT MATCHED THEN INSERT (ObjectStatusId, DataPowerId, Instance, Class, OpState, AdminState, Name, EventCode, ErrorCode, ConfigState, Domain, Node) " +
                    "VALUES (NEWID(), s.DataPowerId, s.Instance, s.Class, s.OpState, s.AdminState, s.Name, s.EventCode, s.ErrorCode, s.ConfigState, s.Domain, s.Node);",
                    new { objectStatuses = objectStatuses.AsTableValuedParameter("dbo.ObjectStatusTableType") });
            }
        }

        /// <summary>
        /// An empty table with the columns of the table type dbo.ObjectStatusTableType.
        /// </summary>
        public static DataTable CreateObjectStatusTableType()
        {
            // SQL Server binds the columns of a table-valued parameter by position, so this order
            // must follow the column order of dbo.ObjectStatusTableType.
            var table = new DataTable();
            table.Columns.Add("DataPowerId", typeof(Guid));
            table.Columns.Add("Instance", typeof(string));
            table.Columns.Add("Class", typeof(int));
            table.Columns.Add("OpState", typeof(int));
            table.Columns.Add("AdminState", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("EventCode", typeof(string));
            table.Columns.Add("ErrorCode", typeof(string));
            table.Columns.Add("ConfigState", typeof(int));
            table.Columns.Add("Domain", typeof(string));
            table.Columns.Add("Node", typeof(string));
            return table;
        }

        /// <summary>
        /// NewRow makes a row with this table's columns but does not add it; the caller must add it
        /// to table.Rows before BulkInsert.
        /// </summary>
        public static DataRow CreateDataRowFromObjectStatus(DataTable table, DpObjectStatus objectStatus)
        {
            var row = table.NewRow();
            row["DataPowerId"] = objectStatus.DataPowerId;
            row["Instance"] = objectStatus.Instance;
            // The enum values are stored as their numbers to fit the int columns.
            row["Class"] = (int)objectStatus.Class;
            row["OpState"] = (int)objectStatus.OpState;
            row["AdminState"] = (int)objectStatus.AdminState;
            // A missing value is written as DBNull, the DataTable's form of SQL NULL.
            row["Name"] = (object)objectStatus.Name ?? DBNull.Value;
            row["EventCode"] = (object)objectStatus.EventCode ?? DBNull.Value;
            row["ErrorCode"] = (object)objectStatus.ErrorCode ?? DBNull.Value;
            row["ConfigState"] = (int)objectStatus.ConfigState;
            row["Domain"] = (object)objectStatus.Domain ?? DBNull.Value;
            // Node is stored as its text. The cast to object lets ?? pick between the string and
            // DBNull.
            row["Node"] = objectStatus.Node?.ToString() ?? (object)DBNull.Value;
            return row;
        }
    }
}
