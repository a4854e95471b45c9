/*
 * Wraps three stored procedures for custom field types through Dapper: a paged list and a count
 * that share the same optional filter and deleted flag, and a single lookup by identifier. The
 * list and the lookup share one private query helper, which opens a new connection for each call.
 */
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Gallerel.Libraries.DAL.Config;

public class CustomFieldTypes : DataAccess
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CustomFieldTypes"/> class.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    /// <param name="currentUser">The current user.</param>
    public CustomFieldTypes(string connectionString, string currentUser)
        : base(connectionString, currentUser)
    {
    }

    public IEnumerable<CustomFieldType> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "")
    {
        var parameters = new DynamicParameters();
        parameters.Add("@includeDeleted", includeDeleted);
        parameters.Add("@numberOfItems", numberOfItems);
        parameters.Add("@page", page);

        // A null or empty filter is left out entirely, so the procedure runs with whatever default
        // it declares for that parameter.
        if (!string.IsNullOrEmpty(filter))
        {
            parameters.Add("@filter", filter);
        }

        return Query(parameters, "cnfg_CustomFieldTypes_SelectAll");
    }

    public int CountAll(bool includeDeleted, string filter = "")
    {
        var parameters = new DynamicParameters();
        parameters.Add("@includeDeleted", includeDeleted);

        if (!string.IsNullOrEmpty(filter))
        {
            parameters.Add("@filter", filter);
        }

        return Count(parameters, "cnfg_CustomFieldTypes_CountAll");
    }

    public CustomFieldType SelectById(int customFieldTypeId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@customFieldTypeId", customFieldTypeId);

        // Returns null when the procedure yields no row, and ignores any rows after the first.
        return Query(parameters, "cnfg_CustomFieldTypes_SelectByKey").FirstOrDefault();
    }

    private IEnumerable<CustomFieldType> Query(DynamicParameters p, string procedureName)
    {
        using (var conn = CreateConnection())
        {
            // Dapper buffers results by default, so all rows are read into memory before the
            // connection is disposed.
            return conn.Query<CustomFieldType>(procedureName, p, commandType: CommandType.StoredProcedure);
        }
    }
}
