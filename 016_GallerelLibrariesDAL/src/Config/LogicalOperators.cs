/*
 * Reads the list of logical operators through a stored procedure and exposes the id of AND as a
 * constant.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using Dapper;

namespace Gallerel.Libraries.DAL.Config
{
    public class LogicalOperators : DataAccess
    {
        /// <summary>LogicalOperatorId of AND.</summary>
        public const int AND = 1;

        /// <summary>
        /// An empty current user is passed, as the class only reads.
        /// </summary>
        public LogicalOperators(string connectionString) : base(connectionString, string.Empty)
        {
        }

        public IList<LogicalOperator> SelectAll()
        {
            return Query(null, "cnfg_LogicalOperators_SelectAll").ToList();
        }

        protected IEnumerable<LogicalOperator> Query(DynamicParameters p, string procedureName)
        {
            using (var connection = CreateConnection())
            {
                // p may be null for procedures without parameters. Buffering loads every row
                // before the connection is disposed, so the returned sequence stays readable.
                return connection.Query<LogicalOperator>(procedureName, p, commandType: CommandType.StoredProcedure, buffered: true);
            }
        }
    }
}
