using Gallerel.Libraries.Common;
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Api.v4.MonitorSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Log.MonitorSearch;

namespace Gallerel.Libraries.Core;

#pragma warning disable IDE0079
#pragma warning disable S1451
#pragma warning disable CA1062

/// <summary>
/// Manager for monitor events stored across several log databases; counts and pages are combined
/// over every log database whose interval overlaps the requested dates.
/// </summary>
public class MonitorEventManager : BaseManager
{
    private readonly DAL.Log.MonitorEvents monitorEventsContext;

    #region Constructor

    public MonitorEventManager(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
        this.monitorEventsContext = new DAL.Log.MonitorEvents(connectionString, domainUser);
    }

    #endregion

    /// <summary>
    /// Counts by message view.
    /// </summary>
    /// <param name="monitorView">The message view.</param>
    /// <param name="fromDate">From date.</param>
    /// <param name="toDate">To date.</param>
    /// <returns>System.Int32.</returns>
    public int CountByMonitorView(MonitorView monitorView, DateTime fromDate, DateTime toDate)
    {
        var logDatabaseManager = new LogDatabasesManager(this._connectionString, this._currentUser);

        var numberOfMessageCount = 0;

        // Each log database covering part of the interval contributes its own count, so the result
        // is the sum over all of them, and zero when none overlap.
        foreach (var logDatabase in logDatabaseManager.SelectLogDatabasesInInterval(fromDate, toDate, true))
        {
            numberOfMessageCount += this.monitorEventsContext.CountByMonitorViewId(
                monitorView.MonitorViewId!.Value,
                fromDate,
                toDate,
                logDatabase.Server!,
                logDatabase.Database!);
        }

        return numberOfMessageCount;
    }

    /// <summary>
    /// Deletes log Monitor Events that are older than X days.
    /// </summary>
    /// <param name="logDatabase">The log database.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    public void DeleteOldMonitorEvents(LogDatabase logDatabase, Guid correlationId)
    {
        this.monitorEventsContext.DeleteOldMonitorEvents(logDatabase.Server!, logDatabase.Database!, GetGuid(correlationId));
    }

    /// <summary>
    /// Saves the specified Monitor Event.
    /// </summary>
    /// <param name="monitorEvent">The Monitor Event.</param>
    public void Save(MonitorEvent monitorEvent)
    {
        this.monitorEventsContext.InsertEvent(monitorEvent);
    }

    /// <summary>
    /// Saves Monitor Event from Resource (Used from Monitor UI), Saves with UtcNow
    /// </summary>
    /// <param name="resource">The resource.</param>
    public void SaveNowFromResource(Resource resource)
    {
        // Both checks run before anything is built, so an invalid resource never reaches the
        // insert.
        if (resource is null)
        {
            throw new NullReferenceException("Resource must not be null to allow logging of Monitor Event!");
        }

        // Ids of zero or below count as unsaved resources and are rejected like a missing id.
        if (resource.ResourceId is null || resource.ResourceId.Value <= 0)
        {
            throw new Exception("Resource must have a ResourceId set to allow logging of Monitor Event!");
        }

        var monitorEvent = new MonitorEvent
        {
            LogDateTime = DateTime.UtcNow,
            Resource = resource,
            StatusCode = resource.StatusCode,
            ErrorCode = resource.ErrorCode
        };

        // Writes back to the caller's resource as well, so after this call its LogText is never
        // null.
        resource.LogText ??= string.Empty;
        monitorEvent.LogText = resource.LogText;

        // Save Expected StatusCode if different from StatusCode
        if (resource.StatusCode != resource.ExpectedStatusCode)
        {
            monitorEvent.ExpectedStatusCode = resource.ExpectedStatusCode;
        }
        else
        {
            monitorEvent.ExpectedStatusCode = null;
        }

        this.monitorEventsContext.InsertEvent(monitorEvent);
    }

    public List<MonitorEvent> GetByResourceId(int resourceId, DateTime fromDate, DateTime toDate, int numberOfItems, int page,
        out int totalNumberOfMonitorEvents)
    {
        var logDatabaseManager = new LogDatabasesManager(this._connectionString, this._currentUser);

        // Counts per log database decide which databases the requested page falls into; each slice
        // carries the Skip and Take to apply inside one database, newest first. For example, 10
        // items on page 2 with counts 15 and 20 would take rows 11 to 15 from the first and 5 rows
        // from the next.
        var slices = LogDatabasePaging.GetNewestFirstPage(
            logDatabaseManager.SelectLogDatabasesInInterval(fromDate, toDate, true),
            logDatabase => this.monitorEventsContext
                .CountByResourceId(resourceId, fromDate, toDate, logDatabase.Server!, logDatabase.Database!),
            numberOfItems,
            page,
            out totalNumberOfMonitorEvents);

        var monitorEvents = new List<MonitorEvent>();

        foreach (var logDatabasePage in slices)
        {
            var logDatabaseItems = this.monitorEventsContext.SelectByResourceId(
                resourceId,
                fromDate,
                toDate,
                logDatabasePage.LogDatabase.Server!,
                logDatabasePage.LogDatabase.Database!,
                logDatabasePage.Take,
                1,
                logDatabasePage.Skip);

            // A log database may return null for its slice; it is skipped so the combined page
            // just holds fewer items.
            if (logDatabaseItems is not null)
            {
                monitorEvents.AddRange(logDatabaseItems);
            }
        }

        return monitorEvents;
    }

    public int CountByResourceId(int resourceId, DateTime fromDate, DateTime toDate)
    {
        var logDatabaseManager = new LogDatabasesManager(this._connectionString, this._currentUser);

        var numberOfEvents = 0;

        foreach (var logDatabase in logDatabaseManager.SelectLogDatabasesInInterval(fromDate, toDate, true))
        {
            numberOfEvents += this.monitorEventsContext.CountByResourceId(
                resourceId,
                fromDate,
                toDate,
                logDatabase.Server!,
                logDatabase.Database!);
        }

        return numberOfEvents;
    }

    /// <summary>
    /// Gets resources from MonitorEvents based on Search Parameters.
    /// </summary>
    /// <param name="searchParameters">The search parameters.</param>
    /// <param name="monitorViewId">Optional MonitorViewId filter</param>
    /// <returns>List&lt;SearchResources&gt;.</returns>
    public List<SearchResources> MonitorSearchResources(SearchParameters searchParameters, int monitorViewId)
    {
        return this.monitorEventsContext.MonitorSearchResources(searchParameters, monitorViewId);
    }

    /// <summary>
    /// Gets the count of TrackingEvents based on Search Parameters.
    /// This is used for counting the number of events in the log database for a given search criteria.
    /// </summary>
    /// <param name="searchParameters">The search parameters.</param>
    /// <returns>MonitorSearchCount.</returns>
    public MonitorSearchCount MonitorSearchCount(SearchParameters searchParameters)
    {
        return this.monitorEventsContext.MonitorSearchCount(searchParameters);
    }

    /// <summary>
    /// Gets TrackingEvents based on Search Parameters.
    /// </summary>
    /// <param name="searchParameters">The search parameters.</param>
    /// <param name="monitorViewId">The optional monitorViewId</param>
    /// <returns>List&lt;MonitorSearchResultEvent&gt;.</returns>
    public List<MonitorSearchResultEvent> MonitorSearch(SearchParameters searchParameters, int monitorViewId)
    {
        return this.monitorEventsContext.MonitorSearch(searchParameters, monitorViewId);
    }

    /// <summary>
    /// Gets Monitor Events from all log databases between specified dates.
    /// </summary>
    /// <param name="logDatabases">List of log databases to search.</param>
    /// <param name="from">The start date/time of the interval.</param>
    /// <param name="to">The end date/time of the interval.</param>
    /// <param name="resourceId">Optional ResourceId filter. If null, all resources are included.</param>
    /// <param name="monitorViewId">Optional MonitorView filter. If null, all resources are included regardless of their MonitorView.</param>
    /// <param name="resourceName">Optional ResourceName filter. If specified, only events for this resource are retrieved.</param>
    /// <returns>List of MonitorEventInTimeSpan objects.</returns>
    public List<MonitorEventInTimeSpan> GetAllBetweenTimes(List<LogDatabase> logDatabases, DateTime from, DateTime to, int? resourceId = null, int? monitorViewId = null, string resourceName = null)
    {
        return this.monitorEventsContext.SelectAllBetweenTimes(logDatabases, from, to, resourceId, monitorViewId, resourceName);
    }
}
