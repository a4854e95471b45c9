/*
 * Flattens a map from search-field id to a set of values into EventId/SearchFieldID/Value rows for
 * one event, for use as a table-valued parameter.
 */
using System.Data;
using Dapper;
using Microsoft.Data.SqlClient;

namespace Gallerel.Libraries.DAL.TableTypes;

internal class SearchFieldValuesTableType
{
    internal static DataTable CreateEmpty()
    {
        return new DataTable
        {
            Columns =
            {
                new DataColumn("EventId", typeof(Guid)),
                new DataColumn("SearchFieldID", typeof(int)),
                new DataColumn("Value", typeof(string))
            }
        };
    }

    internal static DataTable Create(Guid eventId, Dictionary<int, HashSet<string>> searchFieldValuesToInsert)
    {
        var result = CreateEmpty();

        // One row is written per value, each stamped with the same eventId. For example, {3:
        // {"a","b"}, 5: {"c"}} gives three rows. The HashSet keeps a field's values distinct, and
        // an empty map gives an empty table.
        foreach (var searchField in searchFieldValuesToInsert)
        {
            foreach (var value in searchField.Value)
            {
                var row = result.NewRow();
                row["EventId"] = eventId;
                row["SearchFieldID"] = searchField.Key;
                row["Value"] = value;
                result.Rows.Add(row);
            }
        }

        return result;
    }
}
