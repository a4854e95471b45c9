/*
 * Looks up one resource detail by id through a stored procedure. FirstOrDefault returns null when
 * no row comes back and keeps only the first row when several do.
 */
using System.Data;
using System.Data.Common;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config;

public class ResourceDetails(string connectionString, string currentUser) : DataAccess(connectionString, currentUser)
{
    public ResourceDetail? SelectById(int resourceDetailId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@resourceDetailId", resourceDetailId);

        return Query(parameters, "cnfg_ResourceDetails_SelectById").FirstOrDefault();
    }

    private IEnumerable<ResourceDetail> Query(DynamicParameters p, string procedureName)
    {
        // The connection is disposed when the method returns, after Dapper's default buffered
        // Query has already read every row.
        using var connection = CreateConnection();
        return connection.Query<ResourceDetail>(
            procedureName,
            p,
            commandType: CommandType.StoredProcedure
        );
    }
}
