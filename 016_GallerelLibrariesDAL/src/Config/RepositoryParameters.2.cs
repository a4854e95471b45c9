/*
 * Reads and writes repository parameter rows (key, value, data type, description) through stored
 * procedures, each call on its own connection. Insert and Update share one parameter builder that
 * stamps the current user and a correlation id, and Update adds only the row id. Single-row reads
 * use SingleOrDefault, so more than one returned row throws.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using System.Data;
using System;

namespace Gallerel.Libraries.DAL.Config
{
    public class RepositoryParameters : DataAccess
    {
        public RepositoryParameters(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// Copies the buffered rows into a List; the empty parameter set means the procedure is
        /// called with no arguments.
        /// </summary>
        public List<RepositoryParameter> SelectAll()
        {
            var p = new DynamicParameters();

            var sortList = Query(p, "cnfg_RepositoryParameters_SelectAll");
            return sortList.ToList();
        }

        public RepositoryParameter? SelectById(int repositoryParameterId)
        {
            var p = new DynamicParameters();
            p.Add("@repositoryParameterId", repositoryParameterId);

            return Query(p, "cnfg_RepositoryParameters_SelectById").SingleOrDefault();
        }

        public RepositoryParameter? SelectByKey(string key)
        {
            var p = new DynamicParameters();
            p.Add("@key", key);

            // A second row matching the key makes SingleOrDefault throw instead of picking one.
            return Query(p, "cnfg_RepositoryParameters_SelectByKey").SingleOrDefault();
        }

        public RepositoryParameter? Insert(RepositoryParameter repositoryParameter, Guid correlationId)
        {
            var p = CreateDefaultInsertUpdateParameters(repositoryParameter, correlationId);

            // Returns the row the procedure selects back, or null if it returns none.
            return Query(p, "cnfg_RepositoryParameters_Insert").SingleOrDefault();
        }

        public RepositoryParameter? Update(RepositoryParameter repositoryParameter, Guid correlationId)
        {
            var p = CreateDefaultInsertUpdateParameters(repositoryParameter, correlationId);
            p.Add("@repositoryParameterId", repositoryParameter.RepositoryParameterId);

            return Query(p, "cnfg_RepositoryParameters_Update").SingleOrDefault();
        }

        /// <summary>
        /// Sends only the id and the current user; unlike Insert and Update, no correlation id is
        /// passed.
        /// </summary>
        public void Delete(RepositoryParameter repositoryParameter)
        {
            var p = new DynamicParameters();
            p.Add("@repositoryParameterId", repositoryParameter.RepositoryParameterId);
            p.Add("@domainUser", currentUser);
            
            Execute(p, "cnfg_RepositoryParameters_Delete");
        }

        private DynamicParameters CreateDefaultInsertUpdateParameters(RepositoryParameter repositoryParameter, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@key", repositoryParameter.Key);
            p.Add("@value", repositoryParameter.Value);
            p.Add("@dataType", repositoryParameter.DataType);
            p.Add("@description", repositoryParameter.Description);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            return p;
        }

        /// <summary>
        /// Dapper buffers the result by default, so every row is read before the connection is
        /// disposed at the end of this method.
        /// </summary>
        private System.Collections.Generic.IEnumerable<RepositoryParameter?> Query(DynamicParameters p, string procedureName)
        {
            using var connection = CreateConnection();
            return connection.Query<RepositoryParameter>(procedureName, p, commandType: System.Data.CommandType.StoredProcedure);
        }
    }
}
