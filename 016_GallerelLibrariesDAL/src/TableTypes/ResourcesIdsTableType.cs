/*
 * Builds rows for the SQL table type [dbo].[ResourcesIdsTableType]: resource id, monitor agent id,
 * and optional category and application ids. Rows can come from SearchResources or from full
 * Resource objects, and the extensions attach them to Dapper parameters. A null or empty list
 * still yields an empty table with the same columns, so the procedure always receives the
 * parameter. CreateRaw instead writes T-SQL text (a DECLARE plus one insert per resource) for
 * queries built as strings.
 */
using System.Data;
using Dapper;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.MonitorSearch;
using System.Text;

namespace Gallerel.Libraries.DAL.TableTypes;

internal static class ResourcesIdsTableType
{
    /// <summary>
    /// Column order and types must match the SQL table type, because table-valued parameter columns
    /// are matched by position.
    /// </summary>
    internal static DataTable CreateEmpty()
    {
        return new DataTable
        {
            Columns =
            {
                new DataColumn("ResourceId", typeof(int)),
                new DataColumn("MonitorAgentId", typeof(int)),
                new DataColumn("CategoryId", typeof(int)) { AllowDBNull = true },
                new DataColumn("ApplicationId", typeof(int)) { AllowDBNull = true }
            }
        };
    }

    internal static StringBuilder CreateRaw(List<SearchResources> resources, string parameterName)
    {
        var result = new StringBuilder();
        // parameterName is used as written, so it must already carry the @ prefix, unlike
        // AddResourcesIdsTable, which adds it.
        result.AppendLine($"DECLARE {parameterName} [dbo].[ResourcesIdsTableType]");
        foreach (var resource in resources)
        {
            // Values are inserted by position. For example, ResourceId 5, agent 2, no category and
            // application 7 give "insert into @r values(5,2,null,7)".
            result.AppendLine(
                $"insert into {parameterName} values({resource.ResourceId},{resource.MonitorAgentId},{(resource.CategoryId.HasValue ? resource.CategoryId.Value.ToString() : "null")},{(resource.ApplicationId.HasValue ? resource.ApplicationId.Value.ToString() : "null")})");
        }
        // The blank line separates the declaration block from any SQL appended after it.
        result.AppendLine();

        return result;
    }


    internal static void AddResourcesIdsTable(this DynamicParameters p, List<SearchResources> resources, string parameterName, bool stringQuery = false)
    {
        DataTable table;

        if (resources != null && resources.Count() > 0)
        {
            table = Create(resources);
        }
        else
        {
            table = CreateEmpty();
        }

        if (stringQuery)
        {
            // With stringQuery the table is wrapped so Dapper sends it with the table type named
            // explicitly; otherwise the bare DataTable is passed.
            p.Add("@" + parameterName, table.AsTableValuedParameter("[dbo].[ResourcesIdsTableType]"), DbType.Object);
            return;
        }

        p.Add("@" + parameterName, table, DbType.Object);
    }

    internal static DataTable Create(List<SearchResources> resources)
    {
        var result = CreateEmpty();

        foreach (var resource in resources)
        {
            var row = result.NewRow();
            row["MonitorAgentId"] = resource.MonitorAgentId;

            // Add Default value for Dapper
            if (resource.ResourceId == 0)
                row["ResourceId"] = DBNull.Value;
            else
                row["ResourceId"] = resource.ResourceId;

            // Add Default value if null. Null is a reserved value of [dbo].[ResourcesIdsTableType]
            if (resource.CategoryId == null)
                row["CategoryId"] = DBNull.Value;
            else
                row["CategoryId"] = resource.CategoryId;

            // Add Default value if null. Null is a reserved value of [dbo].[ResourcesIdsTableType]
            if (resource.ApplicationId == null)
                row["ApplicationId"] = DBNull.Value;
            else
                row["ApplicationId"] = resource.ApplicationId;

            result.Rows.Add(row);
        }

        return result;
    }

    internal static DataTable Create(List<Resource> resources)
    {
        // ResourceId.Value and MonitorAgentId.Value throw when those are null. A missing Category
        // or Application just yields a null id.
        return Create(resources.Select(r => new SearchResources
        {
            ResourceId = r.ResourceId.Value,
            MonitorAgentId = r.MonitorAgent.MonitorAgentId.Value,
            CategoryId = r.Category?.CategoryId,
            ApplicationId = r.Application?.ApplicationId
        }).ToList());
    }
}

public static class ResourcesIdsTableTypeExtensions
{
    /// <summary>
    /// A public entry point for Resource lists. It always sends the bare DataTable, with no
    /// stringQuery variant.
    /// </summary>
    public static void AddResourcesIdsTable(this DynamicParameters p, List<Resource> list, string name)
    {
        if (list != null && list.Count() > 0)
            p.Add("@" + name, ResourcesIdsTableType.Create(list), DbType.Object);
        else
            p.Add("@" + name, ResourcesIdsTableType.CreateEmpty(), DbType.Object);
    }
}
