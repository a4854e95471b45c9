using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Class for manage TimeIntervals.
/// </summary>
public class TimeIntervalManager
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TimeIntervalManager"/> class.
    /// </summary>
    /// <param name="connectionString">The database connection string.</param>
    /// <param name="domainUser">The domain user.</param>
    public TimeIntervalManager(string connectionString, string domainUser)
    {
        // This class does not derive from BaseManager, so correlation ids reach the context
        // unchanged, with no GetGuid.
        timeIntervalContext = new TimeIntervals(connectionString, domainUser);
    }

    /// <summary>
    /// Returns a TimeInterval based on the provided TimeInterval Id, or null if the record is not found
    /// </summary>
    /// <param name="timeIntervalId">The TimeInterval Id.</param>
    /// <returns>TimeInterval</returns>
    [Obsolete("Use GetById")]
    public TimeInterval GetByKey(int timeIntervalId)
    {
        // Kept only as a forwarder. New callers should use GetById.
        return GetById(timeIntervalId);
    }

    public TimeInterval GetById(int timeIntervalId)
    {
        return timeIntervalContext.SelectById(timeIntervalId);
    }

    /// <summary>
    /// Returns a TimeInterval based on the provided quantity and unit
    /// </summary>
    /// <param name="quantity">Quantity</param>
    /// <param name="unit">Unit</param>
    /// <returns>TimeInterval</returns>
    public TimeInterval GetByQuantityUnit(int quantity, int unit)
    {
        // Time intervals are identified by the quantity and unit pair, not by a name.
        return timeIntervalContext.SelectByQuantityUnit(quantity, unit);
    }

    /// <summary>
    /// Returns a list of TimeIntervals.
    /// </summary>
    public IEnumerable<TimeInterval> GetAll()
    {
        return timeIntervalContext.SelectAll().ToList();
    }

    /// <summary>
    /// Returns a list of all active TimeIntervals.
    /// </summary>
    public IEnumerable<TimeInterval> GetAllActive()
    {
        return timeIntervalContext.SelectAll(false).ToList();
    }

    /// <summary>
    /// Gets a list of all TimeIntervals filtered by string.
    /// </summary>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="s">The search string.</param>
    /// <param name="orderBy">The order by statement string.</param>
    /// <returns>IList of TimeIntervals</returns>
    public IList<TimeInterval> GetAll(int numberOfItems, int page, string s = "", string orderBy = "")
    {
        return timeIntervalContext.SelectAll(numberOfItems: numberOfItems, page: page, s: s, orderBy: orderBy).ToList();
    }

    /// <summary>
    /// Gets a list of all active TimeIntervals filtered by string.
    /// </summary>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="s">The search string.</param>
    /// <param name="orderBy">The order by statement string.</param>
    public IList<TimeInterval> GetAllActive(int numberOfItems, int page, string s = "", string orderBy = "")
    {
        return timeIntervalContext.SelectAll(false, numberOfItems: numberOfItems, page: page, s: s, orderBy: orderBy).ToList();
    }

    /// <summary>
    /// Count all TimeIntervals filtered by string.
    /// </summary>
    /// <param name="s">The search string.</param>
    public int CountAll(string s = "")
    {
        return timeIntervalContext.CountAll(s: s);
    }

    /// <summary>
    /// Count all active TimeIntervals filtered by string.
    /// </summary>
    /// <param name="s">The search string.</param>
    public int CountAllActive(string s = "")
    {
        return timeIntervalContext.CountAll(false, s);
    }

    /// <summary>
    /// Saves the specified TimeInterval.
    /// </summary>
    /// <param name="timeInterval">The TimeInterval.</param>
    /// <param name="correlationId">The correlation Id.</param>
    /// <returns>Saved timeInterval</returns>
    public TimeInterval Save(TimeInterval timeInterval, Guid correlationId)
    {
        // A null TimeIntervalId means insert. The correlation id is passed as given.
        return timeInterval.TimeIntervalId.HasValue
            ? timeIntervalContext.Update(timeInterval, correlationId)
            : timeIntervalContext.Insert(timeInterval, correlationId);
    }

    /// <summary>
    /// Restore the specified TimeInterval.
    /// </summary>
    /// <param name="key">The TimeInterval key.</param>
    /// <param name="correlationId">User correlationId.</param>
    public TimeInterval Restore(int key, Guid correlationId)
    {
        //Get 
        var timeInterval = GetById(key);
        //Update
        timeInterval.IsDeleted = false;
        // The interval came from the database with its id set, so Save takes the Update path.
        return Save(timeInterval, correlationId);
    }

    /// <summary>
    /// Deletes the specified TimeInterval.
    /// </summary>
    /// <param name="timeInterval">The TimeInterval.</param>
    /// <param name="correlationId">User correlationId</param>
    public void Delete(TimeInterval timeInterval, Guid correlationId)
    {
        timeIntervalContext.Delete(timeInterval, correlationId);
    }

    /// <summary>
    /// Determines whether a quantity / unit combination is available.
    /// </summary>
    /// <param name="quantity">Quantity.</param>
    /// <param name="unit">Unit in time.</param>
    /// <returns>
    ///   <c>true</c> if a quantity / unit is available; otherwise, <c>false</c>.
    /// </returns>
    public bool IsAvailable(int quantity, int unit)
    {
        // A quantity and unit pair is available only when no row has both values.
        return GetByQuantityUnit(quantity, unit) == null;
    }

    #region Fields

    private readonly TimeIntervals timeIntervalContext;

    #endregion
}
