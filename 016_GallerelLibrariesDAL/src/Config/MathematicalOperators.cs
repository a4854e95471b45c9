/*
 * Reads every mathematical operator row through a stored procedure and maps each row to a
 * MathematicalOperator, opening a fresh base-class connection for each call.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config;

public class MathematicalOperators : DataAccess
{
    public MathematicalOperators(string connectionString) : base(connectionString, "")
    {
    }

    public MathematicalOperators(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }

    public List<MathematicalOperator> SelectAll()
    {
        // Passing null sends the procedure no parameters.
        return Query(null, "cnfg_MathematicalOperators_SelectAll");
    }

    protected List<MathematicalOperator> Query(DynamicParameters p, string procedureName)
    {
        using var connection = CreateConnection();

        // ToList materializes every row before the connection is disposed when the method returns.
        var result = connection.Query<MathematicalOperator>(procedureName, p, commandType: CommandType.StoredProcedure).ToList();

        return result;
    }
}
