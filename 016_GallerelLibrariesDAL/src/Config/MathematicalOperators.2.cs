/*
 * Loads every row returned by a stored procedure into MathematicalOperator models through Dapper,
 * creating a connection per call and disposing it once results are read.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Libraries.DAL.Base;



namespace Gallerel.Libraries.DAL.Config
{
    public class MathematicalOperators : DataAccess
    {


        public MathematicalOperators(string connectionString) : base(connectionString) { }

        public MathematicalOperators(string connectionString, string currentUser) : base(connectionString, currentUser) { }


        #region Methods
        public List<Model.Config.MathematicalOperator> SelectAll()
        {
            // The procedure is called with null parameters, so it receives no arguments.
            return this.Query(null, "cnfg_MathematicalOperators_SelectAll");
        }

        protected List<Model.Config.MathematicalOperator> Query(DynamicParameters p, string procedureName)
        {
            using (var conn = this.CreateConnection())
            {

                // ToList runs inside the using block so all rows are read before the connection is
                // disposed; buffering is on and no transaction is used.
                return conn.Query<Model.Config.MathematicalOperator>(procedureName, p, null, true, null, CommandType.StoredProcedure).ToList();
            }
        }

        #endregion
    }
}
