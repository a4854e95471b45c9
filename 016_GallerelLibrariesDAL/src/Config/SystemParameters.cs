namespace Gallerel.Libraries.DAL.Config;

using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;

using System.Collections.Generic;
using System.Linq;
using System;

using Dapper;
using static Dapper.SqlMapper;
using System.Data;
using System.Data.Common;

/// <seealso cref="Gallerel.Libraries.DAL.Base.DataAccess" />
public class SystemParameters : DataAccess
{
    /// <summary>Initializes a new instance of the <see cref="SystemParameters" /> class.</summary>
    /// <param name="connectionString">The connection string.</param>
    /// <param name="currentUser">The current user.</param>
    public SystemParameters(string connectionString,string currentUser) : base(connectionString, currentUser) { }

    public IList<SystemParameter> SelectAll()
    {
        // The procedure takes no arguments, so the parameter set stays empty.
        var p = new DynamicParameters();

        return Query(p, "cnfg_SystemParameters_SelectAll").ToList();
    }

    public SystemParameter SelectById(int systemParameterId)
    {
        var p = new DynamicParameters();

        p.Add("@systemParameterId", systemParameterId);

        // Returns null when no parameter has this id; more than one matching row throws.
        return Query(p, "cnfg_SystemParameters_SelectById").SingleOrDefault();
    }

    public SystemParameter SelectByKey(string key)
    {
        var p = new DynamicParameters();

        p.Add("@key", key);

        // Returns null when no parameter has this key; a key matching several rows throws rather
        // than picking one.
        return Query(p, "cnfg_SystemParameters_SelectByKey").SingleOrDefault();
    }

    /// <summary>Inserts the specified system parameter.</summary>
    /// <param name="systemParameter">The system parameter.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    public SystemParameter Insert(SystemParameter systemParameter, Guid correlationId)
    {
        var p = CreateDefaultInsertUpdateParameters(systemParameter, correlationId);

        // SingleOrDefault throws if the procedure returns more than one row and yields null if it
        // returns none, so the procedure must select at most the saved row.
        return Query(p, "cnfg_SystemParameters_Insert").SingleOrDefault();
    }

    /// <summary>Updates the specified system parameter.</summary>
    /// <param name="systemParameter">The system parameter.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    public SystemParameter Update(SystemParameter systemParameter, Guid correlationId)
    {
        var p = CreateDefaultInsertUpdateParameters(systemParameter, correlationId);

        // Update sends the same fields as Insert plus the id that selects the row to change.
        p.Add("@systemParameterId", systemParameter.SystemParameterId);

        return Query(p, "cnfg_SystemParameters_Update").SingleOrDefault();
    }

    /// <summary>Creates the default insert update parameters.</summary>
    /// <param name="systemParameter">The system parameter.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    private DynamicParameters CreateDefaultInsertUpdateParameters(SystemParameter systemParameter, Guid correlationId)
    {
        var p = new DynamicParameters();

        p.Add("@key", systemParameter.Key);
        p.Add("@value", systemParameter.Value);
        p.Add("@dataType", systemParameter.DataType);
        p.Add("@description", systemParameter.Description);
        // The acting user comes from the instance, not from the passed parameter, so each change
        // is recorded against the user this object was built with.
        p.Add("@domainUser", this.currentUser);
        p.Add("@correlationId", correlationId);

        return p;
    }

    /// <summary>Queries the specified procedure name.</summary>
    /// <param name="p">The parameters.</param>
    /// <param name="procedureName">Name of the procedure.</param>
    private IEnumerable<SystemParameter> Query(DynamicParameters p, string procedureName)
    {
        using (DbConnection conn = CreateConnection())
        {
            // Dapper's Query buffers rows by default, so the list is fully read before the using
            // block disposes the connection; passing buffered: false would hand callers a sequence
            // over a closed connection.
            return conn.Query<SystemParameter>(procedureName, p, commandType: CommandType.StoredProcedure);
        }
    }
}
