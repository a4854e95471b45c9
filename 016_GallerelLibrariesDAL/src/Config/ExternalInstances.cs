using System.Data;
using System.Transactions;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    /// Full management of external instances. Changes are sent with the current user and a
    /// correlation id, and run inside an ambient transaction.
    /// </summary>
    public class ExternalInstances : DataAccess
    {
        #region Properties and Constructors
        public ExternalInstances(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }
        #endregion

        /// <summary>
        /// Select All External Instances.
        /// </summary>
        /// <returns>All External Instances.</returns>
        public IList<ExternalInstance> SelectAll(bool includeDeleted)
        {
            // Expected parameters map - see the stored procedure
            var p = new DynamicParameters();

            p.Add("@includeDeleted", includeDeleted);

            // ToList is a no-op copy of an already buffered result, giving callers an IList.
            return Query(p, "cnfg_ExternalInstances_SelectAll").ToList();
        }

        /// <summary>
        /// Select All External Instances.
        /// </summary>
        /// <param name="numberOfItems">The number of items to select.</param>
        /// <param name="page">The current page number.</param>
        /// <param name="filter">The optional search filter.</param>
        /// <returns>All External Instances.</returns>
        public IList<ExternalInstance> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
        {
            // Expected parameters map - see the stored procedure
            var p = new DynamicParameters();

            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);

            // Only null or empty filters are skipped here. A whitespace-only filter is still sent
            // as @s, unlike orderBy below.
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            // orderBy is passed only when it has visible text, so the procedure's default ordering
            // applies otherwise.
            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }

            return Query(p, "cnfg_ExternalInstances_SelectAll").ToList();
        }

        /// <summary>
        /// Count All External Instances.
        /// </summary>
        /// <param name="filter">The optional search filter.</param>
        /// <returns>All Countable External Instances.</returns>
        public int CountAll(bool includeDeleted, string filter = "")
        {
            // Expected parameters map - see the stored procedure
            var p = new DynamicParameters();

            p.Add("@includeDeleted", includeDeleted);

            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            return Count(p, "cnfg_ExternalInstances_CountAll");
        }

        /// <summary>
        /// Update an External Instances.
        /// </summary>
        /// <param name="externalInstance">The External Instance.</param>
        /// <param name="correlationId">The correlation that updates External Instances.</param>
        /// <returns>An External Instance.</returns>
        public ExternalInstance Update(ExternalInstance externalInstance, Guid correlationId)
        {
            // Expected parameters map - see the stored procedure
            var p = new DynamicParameters();

            // ExternalInstanceId is nullable. A null value is sent as a null parameter.
            p.Add("@externalInstanceId", externalInstance.ExternalInstanceId);
            p.Add("@name", externalInstance.Name);
            p.Add("@description", externalInstance.Description);
            p.Add("@uri", externalInstance.URI);
            p.Add("@isDeleted", externalInstance.IsDeleted);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // Required joins a caller's ambient transaction if one exists, otherwise it starts a
            // new one. The SqlConnection opened inside enlists in it.
            using (var scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // The procedure is expected to return the affected row. No row means the input
                // object is returned unchanged.
                var id = Query(p, "cnfg_ExternalInstances_Update").FirstOrDefault();

                if (id != null)
                {
                    externalInstance.ExternalInstanceId = id.ExternalInstanceId;
                    // Re-reading inside the same scope returns the stored values, such as audit or
                    // computed columns, rather than the caller's copy. The result can be null if
                    // the read finds nothing.
                    externalInstance = SelectById(externalInstance.ExternalInstanceId.Value);
                }

                // Complete our transactionscope
                scope.Complete();
            }

            return externalInstance;
        }

        /// <summary>
        /// Insert an External Instance.
        /// </summary>
        /// <param name="externalInstance">The External Instance.</param>
        /// <param name="correlationId">The correlation that inserts the External Instance.</param>
        /// <returns>An External Instance.</returns>
        public ExternalInstance Insert(ExternalInstance externalInstance, Guid correlationId)
        {
            // Expected parameters map - see the stored procedure
            var p = new DynamicParameters();

            p.Add("@name", externalInstance.Name);
            p.Add("@description", externalInstance.Description);
            p.Add("@uri", externalInstance.URI);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            using (var scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // If the insert returns no row, the caller's object is returned without an id.
                var id = Query(p, "cnfg_ExternalInstances_Insert").FirstOrDefault();

                if (id != null)
                {
                    externalInstance.ExternalInstanceId = id.ExternalInstanceId;
                    // The same scope covers the insert and this re-read, so an exception in either
                    // rolls both back.
                    externalInstance = SelectById(id.ExternalInstanceId.Value);
                }

                // Complete our transactionscope
                scope.Complete();
            }

            return externalInstance;
        }

        /// <summary>
        /// Select a specific External Instance.
        /// </summary>
        /// <param name="externalInstanceId">The ID of the External Instance to select.</param>
        /// <returns>An External Instance.</returns>
        [Obsolete("Use SelectById", true)]
        public ExternalInstance? SelectByKey(int? externalInstanceId)
        {
            // A null id throws InvalidOperationException before any database call.
            return SelectById(externalInstanceId!.Value);
        }

        /// <summary>
        /// Select a specific External Instance.
        /// </summary>
        /// <param name="externalInstanceId">The ID of the External Instance to select.</param>
        /// <returns>An External Instance.</returns>
        public ExternalInstance? SelectById(int externalInstanceId)
        {
            // Expected parameters map - see the stored procedure
            var p = new DynamicParameters();

            p.Add("@externalInstanceId", externalInstanceId);

            // SingleOrDefault throws if the procedure returns more than one row. It returns null
            // for none.
            return Query(p, "cnfg_ExternalInstances_SelectByKey").SingleOrDefault();
        }

        /// <summary>
        /// Select a specific External Instance.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>An External Instance.</returns>
        public ExternalInstance? SelectByName(string name)
        {
            // Expected parameters map - see the stored procedure
            var p = new DynamicParameters();

            p.Add("@name", name);

            // Throws if more than one instance shares the name. Returns null if none does.
            return Query(p, "cnfg_ExternalInstances_SelectByName").SingleOrDefault();
        }

        /// <summary>
        /// Delete a External Instance.
        /// </summary>
        /// <param name="externalInstance">External Instance that should be deleted.</param>
        public void Delete(ExternalInstance externalInstance, Guid correlationId)
        {
            // Expected parameters map - see the stored procedure
            var p = new DynamicParameters();

            // Value throws InvalidOperationException for an instance with no id, before the
            // transaction starts.
            p.Add("@externalInstanceId", externalInstance.ExternalInstanceId.Value);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            using (var scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // The current user and correlation id are sent with the delete for auditing.
                // Completion is skipped on error, so the scope rolls back.
                Execute(p, "cnfg_ExternalInstances_Delete");

                // Complete our transactionscope
                scope.Complete();
            }
        }

        // Private methods //
        IEnumerable<ExternalInstance> Query(DynamicParameters p, string procedureName)
        {
            using var conn = CreateConnection();

            // Buffered by default, so callers can enumerate after the connection is disposed.
            return conn.Query<ExternalInstance>(procedureName,
                    p,
                    commandType: CommandType.StoredProcedure);
        }
    } // End Class
}
