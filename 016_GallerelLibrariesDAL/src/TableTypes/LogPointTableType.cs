using Gallerel.Libraries.Model.Config;
using System.Collections.Generic;
using System.Data;

namespace Gallerel.Libraries.DAL.TableTypes;

/// <summary>
/// DataTable creator for dbo.[LogPointTableType]
/// </summary>
class LogPointTableType
{
    /// <summary>
    /// Creates an empty DataTable matching dbo.[LogPointTableType].
    /// </summary>
    /// <returns></returns>
    internal static DataTable CreateEmpty()
    {
        // Column order matches dbo.[LogPointTableType]; MessageTypeId, FirstSeen and LastSeen may
        // be null, while EndPointId and Count are required.
        return new DataTable()
        {
            Columns = {
                new DataColumn("EndPointId", typeof(int)),
                new DataColumn("MessageTypeId", typeof(int)) { AllowDBNull = true },
                new DataColumn("Count", typeof(long)),
                new DataColumn("FirstSeen", typeof(System.DateTime)) { AllowDBNull = true },
                new DataColumn("LastSeen", typeof(System.DateTime)) { AllowDBNull = true }
            }
        };
    }

    /// <summary>
    /// Builds a DataTable from a list of LogPoint objects.
    /// Uses EndPointId and MessageTypeId - no string lookups needed.
    /// </summary>
    /// <param name="logPoints"></param>
    /// <returns></returns>
    internal static DataTable Create(List<LogPoint> logPoints)
    {
        DataTable table = CreateEmpty();

        foreach (var point in logPoints)
        {
            var row = table.NewRow();
            // EndPoint and its EndPointId must be set; a missing endpoint throws here instead of
            // sending a row without its required key.
            row["EndPointId"] = point.EndPoint.EndPointId.Value;
            // A missing MessageType or one without an id becomes DBNull, which the column permits.
            row["MessageTypeId"] = point.MessageType?.MessageTypeId.HasValue == true
                ? point.MessageType.MessageTypeId.Value
                : System.DBNull.Value;
            row["Count"] = point.Count;
            if (point.FirstSeen.HasValue) row["FirstSeen"] = point.FirstSeen.Value;
            else row["FirstSeen"] = System.DBNull.Value;
            if (point.LastSeen.HasValue) row["LastSeen"] = point.LastSeen.Value;
            else row["LastSeen"] = System.DBNull.Value;
            table.Rows.Add(row);
        }

        return table;
    }
}
