using System.Collections.Generic;
using System.Data;
using System.Linq;

using Dapper;

using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    /// Sql DataAccess for Resource Details
    /// </summary>
    public class ResourceDetails : DataAccess
    {
        /// <summary>
        /// The constructor requires a connection string to the Gallerel database.
        /// </summary>
        /// <param name="connectionString">Connection string</param>
        /// <param name="currentUser">Windows User of current application.</param>
        public ResourceDetails(string connectionString, string currentUser) : base(connectionString, currentUser)
        { }

        /// <summary>
        /// Returns one resource detail if found.
        /// </summary>
        /// <param name="resourceDetailId">The reource detail id.</param>
        /// <returns>ResourceDetail object.</returns>
        public ResourceDetail SelectById(int resourceDetailId)
        {
            // Passes the id as the named parameter the stored procedure declares; the name must
            // match it exactly.
            var p = new DynamicParameters();
            p.Add("@resourceDetailId", resourceDetailId);

            // Returns null when the procedure yields no row; if it yields several, only the first
            // is kept.
            return Query(p, "cnfg_ResourceDetails_SelectById")
                .FirstOrDefault();
        }

        /// <summary>
        /// Help method.
        /// </summary>
        /// <param name="p">DynamicParameters</param>
        /// <param name="procedureName">The name of the Stored Procedure.</param>
        private IEnumerable<ResourceDetail> Query(DynamicParameters p, string procedureName)
        {
            // Dapper buffers the rows by default, so the list is fully read before the connection
            // is disposed at the end of this method.
            using var cnn = CreateConnection();
            // Columns are mapped to ResourceDetail properties by name; columns with no matching
            // property are ignored.
            return cnn.Query<ResourceDetail>
                        (
                            procedureName
                            , p
                            , commandType: CommandType.StoredProcedure
                        );
        }
    }
}
