/*
 * Summarises the monitor results of one integration: IntegrationId names it and MonitorStatuses
 * holds its entries. Each Views* property counts the entries that carry one status code. The
 * counts are recomputed by scanning the list on every read, and a null list reads as 0 for all of
 * them.
 */
namespace Gallerel.Libraries.Model.Config;

public class IntegrationMonitorStatuses
{

    public IntegrationMonitorStatuses()
    {
    }

    public int IntegrationId { get; set; }

    public List<MonitorStatus> MonitorStatuses { get; set; }

    /// <summary>
    /// Each count is a separate scan. For example, codes OK, OK, ERROR and null give ViewsOk 2,
    /// ViewsError 1 and ViewsNothingToMonitor 1.
    /// </summary>
    public int ViewsOk
    {
        get 
        {
            if (MonitorStatuses != null)
            {
                return MonitorStatuses.Count(i => i.StatusCode == MonitorStatusCode.OK);
            }

            return 0;
        }
    }

    public int ViewsError
    {
        get
        {
            if (MonitorStatuses != null)
            {
                return MonitorStatuses.Count(i => i.StatusCode == MonitorStatusCode.ERROR);
            }

            return 0;
        }
    }

    public int ViewsWarning
    {
        get
        {
            if (MonitorStatuses != null)
            {
                return MonitorStatuses.Count(i => i.StatusCode == MonitorStatusCode.WARNING);
            }

            return 0;
        }
    }

    public int ViewsUnavailable
    {
        get
        {
            if (MonitorStatuses != null)
            {
                return MonitorStatuses.Count(i => i.StatusCode == MonitorStatusCode.UNAVAILABLE);
            }

            return 0;
        }
    }

    public int ViewsConnectionError
    {
        get
        {
            if (MonitorStatuses != null)
            {
                return MonitorStatuses.Count(i => i.StatusCode == MonitorStatusCode.CONNECTION_ERROR);
            }

            return 0;
        }
    }

    public int ViewsNothingToMonitor
    {
        get
        {
            if (MonitorStatuses != null)
            {
                // An entry with no status code at all is counted here, together with entries that
                // are explicitly NOTHING_TO_MONITOR.
                return MonitorStatuses.Count(i => i.StatusCode == null || i.StatusCode == MonitorStatusCode.NOTHING_TO_MONITOR);
            }

            return 0;
        }
    }
}
