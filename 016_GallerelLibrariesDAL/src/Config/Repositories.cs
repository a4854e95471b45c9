/*
 * Looks up single repository rows by id or by name through stored procedures, each call opening
 * and disposing its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config
{
    public class Repositories : DataAccess
    {
        public Repositories(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// Marked obsolete with error set to true, so any call site fails to compile; it only
        /// forwards to SelectById, which runs the same SelectByKey procedure.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public Repository? SelectByKey(int repositoryId)
        {
            return SelectById(repositoryId);
        }

        public Repository? SelectById(int repositoryId)
        {
            var p = new DynamicParameters();
            p.Add("@repositoryId", repositoryId);

            return Query(p, "cnfg_Repositories_SelectByKey").FirstOrDefault();
        }

        /// <summary>
        /// Takes the first row the procedure returns, so duplicate names yield whichever row comes
        /// first, and no match yields null.
        /// </summary>
        public Repository? SelectByName(string name)
        {
            var p = new DynamicParameters();
            p.Add("@name", name);

            return Query(p, "cnfg_Repositories_SelectByName").FirstOrDefault();
        }

        private IEnumerable<Repository?> Query(DynamicParameters p, string procedureName)
        {
            using var connection = CreateConnection();
            return connection.Query<Repository>(procedureName, p, commandType: CommandType.StoredProcedure);
        }
    }
}
