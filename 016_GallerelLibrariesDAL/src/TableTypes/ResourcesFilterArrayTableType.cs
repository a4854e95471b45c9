using Gallerel.Libraries.Model.Config;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Microsoft.Data.SqlClient;

namespace Gallerel.Libraries.DAL.TableTypes;

/// <summary>
/// dbo.[ResourcesFilterArrayTableType]
/// </summary>
static class ResourcesFilterArrayTableType
{
    /// <summary>
    /// Will return an empty DataTable with columns ResourcesFilterId (int), MessageViewId (int), MonitorAgentId (int), CategoryId (int), ApplicationId (int), ApplicationName (string), ResourceName (string), Exclude (bool).
    /// </summary>
    /// <returns></returns>
    internal static DataTable CreateEmpty()
    {
        // Every column except Exclude may be left unset; a row created by NewRow holds DBNull
        // until a value is assigned.
        return new DataTable()
        {
            Columns = {
                        new DataColumn("ResourcesFilterId", typeof(int)),
                        new DataColumn("MessageViewId", typeof(int)),
                        new DataColumn("MonitorAgentId", typeof(int)),
                        new DataColumn("CategoryId", typeof(int)),
                        new DataColumn("ApplicationId", typeof(int)),
                        new DataColumn("ApplicationName", typeof(string)),
                        new DataColumn("ResourceName", typeof(string)),
                        new DataColumn("Exclude", typeof(bool))
                    }
        };
    }

    /// <summary>
    /// Creates DataTable with columns ResourcesFilterId (int), MessageViewId (int), MonitorAgentId (int), CategoryId (int), ApplicationId (int), ApplicationName (string), ResourceName (string), Exclude (bool).
    /// </summary>
    /// <param name="filters"></param>
    /// <returns></returns>
    internal static DataTable Create(IEnumerable<ResourcesInMonitorViews> filters)
    {
        DataTable table = CreateEmpty();

        foreach (var filter in filters)
        {
            var row = table.NewRow();

            // Unset ids stay DBNull, which the procedure can read as no condition on that field.
            if (filter.ResourcesInMonitorViewsId.HasValue) row["ResourcesFilterId"] = filter.ResourcesInMonitorViewsId.Value;
            // The MonitorViewId property is written to the MessageViewId column; the names differ,
            // but the position is what the table type binds.
            if (filter.MonitorViewId.HasValue) row["MessageViewId"] = filter.MonitorViewId.Value;
            if (filter.MonitorAgentId.HasValue) row["MonitorAgentId"] = filter.MonitorAgentId;
            if (filter.CategoryId.HasValue) row["CategoryId"] = filter.CategoryId;
            if (filter.ApplicationId.HasValue) row["ApplicationId"] = filter.ApplicationId;
            // An empty string is treated like null and left as DBNull, so the procedure never
            // receives an empty name.
            if (!string.IsNullOrEmpty(filter.ApplicationName)) row["ApplicationName"] = filter.ApplicationName;
            if (!string.IsNullOrEmpty(filter.ResourceName)) row["ResourceName"] = filter.ResourceName;
            // Exclude is always set, since it is a plain value and has no unset state.
            row["Exclude"] = filter.Exclude;

            table.Rows.Add(row);
        }

        return table;
    }

    /// <summary>
    /// Extension method: will create a DataTable out of an enumerable list of resource filters.
    /// </summary>
    /// <param name="p"></param>
    /// <param name="filters"></param>
    /// <param name="name"></param>
    internal static void AddFilteredResources(this DynamicParameters p, IEnumerable<ResourcesInMonitorViews> filters, string name = "resourceFilters")
    {
        // The default parameter name resourceFilters is used unless a caller passes another.
        if (filters is not null && filters.Count() > 0)
        {
            p.Add("@" + name, Create(filters.ToList()), System.Data.DbType.Object);
        }
        else
        {
            p.Add("@" + name, CreateEmpty(), System.Data.DbType.Object);
        }
    }


    /// <summary>
    /// Extension method: will create a DataTable out of an enumerable list of resource filters.
    /// </summary>
    /// <param name="p"></param>
    /// <param name="filters"></param>
    /// <param name="name"></param>
    internal static void AddFilteredResources(this List<SqlParameter> p, IEnumerable<ResourcesInMonitorViews> filters, string name = "resourceFilters")
    {
        if (filters is not null && filters.Count() > 0)
        {
            p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = Create(filters.ToList()) });
        }
        else
        {
            // No filters still sends an empty table, so the procedure can tell "no filters" apart
            // from a missing argument.
            p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = CreateEmpty() });
        }

    }
}
