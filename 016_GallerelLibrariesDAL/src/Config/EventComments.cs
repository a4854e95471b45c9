using System.Data;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// Read-only access to event comments. Every call runs a stored procedure.
/// </summary>
public class EventComments : DataAccess
{
    #region Properties and Constructors
    public EventComments(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }
    #endregion

    /// <summary>
    /// Select a specific EventComment.
    /// </summary>
    /// <param name="eventCommentId">The ID of the EventComment to select.</param>
    /// <returns>An EventComment.</returns>
    [Obsolete("Use SelectById", true)]
    public EventComment? SelectByKey(int eventCommentId)
    {
        return SelectById(eventCommentId);
    }

    /// <summary>
    /// Select a specific EventComment.
    /// </summary>
    /// <param name="eventCommentId">The ID of the EventComment to select.</param>
    /// <returns>An EventComment.</returns>
    public EventComment? SelectById(int eventCommentId)
    {
        // Expected parameters map - see the stored procedure
        var p = new DynamicParameters();

        p.Add("@eventCommentId", eventCommentId);

        // The SelectByKey procedure is still the one behind SelectById. If several rows come back,
        // the first is taken and no exception is thrown.
        return Query(p, "cnfg_EventComments_SelectByKey").FirstOrDefault();
    }

    /// <summary>
    /// Select a specific EventComment by its name.
    /// </summary>
    /// <param name="name">The name of the EventComment to select.</param>
    /// <returns>An EventComment.</returns>
    public EventComment? SelectByName(string name)
    {
        // Expected parameters map - see the stored procedure
        var p = new DynamicParameters();

        p.Add("@name", name);

        // Returns null when no comment has this name.
        return Query(p, "cnfg_EventComments_SelectByName").FirstOrDefault();
    }

    // Private methods //
    IEnumerable<EventComment> Query(DynamicParameters p, string procedureName)
    {
        using var conn = CreateConnection();

        // The buffered Dapper query materialises the rows before the using disposes the
        // connection.
        return conn.Query<EventComment>(procedureName,
                p,
                commandType: CommandType.StoredProcedure);
    }

} // End Class
