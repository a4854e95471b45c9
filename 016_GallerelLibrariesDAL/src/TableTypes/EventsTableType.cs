/*
 * Flattens log Event models into a wide DataTable and sends it as a table-valued parameter,
 * through Dapper DynamicParameters or as a structured SqlParameter in a list. CreateEmpty defines
 * the thirty columns, Create copies each event into a row, and the two AddEventsTable overloads
 * send either that table or the empty schema under the name the caller gives. Several optional
 * event fields are swapped for fixed defaults on the way in, so those columns never carry NULL
 * from this code.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Model.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace Gallerel.Libraries.DAL.TableTypes
{
    internal static class EventsTableType
    {
        internal static DataTable CreateEmpty()
        {
            // Columns bind by position to the database table type, so this order must match it;
            // LogDateTime keeps its offset as a DateTimeOffset and LocalInterchangeId,
            // ServiceInstanceActivityId and MessageGuid are Guids.
            var dataTable = new DataTable
            {
                Columns =
                {
                    new DataColumn("LogDateTime", typeof(DateTimeOffset)),
                    new DataColumn("SequenceNo", typeof(long)),
                    new DataColumn("AgentSourceId", typeof(long)),
                    new DataColumn("AgentCategoryId", typeof(int)),
                    new DataColumn("EventNumber", typeof(long)),
                    new DataColumn("LogText", typeof(string)),
                    new DataColumn("LogStatusId", typeof(long)),
                    new DataColumn("ReceiptStatusId", typeof(int)),
                    new DataColumn("IsDeleted", typeof(bool)),
                    new DataColumn("ServiceInstanceActivityId", typeof(Guid)),
                    new DataColumn("ServiceInstanceSequenceNo", typeof(long)),
                    new DataColumn("ProcessingMachineName", typeof(string)),
                    new DataColumn("ProcessName", typeof(string)),
                    new DataColumn("ProcessingModuleName", typeof(string)),
                    new DataColumn("ProcessingModuleType", typeof(string)),
                    new DataColumn("ProcessingTime", typeof(int)),
                    new DataColumn("ApplicationInterchangeId", typeof(string)),
                    new DataColumn("LocalInterchangeId", typeof(Guid)),
                    new DataColumn("EndpointUri", typeof(string)),
                    new DataColumn("EndpointName", typeof(string)),
                    new DataColumn("EndpointDirection", typeof(int)),
                    new DataColumn("EndPointId",typeof(int)),
                    new DataColumn("EventDirection",typeof(int)),
                    new DataColumn("MessageGuid",typeof(Guid)),
                    new DataColumn("NumberOfMessageBodies",typeof(int)),
                    new DataColumn("MessageTypeId",typeof(int)),
                    new DataColumn("OriginalMessageTypeName",typeof(string)),
                    new DataColumn("Size",typeof(long)),
                    new DataColumn("ProcessingState", typeof(int)),
                    new DataColumn("ProcessingUser", typeof(string))
                }
            };

            return dataTable;
        }

        /// <summary>
        /// Needs a non-null list; the overloads below send CreateEmpty when the events are null or
        /// empty instead of calling this.
        /// </summary>
        internal static DataTable Create(List<Event> events)
        {
            var dataTable = CreateEmpty();

            foreach (var log in events)
            {
                var row = dataTable.NewRow();

                row["LogDateTime"] = log.LogDateTime;
                row["SequenceNo"] = log.SequenceNo;
                row["AgentSourceId"] = log.AgentSourceId;
                row["AgentCategoryId"] = log.AgentCategoryId;
                row["EventNumber"] = log.EventNumber;
                row["LogText"] = log.LogText;
                row["LogStatusId"] = log.LogStatusId;
                row["ReceiptStatusId"] = log.ReceiptStatusId;
                row["IsDeleted"] = log.IsDeleted;
                row["ServiceInstanceActivityId"] = log.ServiceInstanceActivityId;
                row["ServiceInstanceSequenceNo"] = log.ServiceInstanceSequenceNo;
                row["ProcessingMachineName"] = log.ProcessingMachineName;
                row["ProcessName"] = log.ProcessName;
                row["ProcessingModuleName"] = log.ProcessingModuleName;
                row["ProcessingModuleType"] = log.ProcessingModuleType;
                // Null ProcessingTime is stored as 0 through default, not as DBNull;
                // EventDirection, NumberOfMessageBodies and Size below are handled the same way,
                // so an event with no Size arrives with Size 0.
                row["ProcessingTime"] = log.ProcessingTime ?? default;
                row["ApplicationInterchangeId"] = log.ApplicationInterchangeId;
                // A missing LocalInterchangeId becomes Guid.Empty rather than NULL, and
                // MessageGuid below is treated the same way.
                row["LocalInterchangeId"] = log.LocalInterchangeId ?? Guid.Empty;
                row["EndpointUri"] = log.EndpointUri;
                row["EndpointName"] = log.EndpointName;
                row["EndpointDirection"] = log.EndpointDirection;
                // The column was declared as EndPointId; the lookup still finds it because
                // DataTable column names are matched without regard to case when there is no exact
                // match.
                row["EndpointId"] = log.EndpointId;
                row["EventDirection"] = log.EventDirection ?? default;
                row["MessageGuid"] = log.MessageGuid ?? Guid.Empty;
                row["NumberOfMessageBodies"] = log.NumberOfMessageBodies ?? default;
                row["MessageTypeId"] = log.MessageTypeId;
                row["OriginalMessageTypeName"] = log.OriginalMessageTypeName;
                row["Size"] = log.Size ?? default;
                row["ProcessingState"] = log.ProcessingState;
                row["ProcessingUser"] = log.ProcessingUser;

                dataTable.Rows.Add(row);
            }

            return dataTable;
        }

        internal static void AddEventsTable(this DynamicParameters p, IEnumerable<Event> events, string name)
        {
            if (events != null && events.Count() > 0)
            {
                p.Add(
                    $"@{name}",
                    Create(events.ToList()),
                    DbType.Object);
            }
            else
            {
                p.Add(
                    $"@{name}",
                    CreateEmpty(),
                    DbType.Object);
            }
        }

        /// <summary>
        /// Works like the Dapper overload but adds a SqlParameter of type Structured, which
        /// SqlClient sends as a table-valued parameter.
        /// </summary>
        internal static void AddEventsTable(this List<SqlParameter> p, IEnumerable<Event> events, string name)
        {
            if (events != null && events.Count() > 0)
            {
                p.Add(new SqlParameter($"@{name}",
                    SqlDbType.Structured)
                {
                    Value = Create(events.ToList())
                });
            }
            else
            {
                p.Add(new SqlParameter($"@{name}",
                    SqlDbType.Structured)
                {
                    Value = CreateEmpty()
                });
            }
        }
    }
}
