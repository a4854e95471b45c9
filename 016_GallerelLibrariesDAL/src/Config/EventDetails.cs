using System.Data;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// Read-only access to event details. Every call runs a stored procedure.
/// </summary>
public class EventDetails : DataAccess
{
    #region Properties and Constructors
    public EventDetails(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }
    #endregion

    /// <summary>
    /// Select a specific EventDetail.
    /// </summary>
    /// <param name="eventDetailId">The ID of the EventDetail to select.</param>
    /// <returns>An EventDetail.</returns>
    [Obsolete("Use SelectById", true)]
    public EventDetail? SelectByKey(int eventDetailId)
    {
        return SelectById(eventDetailId);
    }

    /// <summary>
    /// Select a specific EventDetail.
    /// </summary>
    /// <param name="eventDetailId">The ID of the EventDetail to select.</param>
    /// <returns>An EventDetail.</returns>
    public EventDetail? SelectById(int eventDetailId)
    {
        // Expected parameters map - see the stored procedure
        var p = new DynamicParameters();

        p.Add("@eventDetailId", eventDetailId);

        // The SelectByKey procedure is still the one behind SelectById. If several rows come back,
        // the first is taken.
        return Query(p, "cnfg_EventDetails_SelectByKey").FirstOrDefault();
    }

    /// <summary>
    /// Select a specific EventDetail by its name.
    /// </summary>
    /// <param name="name">The name of the EventDetail to select.</param>
    /// <returns>An EventDetail.</returns>
    public EventDetail? SelectByName(string name)
    {
        // Expected parameters map - see the stored procedure
        var p = new DynamicParameters();

        p.Add("@name", name);

        // Returns null when no detail has this name.
        return Query(p, "cnfg_EventDetails_SelectByName").FirstOrDefault();
    }

    // Private methods //
    IEnumerable<EventDetail> Query(DynamicParameters p, string procedureName)
    {
        using var conn = CreateConnection();

        // The buffered Dapper query materialises the rows before the using disposes the
        // connection.
        return conn.Query<EventDetail>(procedureName,
                p,
                commandType: CommandType.StoredProcedure);
    }

} // End Class
