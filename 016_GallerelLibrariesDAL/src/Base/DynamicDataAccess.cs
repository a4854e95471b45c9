using Dapper;
using Gallerel.Libraries.DAL.Helpers;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Queries;
using Gallerel.Libraries.Model.Queries.Interfaces;
using System.Collections.Generic;

namespace Gallerel.Libraries.DAL.Base;

/// <summary>
/// Base Generic data access class providing database connectivity and common query execution methods.
/// Typically used as a base class for other data access classes.
/// Provides foundational methods for executing queries using Dapper and managing database connections.
/// </summary>
public class DynamicDataAccess<T> : DataAccess where T : ConfigCreatedChangedItem
{
    protected ConfigItemTypes ConfigItemType { get; set; }

    /// <summary>
    /// Constructor
    /// </summary>
    protected DynamicDataAccess(string connectionString, string currentUser, ConfigItemTypes configItemType) : base(connectionString, currentUser)
    {
        ConfigItemType = configItemType;
    }

    /// <summary>
    /// The query is built here but run by the callback, so subclasses can pass their own row
    /// mapping over the same SQL and parameters.
    /// </summary>
    internal List<T> SelectInternal(ItemSelect select, List<IQueryWhere> queryWhere, OrderedPagedResult limitResult, QueryCallback queryCallback)
    {
        var qb = new QueryBuilder(currentUser);
        // A null filter list or null paging is handed to the builder as is.
        qb.Select(ConfigItemType, select, queryWhere, limitResult);

        try
        {
            return queryCallback(qb.ToString(), qb.Parameters, select);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Returns all rows in database for dynamic configuration tables
    /// </summary>
    public List<T> Select(List<IQueryWhere>? queryWhere = null, OrderedPagedResult? limitResult = null)
    {
        var select = new ItemSelect(ConfigItemType);

        return SelectInternal(select, queryWhere, limitResult, Single_Select);
    }

    /// <summary>
    /// Each call opens and disposes its own connection, with a 300-second timeout for large
    /// configuration tables.
    /// </summary>
    private List<T> Single_Select(string sql, DynamicParameters p, ItemSelect select)
    {
        using var conn = CreateConnection();
        return conn.Query<T>(sql, p, commandTimeout: 300, commandType: System.Data.CommandType.Text).ToList();
    }

    /// <summary>
    /// Returns the number of rows in db according to criteria
    /// </summary>
    public int Count(List<IQueryWhere>? queryWhere)
    {
        // The count uses the same filters as Select but no paging, so it gives the total number of
        // matching rows rather than the number in one page.
        var qb = new QueryBuilder(currentUser);
        qb.Count(ConfigItemType, queryWhere);
        try
        {
            return CountRawQuery(qb.ToString(), qb.Parameters);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Executes the built query and returns the resulting rows
    /// </summary>
    public delegate List<T> QueryCallback(string sql, DynamicParameters dynamicParameters, ItemSelect select);
}
