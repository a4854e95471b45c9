/*
 * Reads endpoint types through stored procedures with Dapper, building on the connection and
 * counting helpers that DataAccess supplies. Each public method builds a DynamicParameters map and
 * passes it with a procedure name to the private Query helper or to the inherited Count or
 * QueryLight. The filter is added only when it has non-whitespace text, and the paged selects and
 * their counts follow that same rule.
 */
using System.Data;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config;

public class EndPointTypes : DataAccess
{
    public EndPointTypes(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }

    public IEnumerable<EndPointType> SelectAll()
    {
        // Passes null instead of a parameter map, so no paging or filter values reach the
        // procedure.
        return Query(null, "cnfg_EndPointTypes_SelectAll");
    }

    public EndPointType SelectById(int endPointTypeId)
    {
        // Expected parameters map - see the stored procedure
        var p = new DynamicParameters();
        p.Add("@endPointTypeId", endPointTypeId);

        // FirstOrDefault returns null when no row matches the id.
        return Query(p, "cnfg_EndPointTypes_SelectById").FirstOrDefault();
    }

    public IEnumerable<EndPointType> SelectAll(int numberOfItems, int page, string filter = "")
    {
        // Expected parameters map - see the stored procedure
        var p = new DynamicParameters();
        p.Add("@numberOfItems", numberOfItems);
        p.Add("@page", page);

        // An empty or whitespace filter sends no @filter parameter at all, rather than an empty
        // string.
        if (!string.IsNullOrWhiteSpace(filter))
        {
            p.Add("@filter", filter);
        }

        return Query(p, "cnfg_EndPointTypes_SelectAll");
    }

    public IEnumerable<EndPointType> SelectAllWithEndPoints(bool includeDeleted, int numberOfItems, int page, string filter = "")
    {
        // Expected parameters map - see the stored procedure
        var p = new DynamicParameters();
        p.Add("@numberOfItems", numberOfItems);
        p.Add("@page", page);
        // Calls the same procedure as the plain paged SelectAll; this flag is the only extra
        // parameter.
        p.Add("@includeDeletedEndPoints", includeDeleted);

        if (!string.IsNullOrWhiteSpace(filter))
        {
            p.Add("@filter", filter);
        }

        return Query(p, "cnfg_EndPointTypes_SelectAll");
    }

    public int CountAll(string filter = "")
    {
        // Expected parameters map - see the stored procedure
        var p = new DynamicParameters();

        if (!string.IsNullOrWhiteSpace(filter))
        {
            p.Add("@filter", filter);
        }

        return Count(p, "cnfg_EndPointTypes_CountAll");
    }

    public int CountAllWithEndPoints(bool includeDeleted, string filter = "")
    {
        // Expected parameters map - see the stored procedure
        var p = new DynamicParameters();

        if (!string.IsNullOrWhiteSpace(filter))
        {
            p.Add("@filter", filter);
        }

        // Adding the flag after the optional filter is harmless, since Dapper binds parameters by
        // name.
        p.Add("@includeDeletedEndPoints", includeDeleted);

        return Count(p, "cnfg_EndPointTypes_CountAll");
    }

    public List<EndPointType> SelectAllByEndPointsInLogView(int id, int numberOfItems = -1, int page = -1, string? filter = null)
    {
        // Expected parameters map - see the stored procedure
        var p = new DynamicParameters();

        // The id argument is sent as @logViewId, and both paging values are sent even at their
        // default of -1.
        p.Add("@logViewId", id);
        p.Add("@numberOfItems", numberOfItems);
        p.Add("@page", page);

        if (!string.IsNullOrWhiteSpace(filter))
        {
            p.Add("@filter", filter);
        }

        return QueryLight<EndPointType>(p, "cnfg_EndPointTypes_SelectAllByEndPointsInLogView");
    }

    // Private methods //
    IEnumerable<EndPointType> Query(DynamicParameters p, string procedureName)
    {
        using var conn = CreateConnection();

        // Dapper buffers rows by default, so the results are fully read before the using
        // declaration disposes the connection.
        return conn.Query<EndPointType>(procedureName,
                p,
                commandType: CommandType.StoredProcedure);
    }
} // End Class
