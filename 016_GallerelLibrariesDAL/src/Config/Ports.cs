/*
 * Reads and writes port records through named stored procedures, each call building a Dapper
 * parameter set and running it on a fresh connection. Counting and paging always send the deleted
 * and processed flags, but send the filter and sort order only when they are given, so otherwise
 * the procedures use their own defaults. Insert and Update each run inside a transaction scope and
 * return the row the procedure sends back. Reads go through a private helper whose buffered
 * results stay usable after its connection is closed.
 */
using System.Data;

using System.Transactions;

using Dapper;

using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config;

public class Ports : DataAccess
{
    public Ports(string connectionString, string currentUser) 
        : base(connectionString, currentUser)
    {
    }

    /// <summary>  Count all.
    /// </summary>
    /// <param name="includeDeleted"></param>
    /// <param name="includeProcessed"></param>
    /// <param name="filter"></param>
    /// <returns></returns>
    public int CountAll(bool includeDeleted, bool includeProcessed, string filter = "")
    {
        DynamicParameters p = new();
        p.Add("@includeDeleted", includeDeleted);
        p.Add("@includeProcessed", includeProcessed);

        // A null or empty filter leaves @filter unset rather than sending an empty string.
        if (!string.IsNullOrEmpty(filter))
        {
            p.Add("@filter", filter);
        }

        return Count(p, "cnfg_Ports_CountAll");
    }

    /// <summary>  Select all.
    /// </summary>
    /// <param name="includeDeleted"></param>
    /// <param name="numberOfItems"></param>
    /// <param name="page"></param>
    /// <param name="includeProcessed"></param>
    /// <param name="filter"></param>
    /// <param name="orderBy"></param>
    /// <returns></returns>
    public IEnumerable<Port> SelectAll(bool includeDeleted, int numberOfItems, int page, bool includeProcessed, string filter = "", string orderBy = "")
    {
        DynamicParameters p = new();
        p.Add("@includeDeleted", includeDeleted);
        p.Add("@includeProcessed", includeProcessed);
        p.Add("@numberOfItems", numberOfItems);
        p.Add("@page", page);

        if (!string.IsNullOrEmpty(filter))
        {
            p.Add("@filter", filter);
        }

        // Unlike the filter check, this treats whitespace as absent: a filter of " " is sent, but
        // an orderBy of " " is not.
        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            p.Add("@orderBy", orderBy);
        }

        return this.Query(p, "cnfg_Ports_SelectAll");
    }

    public Port SelectById(int portId)
    {
        DynamicParameters p = new();
        p.Add("@portId", portId);
        // Returns null when the procedure yields no row for the id.
        return Query(p, "cnfg_Ports_SelectByKey").FirstOrDefault();
    }

    public virtual Port Insert(Port port)
    {
        DynamicParameters p = new();
        p.Add("@name", port.Name);
        p.Add("@description", port.Description);
        p.Add("@data", port.Data, DbType.Binary);
        p.Add("@version", port.Version);
        p.Add("@sourceCustomer", port.SourceCustomer);
        p.Add("@sourceEnvironment", port.SourceEnvironment);
        // The acting user comes from the constructor, not from the port.
        p.Add("@domainUser", currentUser);

        // Required joins an ambient transaction if one exists; if the call throws before Complete,
        // disposing the scope rolls the work back.
        using (TransactionScope scope = new(TransactionScopeOption.Required))
        {
            using (IDbConnection conn = CreateConnection())
            {
                port = conn.Query<Port>("cnfg_Ports_Insert",
                    param: p,
                    commandType: CommandType.StoredProcedure)
                .FirstOrDefault();
            }

            scope.Complete();
        }

        return port;
    }

    public virtual Port Update(Port port)
    {
        DynamicParameters p = new();
        // Value throws InvalidOperationException when PortId is null, so only saved ports can be
        // updated, and only the deleted and processed flags are sent.
        p.Add("@portId", port.PortId.Value);
        p.Add("@isDeleted", port.IsDeleted);
        p.Add("@isProcessed", port.IsProcessed);
        p.Add("@domainUser", currentUser);

        using (TransactionScope scope = new(TransactionScopeOption.Required))
        {
            using (IDbConnection conn = CreateConnection())
            {
                port = conn.Query<Port>("cnfg_Ports_Update",
                        param: p,
                        commandType: CommandType.StoredProcedure)
                        .FirstOrDefault();

            }

            scope.Complete();
        }

        return port;
    }

    /// <summary>  Query.
    /// </summary>
    /// <param name="p">The </param>
    /// <param name="procedureName">Name of the procedure.</param>
    /// <returns></returns>
    private IEnumerable<Port> Query(DynamicParameters p, string procedureName)
    {
        using IDbConnection conn = CreateConnection();
        // Dapper buffers by default, so all rows are read before the using declaration disposes
        // the connection.
        var predicate = conn.Query<Port>(procedureName,
                                        param: p,
                                      commandType: CommandType.StoredProcedure);

        return predicate;
    }

    /// <summary>
    /// Marked as an error, so any call to it fails to compile; it only forwards to SelectById.
    /// </summary>
    [Obsolete("Use SelectById", true)]
    public Port? SelectByKey(int portId)
    {
        return SelectById(portId);
    }
}
