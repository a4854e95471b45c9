/*
 * Looks up one MapifyField by id or by name through stored procedures, both via a shared helper
 * that opens a base-class connection.
 */
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Gallerel.Libraries.DAL.Config;

public class MapifyFields(string connectionString, string currentUser) : DataAccess(connectionString, currentUser)
{
    public MapifyField? SelectById(int mapifyFieldId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@mapifyFieldId", mapifyFieldId);

        // Returns null when the procedure yields no rows; rows after the first are ignored.
        return Query(parameters, "cnfg_MapifyFields_SelectByKey").FirstOrDefault();
    }

    public MapifyField? SelectByName(string name)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@name", name);

        return Query(parameters, "cnfg_MapifyFields_SelectByName").FirstOrDefault();
    }

    private IEnumerable<MapifyField> Query(DynamicParameters p, string procedureName)
    {
        using var conn = CreateConnection();
        // Dapper buffers rows by default, so they are read before the connection is disposed.
        return conn.Query<MapifyField>(procedureName, p, commandType: CommandType.StoredProcedure);
    }
}
