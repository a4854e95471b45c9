/*
 * Provides lookup, paging, counting, save, soft delete and restore of time interval configurations
 * by forwarding each call to one data context created from the connection string and user. The
 * boolean passed to SelectAll and CountAll selects the set: true for every row including
 * soft-deleted ones, false for active rows only. Save picks update or insert from the presence of
 * an id, and Restore reuses Save after clearing the deleted flag. No call here touches a cache.
 */
namespace Gallerel.Libraries.Core;

using global::Gallerel.Libraries.Core.Interfaces;
using global::Gallerel.Libraries.DAL.Config;
using global::Gallerel.Libraries.Model;
using global::Gallerel.Libraries.Model.Config;

/// <summary>
/// Manager for handling CRUD operations (inherits <see cref="BaseManager"/>) for a <see cref="TimeIntervalConfig"/>.
/// </summary>
/// <remarks>When instantiating this manager, you need to have a connection string.</remarks>
public class TimeIntervalConfigManager : BaseManager
{
    /// <summary>
    /// Shared by every method; constructed once per manager from the same two arguments the base
    /// class receives.
    /// </summary>
    private readonly TimeIntervalConfigurations timeIntervalConfigContext;

    /// <summary>
    /// SECURITY: Create instance of the TimeIntervalConfigManager class using the supplied connection string.
    /// </summary>
    /// <param name="connectionString">The connection string to the database. This is a mandatory attribute.</param>
    /// <param name="domainUser">User performing the audit - who is logged on?</param>
    /// <exception cref="ArgumentNullException">If you do not supply a connectionstring!</exception>
    public TimeIntervalConfigManager(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
        // Runs after the base constructor has been given the same connection string and user.
        this.timeIntervalConfigContext = new TimeIntervalConfigurations(connectionString, domainUser);
    }

    /// <summary>
    /// Gets a timeIntervalConfig by using id.
    /// </summary>
    /// <param name="timeIntervalConfigId">The id of the timeIntervalConfig.</param>
    /// <returns>The timeIntervalConfig found matching the criteria, else null.</returns>
    public TimeIntervalConfig? GetById(int timeIntervalConfigId)
    {
        return this.timeIntervalConfigContext.SelectById(timeIntervalConfigId);
    }

    /// <summary>
    /// Gets a timeIntervalConfig by using Name.
    /// </summary>
    /// <param name="name">The Name of the timeIntervalConfig.</param>
    /// <returns>The <see cref="TimeIntervalConfig"/> found matching the criteria, else null.</returns>
    public TimeIntervalConfig? GetByName(string name)
    {
        return this.timeIntervalConfigContext.SelectByName(name);
    }

    /// <summary>
    /// Gets all time interval configs.
    /// </summary>
    /// <returns>The time interval configs found matching the criteria.</returns>
    public IEnumerable<TimeIntervalConfig> GetAll()
    {
        // true includes soft-deleted configs; ToList returns a materialised list even though the
        // declared type is only IEnumerable.
        return this.timeIntervalConfigContext.SelectAll(true).ToList();
    }

    /// <summary>
    /// Gets all active time interval configs (time interval configs not soft deleted).
    /// </summary>
    /// <returns>The time interval configs found matching the criteria.</returns>
    public IEnumerable<TimeIntervalConfig> GetAllActive()
    {
        // false limits the result to configs that are not soft-deleted.
        return this.timeIntervalConfigContext.SelectAll(false).ToList();
    }

    /// <summary>
    /// Gets all time interval configs for a page.
    /// </summary>
    /// <param name="numberOfItems">Page size.</param>
    /// <param name="page">Page number, begins at 0!</param>
    /// <param name="s">Filter for time interval configs.</param>
    /// <param name="orderBy">Order by desired field.</param>
    /// <returns>The time interval configs.</returns>
    public IList<TimeIntervalConfig> GetAll(int numberOfItems, int page, string s = "", string orderBy = "")
    {
        // Paged variant with the include-deleted flag set; page size, page, filter and ordering
        // are forwarded unchanged.
        return this.timeIntervalConfigContext.SelectAll(true, numberOfItems, page, s, orderBy).ToList();
    }

    /// <summary>
    /// Gets all active time interval configs for a page.
    /// </summary>
    /// <param name="numberOfItems">Page size.</param>
    /// <param name="page">Page number, begins at 0!</param>
    /// <param name="s">Filter for time interval configs.</param>
    /// <param name="orderBy">Order by desired field.</param>
    /// <returns>The time interval configs.</returns>
    public IList<TimeIntervalConfig> GetAllActive(int numberOfItems, int page, string s = "", string orderBy = "")
    {
        // Active-only page; CountAllActive uses the same false flag and filter parameter for a
        // matching total.
        return this.timeIntervalConfigContext.SelectAll(false, numberOfItems, page, s, orderBy).ToList();
    }

    /// <summary>
    /// Get amount of time interval configurations in dtabase.
    /// </summary>
    /// <param name="filter">Filter for time interval config names.</param>
    /// <returns>Amount of time interval configurations.</returns>
    public int CountAll(string filter = "")
    {
        // Uses the same true flag as GetAll, so soft-deleted configs are included in the count.
        return this.timeIntervalConfigContext.CountAll(true, filter);
    }

    /// <summary>
    /// Get amount of non soft deleted time interval configurations in dtabase.
    /// </summary>
    /// <param name="filter">Filter for time interval config names.</param>
    /// <returns>Amount of active time interval configurations.</returns>
    public int CountAllActive(string filter = "")
    {
        // Uses the false flag of the active-only calls, so soft-deleted configs are left out of
        // the count.
        return this.timeIntervalConfigContext.CountAll(false, filter);
    }

    /// <summary>
    /// Gets a Time interval config by using message view id.
    /// </summary>
    /// <param name="logViewId">The LogViewId of the message.</param>
    /// <returns>The Time interval config for the message if found, else null.</returns>
    public TimeIntervalConfig? GetByMessageView(int logViewId)
    {
        // Passes false, the same flag the active-only calls use.
        return this.timeIntervalConfigContext.SelectByMessageView(logViewId, false);
    }

    /// <summary>
    /// Save a time interval config (new time interval config or update old time interval config).
    /// </summary>
    /// <param name="timeIntervalConfig">The time interval config to save.</param>
    /// <param name="correlationId">The correlation id of the transaction.</param>
    /// <returns>The saved time interval config.</returns> 
    public TimeIntervalConfig Save(TimeIntervalConfig timeIntervalConfig, Guid correlationId)
    {
        // An existing id means the row is updated and no id means it is inserted; either way the
        // object the context returns is the result.
        if (timeIntervalConfig.TimeIntervalConfigId.HasValue)
        {
            return this.timeIntervalConfigContext.Update(timeIntervalConfig, BaseManager.GetGuid(correlationId));
        }

        return this.timeIntervalConfigContext.Insert(timeIntervalConfig, BaseManager.GetGuid(correlationId));
    }

    /// <summary>Restores a deleted time interval config.</summary>
    /// <param name="key">Time interval config id.</param>
    /// <param name="correlationId">The correlation id of the transaction.</param>
    /// <returns>The restored time interval config, else null.</returns>
    public TimeIntervalConfig? Restore(int key, Guid correlationId)
    {
        // Null when no config has this id, in which case nothing is saved and null is returned.
        TimeIntervalConfig? restore = this.GetById(key);

        if (restore is not null)
        {
            // Setting the flag alone is not persisted; the Save below writes it, and because the
            // config came from the store with its id, Save takes the update path.
            restore.IsDeleted = false;
            return this.Save(restore, correlationId);
        }

        return null;
    }

    /// <summary>SOFT delete. Deletes a time interval config by marking it deleted.</summary>
    /// <param name="timeIntervalConfig">Time interval config to delete.</param>
    /// <param name="correlationId">The correlation id of the transaction.</param>
    public void Delete(TimeIntervalConfig timeIntervalConfig, Guid correlationId)
    {
        // Marks the row deleted rather than removing it, which is what lets Restore find it again
        // by id.
        this.timeIntervalConfigContext.Delete(timeIntervalConfig, BaseManager.GetGuid(correlationId));
    }

    /// <summary>
    /// Determines whether a time interval config Name is available.
    /// </summary>
    /// <param name="timeIntervalConfigName">The Name of the timeIntervalConfig.</param>
    /// <returns>true if the Name is available; otherwise false.</returns>
    public bool IsNameAvailable(string timeIntervalConfigName)
    {
        // A name counts as taken whenever SelectByName returns a config for it.
        return this.timeIntervalConfigContext.SelectByName(timeIntervalConfigName) is null;
    }
}
