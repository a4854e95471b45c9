using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
///     Class for manage TimeIntervalConfigs.
/// </summary>
public class TimeIntervalConfigManager : BaseManager
{
    /// <summary>
    /// The correlation id goes through GetGuid in Save and Delete, since this class derives from
    /// BaseManager.
    /// </summary>
    public TimeIntervalConfigManager(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
        // The context field is declared in the Fields region at the end of the class.
        timeIntervalConfigContext = new TimeIntervalConfigurations(connectionString, domainUser);
    }

    /// <summary>
    /// Returns a TimeIntervalConfig based on the provided TimeIntervalConfig Id, or null if the record is not found
    /// </summary>
    /// <param name="timeIntervalConfigId">The TimeIntervalConfig Id.</param>
    /// <returns>TimeIntervalConfig</returns>
    public TimeIntervalConfig GetById(int timeIntervalConfigId)
    {
        return timeIntervalConfigContext.SelectById(timeIntervalConfigId);
    }

    /// <summary>
    /// Returns a TimeIntervalConfig based on the provided TimeIntervalConfig name, or null if the record is not found
    /// </summary>
    /// <param name="name">The TimeIntervalConfig name.</param>
    /// <returns>TimeIntervalConfig</returns>
    public TimeIntervalConfig GetByName(string name)
    {
        return timeIntervalConfigContext.SelectByName(name);
    }

    /// <summary>
    /// Returns a list of TimeIntervalConfigs.
    /// </summary>
    public IEnumerable<TimeIntervalConfig> GetAll()
    {
        // ToList runs the query before returning, even though the return type is IEnumerable.
        return timeIntervalConfigContext.SelectAll().ToList();
    }

    /// <summary>
    /// Returns a list of all active TimeIntervalConfigs.
    /// </summary>
    public IEnumerable<TimeIntervalConfig> GetAllActive()
    {
        return timeIntervalConfigContext.SelectAll(false).ToList();
    }

    /// <summary>
    /// Gets a list of all TimeIntervalConfigs filtered by string.
    /// </summary>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="s">The search string.</param>
    /// <param name="orderBy">The order by statement string.</param>
    /// <returns>IList of TimeIntervalConfigs</returns>
    public IList<TimeIntervalConfig> GetAll(int numberOfItems, int page, string s = "", string orderBy = "")
    {
        // Named arguments keep the include flag at its default, so all rows are returned.
        return timeIntervalConfigContext.SelectAll(numberOfItems: numberOfItems, page: page, s: s, orderBy: orderBy).ToList();
    }

    /// <summary>
    /// Gets a list of all active TimeIntervalConfigs filtered by string.
    /// </summary>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="s">The search string.</param>
    /// <param name="orderBy">The order by statement string.</param>
    /// <returns>IList of TimeIntervalConfigs</returns>
    public IList<TimeIntervalConfig> GetAllActive(int numberOfItems, int page, string s = "", string orderBy = "")
    {
        return timeIntervalConfigContext.SelectAll(false, numberOfItems: numberOfItems, page: page, s: s, orderBy: orderBy).ToList();
    }

    /// <summary>
    /// Count all TimeIntervalConfigs filtered by string.
    /// </summary>
    /// <param name="filter">The search string.</param>
    public int CountAll(string filter = "")
    {
        // The filter must match the one given to GetAll so that paging lines up.
        return timeIntervalConfigContext.CountAll(s: filter);
    }

    /// <summary>
    /// Count all active TimeIntervalConfigs filtered by string.
    /// </summary>
    /// <param name="filter">The search string.</param>
    public int CountAllActive(string filter = "")
    {
        // Passing false counts only the active set, matching GetAllActive.
        return timeIntervalConfigContext.CountAll(false, filter);
    }

    /// <summary>
    /// Looks up the config linked to a message view. The parameter is named logViewId.
    /// </summary>
    public TimeIntervalConfig GetByMessageView(int logViewId)
    {
        return timeIntervalConfigContext.SelectByMessageView(logViewId);
    }

    /// <summary>
    /// Saves the specified TimeIntervalConfig.
    /// </summary>
    /// <param name="timeIntervalConfig">The TimeIntervalConfig.</param>
    /// <param name="correlationId">User CorrelationId</param>
    /// <returns>Saved timeIntervalConfig</returns>
    public TimeIntervalConfig Save(TimeIntervalConfig timeIntervalConfig, Guid correlationId)
    {
        // A null TimeIntervalConfigId means insert, any other value means update.
        return timeIntervalConfig.TimeIntervalConfigId.HasValue
            ? timeIntervalConfigContext.Update(timeIntervalConfig, GetGuid(correlationId))
            : timeIntervalConfigContext.Insert(timeIntervalConfig, GetGuid(correlationId));
    }

    /// <summary>
    /// Reset IsDeleted so the item is active from GUI again
    /// </summary>
    /// <param name="key">The TimeIntervalConfig Id.</param>
    /// <param name="correlationId">User correlationId.</param>
    /// <returns>Saved TimeIntervalConfig, or null if not found</returns>
    public TimeIntervalConfig Restore(int key, Guid correlationId)
    {
        //Get 
        var timeIntervalConfig = GetById(key);

        // Unlike the stylesheet and time interval Restore, an unknown id returns null here without
        // saving.
        if (timeIntervalConfig != null)
        {
            //Update
            timeIntervalConfig.IsDeleted = false;
            // The raw correlation id is passed on, and Save applies GetGuid to it.
            return Save(timeIntervalConfig, correlationId);
        }

        return null;
    }

    /// <summary>
    /// Deletes the specified TimeIntervalConfig.
    /// </summary>
    /// <param name="timeIntervalConfig">The TimeIntervalConfig.</param>
    /// <param name="correlationId">User correlationId</param>
    public void Delete(TimeIntervalConfig timeIntervalConfig, Guid correlationId)
    {
        timeIntervalConfigContext.Delete(timeIntervalConfig, GetGuid(correlationId));
    }

    /// <summary>
    /// Determines whether a TimeIntervalConfig name is available.
    /// </summary>
    /// <param name="timeIntervalConfigName">Name of the TimeIntervalConfig.</param>
    /// <returns><c>true</c> if a TimeIntervalConfig name is available; otherwise, <c>false</c>.</returns>
    public bool IsNameAvailable(string timeIntervalConfigName)
    {
        // True only when no row has this name.
        return GetByName(timeIntervalConfigName) == null;
    }

    #region Fields

    private readonly TimeIntervalConfigurations timeIntervalConfigContext;

    #endregion
}
