/*
 * Manages time intervals identified by a quantity and a unit, forwarding lookup, paging, counting,
 * save, soft delete and restore to one time interval data context. It does not derive from
 * BaseManager and hands correlation ids to the context exactly as received. True on SelectAll and
 * CountAll includes soft-deleted intervals and false keeps only active ones; Save chooses update
 * or insert by the presence of an id, and Restore clears the deleted flag and saves.
 */
namespace Gallerel.Libraries.Core;

using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;

/// <summary>
/// Manager for handling CRUD operations for a <see cref="TimeInterval"/>.
/// </summary>
/// <remarks>When instantiating this manager, you need to have a connectionstring.</remarks>
public class TimeIntervalManager
{
    /// <summary>
    /// The only state of this manager; every method forwards to it.
    /// </summary>
    private readonly Gallerel.Libraries.DAL.Config.TimeIntervals timeIntervalContext;

    /// <summary>
    /// SECURITY: Create instance of the TimeIntervalManager class using the supplied connectionstring.
    /// </summary>
    /// <param name="connectionString">The connectionstring to the database. This is a mandatory attribute</param>
    /// <param name="domainUser">User performing the audit - who is logged on?</param>
    /// <exception cref="ArgumentNullException">If you do not suppliy a connectionstring!</exception>
    public TimeIntervalManager(string connectionString, string domainUser)
    {
        // Built directly from the constructor arguments, since there is no base class to receive
        // them.
        this.timeIntervalContext = new Gallerel.Libraries.DAL.Config.TimeIntervals(connectionString, domainUser);
    }

    /// <summary>
    /// Gets a TimeInterval by using TimeInterval id.
    /// </summary>
    /// <param name="timeIntervalId">The TimeInterval id.</param>
    /// <returns>The <see cref="TimeInterval"/> found matching the criteria, else null.</returns>
    [Obsolete("Use GetById")]
    public TimeInterval? GetByKey(int timeIntervalId)
    {
        // Forwards to GetById, so both return the same result; the Obsolete attribute raises a
        // build warning for callers that still use this name.
        return this.GetById(timeIntervalId);
    }

    /// <summary>
    /// Gets a TimeInterval by using TimeInterval id.
    /// </summary>
    /// <param name="timeIntervalId">The TimeInterval id.</param>
    /// <returns>The <see cref="TimeInterval"/> found matching the criteria, else null.</returns>
    public TimeInterval? GetById(int timeIntervalId)
    {
        return this.timeIntervalContext.SelectById(timeIntervalId);
    }

    /// <summary>
    /// Gets a TimeInterval by using quantity and unit.
    /// </summary>
    /// <param name="quantity">The quantity of the TimeInterval.</param>
    /// <param name="unit">The unit of the TimeInterval.</param>
    /// <returns>The <see cref="TimeInterval"/> found matching the criteria, else null.</returns>
    public TimeInterval? GetByQuantityUnit(int quantity, int unit)
    {
        // Looks an interval up by the pair of quantity and unit instead of by id; IsAvailable uses
        // the same lookup.
        return this.timeIntervalContext.SelectByQuantityUnit(quantity, unit);
    }

    /// <summary>
    /// Gets all <see cref="TimeInterval" />'s .
    /// </summary>
    /// <returns>The <see cref="TimeInterval" />'s.</returns>
    public IEnumerable<TimeInterval> GetAll()
    {
        // true includes soft-deleted intervals; ToList hands the caller a materialised list.
        return this.timeIntervalContext.SelectAll(true).ToList();
    }

    /// <summary>
    /// Gets all active <see cref="TimeInterval" />'s (not soft deleted <see cref="TimeInterval" />).
    /// </summary>
    /// <returns>The <see cref="TimeInterval" />'s.</returns>
    public IEnumerable<TimeInterval> GetAllActive()
    {
        // false keeps only intervals that are not soft-deleted.
        return this.timeIntervalContext.SelectAll(false).ToList();
    }

    /// <summary>
    /// Gets all <see cref="TimeInterval" />'s for a page.
    /// </summary>
    /// <param name="numberOfItems">Page size.</param>
    /// <param name="page">Page number, begins at 0!.</param>
    /// <param name="s">Filter for TimeIntervals.</param>
    /// <param name="orderBy">Order by desired field.</param>
    /// <returns>The <see cref="TimeInterval" />'s.</returns>
    public IList<TimeInterval> GetAll(int numberOfItems, int page, string s = "", string orderBy = "")
    {
        // Paged variant including soft-deleted rows; page size, page, filter and ordering are
        // forwarded unchanged.
        return this.timeIntervalContext.SelectAll(true, numberOfItems, page, s, orderBy).ToList();
    }

    /// <summary>
    /// Gets all active <see cref="TimeInterval" />'s  for a page.
    /// </summary>
    /// <param name="numberOfItems">Page size.</param>
    /// <param name="page">Page number, begins at 0!.</param>
    /// <param name="s">Filter for TimeIntervals.</param>
    /// <param name="orderBy">Order by desired field.</param>
    /// <returns>The <see cref="TimeInterval" />'s.</returns>
    public IList<TimeInterval> GetAllActive(int numberOfItems, int page, string s = "", string orderBy = "")
    {
        // Active-only page; CountAllActive uses the same flag and filter parameter for its total.
        return this.timeIntervalContext.SelectAll(false, numberOfItems, page, s, orderBy).ToList();
    }

    /// <summary>
    /// Get amount of <see cref="TimeInterval" /> in database.
    /// </summary>
    /// <param name="s">Filter for <see cref="TimeInterval" />.</param>
    /// <returns> Amount of <see cref="TimeInterval" />.</returns>
    public int CountAll(string s = "")
    {
        // Same true flag as GetAll, so soft-deleted intervals are counted.
        return this.timeIntervalContext.CountAll(true, s);
    }

    /// <summary>
    /// Get amount of non soft deleted <see cref="TimeInterval" /> in database.
    /// </summary>
    /// <param name="s">Filter for <see cref="TimeInterval" />.</param>
    /// <returns> Amount of <see cref="TimeInterval" />.</returns>
    public int CountAllActive(string s = "")
    {
        // Same false flag as GetAllActive, so soft-deleted intervals are not counted.
        return this.timeIntervalContext.CountAll(false, s);
    }

    /// <summary>Save a <see cref="TimeInterval" /> (NEW <see cref="TimeInterval" /> or UPDATEd <see cref="TimeInterval" />).</summary>
    /// <param name="timeInterval">The <see cref="TimeInterval" /> to save.</param>
    /// <param name="correlationId">The correlation id of the transaction.</param>
    /// <returns>The <see cref="TimeInterval" /> updated or created.</returns>
    public TimeInterval Save(TimeInterval timeInterval, Guid correlationId)
    {
        // An id means update and no id means insert; the correlation id goes to the context as
        // received, and the context's returned interval is the result.
        if (timeInterval.TimeIntervalId.HasValue)
        {
            return this.timeIntervalContext.Update(timeInterval, correlationId);
        }

        return this.timeIntervalContext.Insert(timeInterval, correlationId);
    }

    /// <summary>Restores a deleted time interval.</summary>
    /// <param name="key">TimeIntervalId.</param>
    /// <param name="correlationId">The correlation id of the transaction.</param>
    /// <returns>The restored TimeInterval.</returns>
    public TimeInterval Restore(int key, Guid correlationId)
    {
        // The interval read from the store carries its id, so the Save below takes the update
        // path.
        TimeInterval timeInterval = this.GetById(key);

        // Cleared in memory only; the Save call persists it.
        timeInterval.IsDeleted = false;

        return this.Save(timeInterval, correlationId);
    }

    /// <summary>SOFT delete. Deletes a <see cref="TimeInterval"/> by marking it deleted.</summary>
    /// <param name="timeInterval"><see cref="TimeInterval"/> object to be deleted.</param>
    /// <param name="correlationId">The correlation id of the transaction.</param>
    public void Delete(TimeInterval timeInterval, Guid correlationId)
    {
        // Soft delete: the row stays in the store, so Restore can find it again by id.
        this.timeIntervalContext.Delete(timeInterval, correlationId);
    }

    /// <summary>
    /// Determines whether the combination of quantity and unit is available.
    /// </summary>
    /// <param name="quantity">Quantity of the TimeInterval.</param>
    /// <param name="unit">Unit of the TimeInterval</param>
    /// <returns>true if the combination of quantity and unit is available; otherwise false</returns>
    public bool IsAvailable(int quantity, int unit)
    {
        // True when no interval exists for this quantity and unit pair, which lets a caller check
        // the pair before saving a new interval.
        return this.timeIntervalContext.SelectByQuantityUnit(quantity, unit) is null;
    }
}
