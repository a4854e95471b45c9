/*
 * Reads a single repository setting by key through the cnfg_RepositoryParameters_SelectByKey
 * procedure. It returns null when no setting matches, and SingleOrDefault throws when more than
 * one does.
 */
using System.Data;
using System.Data.Common;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config;

public class RepositoryParameters(string connectionString, string currentUser) : DataAccess(connectionString, currentUser)
{
    public RepositoryParameter? SelectByKey(string key)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@key", key);

        return Query(parameters, "cnfg_RepositoryParameters_SelectByKey").SingleOrDefault();
    }

    private IEnumerable<RepositoryParameter> Query(DynamicParameters p, string procedureName)
    {
        // Dapper's Query buffers by default, so the rows are fully read before the using block
        // disposes this connection.
        using var connection = CreateConnection();

        return connection.Query<RepositoryParameter>(
            procedureName,
            p,
            commandType: CommandType.StoredProcedure
        );
    }
}
