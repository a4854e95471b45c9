/*
 * Turns Resource objects into rows of a ten-column table for a table-valued parameter. A public
 * extension adds that table under "@" plus the given name, or an empty table when the list is null
 * or empty. Nullable ids and unchanged expected status codes become DBNull, so the database
 * receives SQL NULL for them.
 */
using System.Data;
using Dapper;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.TableTypes;

internal class ResourcesTableType
{
    internal static DataTable CreateEmpty()
    {
        // Column order here must match the SQL table type, since table-valued parameter columns
        // are matched by position.
        return new DataTable
        {
            Columns =
            {
                new DataColumn("ResourceId", typeof(int)) { AllowDBNull = true },
                new DataColumn("Name", typeof(string)),
                new DataColumn("Description", typeof(string)),
                new DataColumn("MonitorAgentId", typeof(int)),
                new DataColumn("CategoryId", typeof(int)) { AllowDBNull = true },
                new DataColumn("ApplicationId", typeof(int)) { AllowDBNull = true },
                new DataColumn("StatusCode", typeof(int)),
                new DataColumn("ExpectedStatusCode", typeof(int)) { AllowDBNull = true },
                new DataColumn("ErrorCode", typeof(int)),
                new DataColumn("LogText", typeof(string)),
            }
        };
    }

    internal static DataTable Create(List<Resource> resources)
    {
        var result = CreateEmpty();

        foreach (var resource in resources)
        {
            var row = result.NewRow();

            // Add Default value for Dapper
            if (resource.ResourceId != null)
                row["ResourceId"] = resource.ResourceId.Value;
            else
                row["ResourceId"] = DBNull.Value;

            row["Name"] = resource.Name;
            row["Description"] = resource.Description;
            // Unlike Category and Application, MonitorAgent is not null-checked, so a resource
            // without one throws here.
            row["MonitorAgentId"] = resource.MonitorAgent.MonitorAgentId;
            if (resource.Category is not null)
                row["CategoryId"] = resource.Category.CategoryId;
            else
                row["CategoryId"] = DBNull.Value;
            if (resource.Application is not null)
                row["ApplicationId"] = resource.Application.ApplicationId;
            else
                row["ApplicationId"] = DBNull.Value;
            // StatusCode is stored as the enum's integer value.
            row["StatusCode"] = (int)resource.StatusCode;
            // ExpectedStatusCode is sent only when it differs from StatusCode. For example, status
            // 2 with expected 3 stores 3, while status 2 with expected 2 stores NULL.
            if (resource.StatusCode != resource.ExpectedStatusCode)
                row["ExpectedStatusCode"] = resource.ExpectedStatusCode;
            else
                row["ExpectedStatusCode"] = DBNull.Value;

            row["ErrorCode"] = resource.ErrorCode;
            // A null LogText is sent as an empty string.
            row["LogText"] = resource.LogText ?? string.Empty;
            result.Rows.Add(row);
        }

        return result;
    }
}

public static class ResourcesTableTypeTypeExtensions
{
    /// <summary>
    /// name is given without the @, which is prepended here.
    /// </summary>
    public static void AddResourcesTable(this DynamicParameters p, List<Resource> list, string name)
    {
        if (list != null && list.Count() > 0)
            p.Add("@" + name, ResourcesTableType.Create(list), DbType.Object);
        else
            p.Add("@" + name, ResourcesTableType.CreateEmpty(), DbType.Object);
    }
}
