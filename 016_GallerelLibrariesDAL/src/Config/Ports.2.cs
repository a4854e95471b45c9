/*
 * Reads and writes port rows only through stored procedures, opening a new connection per call
 * from the inherited factory and sending the inherited currentUser as @domainUser on writes.
 * CountAll and SelectAll take the same deleted, processed and filter flags, so a caller can page
 * with SelectAll and size its pager with CountAll. Insert and Update each run inside their own
 * TransactionScope and return the row the procedure selects back.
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
    public class Ports : DataAccess
    {
        public Ports(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
        }

        public int CountAll(bool includeDeleted, bool includeProcessed, string filter = "")
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@includeProcessed", includeProcessed);

            // A null or empty filter is left out, so no @filter parameter is sent at all.
            if (!string.IsNullOrEmpty(filter))
                p.Add("@filter", filter);

            return Count(p, "cnfg_Ports_CountAll");
        }

        public IEnumerable<Port?> SelectAll(bool includeDeleted, int numberOfItems, int page,
            bool includeProcessed, string filter = "", string orderBy = "")
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@includeProcessed", includeProcessed);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);

            if (!string.IsNullOrEmpty(filter))
                p.Add("@filter", filter);

            // Unlike filter, orderBy is also skipped when it is only whitespace, while a filter of
            // spaces is still sent.
            if (!string.IsNullOrWhiteSpace(orderBy))
                p.Add("@orderBy", orderBy);

            return Query(p, "cnfg_Ports_SelectAll");
        }

        public Port? SelectById(int portId)
        {
            var p = new DynamicParameters();
            p.Add("@portId", portId);

            return Query(p, "cnfg_Ports_SelectByKey").FirstOrDefault();
        }

        public virtual Port? Insert(Port port)
        {
            var p = new DynamicParameters();
            p.Add("@name", port.Name);
            p.Add("@description", port.Description);
            // The payload is typed as binary explicitly instead of leaving Dapper to infer the
            // parameter type.
            p.Add("@data", port.Data, DbType.Binary);
            p.Add("@version", port.Version);
            p.Add("@sourceCustomer", port.SourceCustomer);
            p.Add("@sourceEnvironment", port.SourceEnvironment);
            p.Add("@domainUser", currentUser);

            // The connection is created inside the scope so it can join its transaction; if the
            // query throws, Complete is never reached and disposing the scope rolls the work back.
            using var scope = new System.Transactions.TransactionScope();
            using var connection = CreateConnection();

            var result = connection.Query<Port>(
                "cnfg_Ports_Insert",
                p,
                commandType: CommandType.StoredProcedure)
                .FirstOrDefault();

            scope.Complete();
            return result;
        }

        public virtual Port? Update(Port port)
        {
            var p = new DynamicParameters();
            // Only the key and the two flags are sent, so name, description and data cannot change
            // here; PortId is read through .Value and must be set.
            p.Add("@portId", port.PortId.Value);
            p.Add("@isDeleted", port.IsDeleted);
            p.Add("@isProcessed", port.IsProcessed);
            p.Add("@domainUser", currentUser);

            using var scope = new System.Transactions.TransactionScope();
            using var connection = CreateConnection();

            var result = connection.Query<Port>(
                "cnfg_Ports_Update",
                p,
                commandType: CommandType.StoredProcedure)
                .FirstOrDefault();

            scope.Complete();
            return result;
        }

        private IEnumerable<Port?> Query(DynamicParameters p, string procedureName)
        {
            using var connection = CreateConnection();
            // Dapper buffers by default, so all rows are read before the using disposes the
            // connection.
            return connection.Query<Port>(procedureName, p, commandType: CommandType.StoredProcedure);
        }
    }
}
