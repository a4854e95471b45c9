using Gallerel.Libraries.Model.Config;
using System.Collections.Generic;
using System.Data;

namespace Gallerel.Libraries.DAL.TableTypes;

/// <summary>
/// DataTable creator for dbo.[MessageTypeMaxBodySizeTableType]
/// </summary>
class MessageTypeMaxBodySizeTableType
{
    /// <summary>
    /// Creates an empty DataTable matching dbo.[MessageTypeMaxBodySizeTableType].
    /// </summary>
    /// <returns></returns>
    internal static DataTable CreateEmpty()
    {
        // All three columns are required; column order follows
        // dbo.[MessageTypeMaxBodySizeTableType].
        return new DataTable()
        {
            Columns = {
                new DataColumn("MessageTypeId", typeof(int)),
                new DataColumn("MaxBodySize", typeof(long)),
                new DataColumn("SeenDate", typeof(System.DateTime))
            }
        };
    }

    /// <summary>
    /// Builds a DataTable from a list of MessageTypeMaxBodySize objects.
    /// </summary>
    /// <param name="maxBodySizes"></param>
    /// <returns></returns>
    internal static DataTable Create(List<MessageTypeMaxBodySize> maxBodySizes)
    {
        DataTable table = CreateEmpty();

        // One row is written per item; several entries for the same MessageTypeId are all passed
        // through.
        foreach (var item in maxBodySizes)
        {
            var row = table.NewRow();
            row["MessageTypeId"] = item.MessageTypeId;
            row["MaxBodySize"] = item.MaxBodySize;
            row["SeenDate"] = item.SeenDate;
            table.Rows.Add(row);
        }

        return table;
    }
}
