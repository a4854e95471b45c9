/*
 * Builds the table-valued parameter that carries a batch of resource log records to a stored
 * procedure through Dapper. CreateEmpty defines the nineteen-column schema, Create fills one row
 * per DbResourceLog on that schema, and the AddResourceLogTable extension attaches either the
 * filled or the empty table to a DynamicParameters set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Agent.AzureLogicApps.Models.Database;

namespace Gallerel.Agent.AzureLogicApps.DAL.TableTypes
{
    internal static class ResourceLogsTableType
    {
        internal static DataTable CreateEmpty()
        {
            // A table-valued parameter is matched to its SQL table type by column position, so
            // reordering, adding or removing a column here has to be mirrored on the database
            // side. Every column allows DBNull.
            var t = new DataTable();
            t.Columns.Add(new DataColumn("WorkflowId", typeof(string)) { AllowDBNull = true });
            t.Columns.Add(new DataColumn("ResourceId", typeof(string)) { AllowDBNull = true });
            t.Columns.Add(new DataColumn("Category", typeof(string)) { AllowDBNull = true });
            t.Columns.Add(new DataColumn("Level", typeof(string)) { AllowDBNull = true });
            t.Columns.Add(new DataColumn("OperationName", typeof(string)) { AllowDBNull = true });
            t.Columns.Add(new DataColumn("StartTime", typeof(DateTime)) { AllowDBNull = true });
            t.Columns.Add(new DataColumn("EndTime", typeof(DateTime)) { AllowDBNull = true });
            t.Columns.Add(new DataColumn("Status", typeof(string)) { AllowDBNull = true });
            t.Columns.Add(new DataColumn("Code", typeof(string)) { AllowDBNull = true });
            t.Columns.Add(new DataColumn("SubscriptionId", typeof(Guid)) { AllowDBNull = true });
            t.Columns.Add(new DataColumn("ResourceGroupName", typeof(string)) { AllowDBNull = true });
            t.Columns.Add(new DataColumn("WorkflowName", typeof(string)) { AllowDBNull = true });
            t.Columns.Add(new DataColumn("RunId", typeof(string)) { AllowDBNull = true });
            t.Columns.Add(new DataColumn("OriginRunId", typeof(string)) { AllowDBNull = true });
            t.Columns.Add(new DataColumn("Location", typeof(string)) { AllowDBNull = true });
            t.Columns.Add(new DataColumn("TriggerName", typeof(string)) { AllowDBNull = true });
            t.Columns.Add(new DataColumn("ErrorCode", typeof(string)) { AllowDBNull = true });
            t.Columns.Add(new DataColumn("ErrorMessage", typeof(string)) { AllowDBNull = true });
            t.Columns.Add(new DataColumn("ClientTrackingId", typeof(string)) { AllowDBNull = true });
            return t;
        }

        /// <summary>
        /// Expects a non-null list. Each DbResourceLog becomes one row in list order; ResourceLogId
        /// and the inherited created/changed fields are not copied.
        /// </summary>
        internal static DataTable Create(List<DbResourceLog> values)
        {
            var t = CreateEmpty();

            foreach (var v in values)
            {
                var r = t.NewRow();
                r["WorkflowId"] = v.WorkflowId;
                r["ResourceId"] = v.ResourceId;
                r["Category"] = v.Category;
                r["Level"] = v.Level;
                r["OperationName"] = v.OperationName;

                // An unset nullable date is written as DBNull.Value so the typed DateTime column
                // gets an explicit database null.
                if (v.StartTime.HasValue)
                    r["StartTime"] = v.StartTime;
                else
                    r["StartTime"] = DBNull.Value;

                if (v.EndTime.HasValue)
                    r["EndTime"] = v.EndTime;
                else
                    r["EndTime"] = DBNull.Value;

                r["Status"] = v.Status;
                r["Code"] = v.Code;
                // SubscriptionId is a non-nullable Guid, so this column is always filled, with
                // Guid.Empty if it was never set.
                r["SubscriptionId"] = v.SubscriptionId;
                r["ResourceGroupName"] = v.ResourceGroupName;
                r["WorkflowName"] = v.WorkflowName;
                r["RunId"] = v.RunId;
                r["OriginRunId"] = v.OriginRunId;
                r["Location"] = v.Location;
                r["TriggerName"] = v.TriggerName;
                r["ErrorCode"] = v.ErrorCode;
                r["ErrorMessage"] = v.ErrorMessage;
                r["ClientTrackingId"] = v.ClientTrackingId;

                t.Rows.Add(r);
            }


            return t;
        }

        internal static void AddResourceLogTable(this DynamicParameters p, IEnumerable<DbResourceLog> values, string name)
        {
            // Null or empty input still yields a table with the full schema and zero rows, so the
            // procedure always receives a table parameter. Count() enumerates the sequence once
            // before ToList enumerates it again. The name gets an "@" prefix, so a name of x is
            // added as @x.
            if (values != null && values.Count() > 0)
                p.Add("@" + name, Create(values.ToList()));
            else
                p.Add("@" + name, CreateEmpty());
        }

    }
}
