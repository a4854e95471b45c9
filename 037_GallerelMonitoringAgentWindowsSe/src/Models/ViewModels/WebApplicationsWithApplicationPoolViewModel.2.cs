/*
 * Joins IIS web applications to their application pools by pool name and exposes the result as a
 * name-sorted list of flattened rows for display.
 */
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.MonitoringAgent.WindowsServer.Models.Query;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.ViewModels;
public class WebApplicationsWithApplicationPoolViewModel
{
    private List<WebApplicationsWithApplicationPoolInfo> _applications;
    public WebApplicationsWithApplicationPoolViewModel(bool applicationPoolsupported, List<IISWebApplication> applications, List<IISApplicationPool> applicationPools)
    {

        _applications = new List<WebApplicationsWithApplicationPoolInfo>();

        foreach (var app in applications)
        {
            // Matching is exact and case-sensitive, and the first matching pool wins. An app whose
            // pool is missing still gets a row, with pool name, status and icon left null.
            var appPool = applicationPools.FirstOrDefault(a => a.Name == app.ApplicationPoolName);

            _applications.Add(new WebApplicationsWithApplicationPoolInfo()
            {
                Name = app.Name,
                ApplicationPoolName = appPool?.Name,
                Status = appPool?.StateDescription,
                StatusIcon = appPool?.StateIcon,
                ApplicationPoolsupported = applicationPoolsupported,

            });
        }
         
        // Sorting runs once all rows exist and uses string.CompareTo, which is culture-aware.
        // Example: apps "web2" and "Api" come out as "Api", "web2".
        _applications.Sort((a, b) =>
        {
            return a.Name.CompareTo(b.Name);
        });
    }

    /// <summary>
    /// Returns the internal list itself, so changes a caller makes to it show up in this view
    /// model.
    /// </summary>
    public List<WebApplicationsWithApplicationPoolInfo> Applications { get { return _applications;  } }
}

public class WebApplicationsWithApplicationPoolInfo
{
    public string Name { get; set; }
    public string Status { get; set; }
    public string StatusIcon { get; set; }
    public bool ApplicationPoolsupported { get; set; }
    public string ApplicationPoolName { get; set; }
}
