using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
///     Class for manage Stylesheets
/// </summary>
/// <seealso cref="Gallerel.Libraries.Core.Interfaces.BaseManager" />
public class StylesheetManager : BaseManager
{
    /// <summary>
    /// Data-access object for stylesheets. It is created once per manager, with the same connection
    /// string and user that go to the base class.
    /// </summary>
    private readonly Stylesheets stylesheetContext;

    /// <summary>
    ///     Initializes a new instance of the <see cref="StylesheetManager" /> class.
    /// </summary>
    /// <param name="connectionString">The database connection string.</param>
    /// <param name="domainUser">The domain user.</param>
    public StylesheetManager(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
        stylesheetContext = new Stylesheets(connectionString, domainUser);
    }

    /// <summary>
    ///     Gets a list of all Stylesheets.
    /// </summary>
    public IList<Stylesheet> GetAll()
    {
        return stylesheetContext.SelectAll();
    }

    /// <summary>
    ///     Gets a list of all active Stylesheets.
    /// </summary>
    public IList<Stylesheet> GetAllActive()
    {
        // The active variants differ from the others only by passing false as the first argument
        // to SelectAll.
        return stylesheetContext.SelectAll(false);
    }

    /// <summary>
    ///     Gets a list of all Stylesheets for a specific page with a filter
    /// </summary>
    /// <param name="numberOfItems">The number of items to select.</param>
    /// <param name="page">The page to fetch.</param>
    /// <param name="s">The search filter.</param>
    /// <param name="orderBy">The order by.</param>
    /// <returns>List of stylesheets</returns>
    public IList<Stylesheet> GetAll(int numberOfItems, int page, string s = "", string orderBy = "")
    {
        // Named arguments are used so the include flag keeps its default and the full set is
        // returned.
        return stylesheetContext.SelectAll(numberOfItems: numberOfItems, page: page, s: s, orderBy: orderBy);
    }

    /// <summary>
    ///     Gets a list of all active Stylesheets for a specific page with a filter
    /// </summary>
    /// <param name="numberOfItems">The number of items to select.</param>
    /// <param name="page">The page to fetch.</param>
    /// <param name="s">The search filter.</param>
    /// <param name="orderBy">The order by.</param>
    /// <returns>List of stylesheets</returns>
    public IList<Stylesheet> GetAllActive(int numberOfItems, int page, string s = "", string orderBy = "")
    {
        // Passes false first, like GetAllActive(), so paging and filtering apply only to the
        // active set.
        return stylesheetContext.SelectAll(false, numberOfItems, page, s, orderBy);
    }

    /// <summary>
    ///     Counts all.
    /// </summary>
    /// <param name="s">The search filter.</param>
    public int CountAll(string s = "")
    {
        return stylesheetContext.CountAll(s: s);
    }

    /// <summary>
    ///     Counts all active.
    /// </summary>
    /// <param name="s">The search filter.</param>
    public int CountAllActive(string s = "")
    {
        // Must use the same filter as GetAllActive so that page counts match the rows returned.
        return stylesheetContext.CountAll(false, s);
    }

    /// <summary>
    /// Gets all stylesheets for a message type.
    /// </summary>
    /// <param name="messageTypeId">The message type identifier.</param>
    /// <param name="includeNameLinks">Set to true to include NameLink rows.</param>
    public IList<Stylesheet> GetAllForMessageTypeByKey(int messageTypeId, bool includeNameLinks = false)
    {
        return stylesheetContext.SelectAllForMessageTypeByKey(messageTypeId, includeNameLinks);
    }

    /// <summary>
    ///     Gets the lightweight stylesheets linked to a specific message type.
    /// </summary>
    /// <param name="messageTypeId">The message type identifier.</param>
    /// <param name="includeNameLinks">Set to true to include NameLink rows.</param>
    /// <returns>List of stylesheets with reduced fields.</returns>
    public IList<Stylesheet> GetLightByMessageType(int messageTypeId, bool includeNameLinks = false)
    {
        return stylesheetContext.SelectLightByMessageType(messageTypeId, includeNameLinks);
    }

    /// <summary>
    /// Gets the specified Stylesheet by key.
    /// </summary>
    /// <param name="stylesheetId">The stylesheetId.</param>
    /// <returns>Stylesheet based on key or null, if not found</returns>
    [Obsolete("Use GetById")]
    public Stylesheet GetByKey(int stylesheetId)
    {
        // Kept only as a forwarder. New callers should use GetById.
        return GetById(stylesheetId);
    }

    /// <summary>
    /// Returns the stylesheet with this id, or null if none is found, as GetByKey documents.
    /// </summary>
    public Stylesheet GetById(int stylesheetId)
    {
        return stylesheetContext.SelectById(stylesheetId);
    }

    /// <summary>
    /// Gets the specified Stylesheet by name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>Stylesheet based on name or null, if not found</returns>
    public Stylesheet GetByName(string name)
    {
        return stylesheetContext.SelectByName(name);
    }

    /// <summary>
    ///     Deletes the specified Stylesheet.
    /// </summary>
    /// <param name="stylesheet">The Stylesheet.</param>
    /// <param name="correlationId">User CorrelationId</param>
    public virtual void Delete(Stylesheet stylesheet, Guid correlationId)
    {
        // The correlation id is passed through GetGuid before it reaches the data layer.
        stylesheetContext.Delete(stylesheet, GetGuid(correlationId));
    }

    /// <summary>
    ///     Saves the specified Stylesheet.
    /// </summary>
    /// <param name="stylesheet">The Stylesheet.</param>
    /// <param name="correlationId">User CorrelationId</param>
    /// <returns>Saved Stylesheet</returns>
    public virtual Stylesheet Save(Stylesheet stylesheet, Guid correlationId)
    {
        // A null StylesheetId marks a new record, which is inserted. Any id, including 0, goes to
        // Update.
        return stylesheet.StylesheetId.HasValue
            ? stylesheetContext.Update(stylesheet, GetGuid(correlationId))
            : stylesheetContext.Insert(stylesheet, GetGuid(correlationId));
    }

    /// <summary>
    ///     Reset IsDeleted so the item is active from GUI again
    /// </summary>
    /// <param name="key">The stylesheet id.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    /// <returns>Saved Stylesheet</returns>
    public Stylesheet Restore(int key, Guid correlationId)
    {
        //Get
        var stylesheet = GetById(key);
        if (stylesheet == null)
        {
            return null;
        }
        //Update
        stylesheet.IsDeleted = false;
        // The stylesheet came from the database with its id set, so Save takes the Update path and
        // writes IsDeleted = false.
        return Save(stylesheet, GetGuid(correlationId));
    }

    /// <summary>
    ///     Determines whether a Stylesheet name is available.
    /// </summary>
    /// <param name="stylesheetName">The Stylesheet name.</param>
    /// <returns>
    ///     <c>true</c> if a Stylesheet name is available; otherwise, <c>false</c>.
    /// </returns>
    public bool IsNameAvailable(string stylesheetName)
    {
        // A name counts as available only when SelectByName finds no row at all.
        return GetByName(stylesheetName) == null;
    }
}
