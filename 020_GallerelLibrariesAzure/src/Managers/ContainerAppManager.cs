using Gallerel.Libraries.Api;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.ContainerApps;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Azure.Managers;

/// <summary>
///
/// </summary>
public class ContainerAppManager : _BaseResourceManager
{
    /// <summary>
    ///
    /// </summary>
    /// <param name="azureConnectionManager"></param>
    /// <param name="subscriptionId"></param>
    public ContainerAppManager(IAzureApiConnection azureConnectionManager, string subscriptionId) : base(azureConnectionManager, subscriptionId)
    {
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="resourceGroupName"></param>
    /// <param name="excludeFilters"></param>
    /// <returns></returns>
    public List<ContainerApp> GetContainerApps(string resourceGroupName, List<string> excludeFilters = null)
    {
        // The listing is scoped to one resource group, unlike the subscription-wide listings in
        // other managers.
        var listOfContainerApps = GetList<ContainerApp>(
            $"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.App/containerApps",
            ApiVersion.V_2024_03_01);

        // Are we filtering out container apps?
        if (listOfContainerApps == null || listOfContainerApps.Count <= 0 || excludeFilters == null || excludeFilters.Count <= 0)
        {
            // Null from the listing is passed through unchanged.
            return listOfContainerApps;
        }

        var listOfContainerAppsMatchingCriteria = new List<ContainerApp>();

        foreach (ContainerApp item in listOfContainerApps)
        {
            // Filters are regular expressions matched anywhere in the name; any match excludes the
            // app.
            if (excludeFilters == null || !excludeFilters.Any(x => Regex.IsMatch(item.Name, x)))
            {
                listOfContainerAppsMatchingCriteria.Add(item);
            }
        }

        return listOfContainerAppsMatchingCriteria;
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="resourceGroupName"></param>
    /// <param name="containerAppName"></param>
    /// <returns></returns>
    public ContainerApp GetContainerApp(string resourceGroupName, string containerAppName)
    {
        return Get<ContainerApp>(
            $"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.App/containerApps/{containerAppName}",
            ApiVersion.V_2024_03_01);
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="resourceGroupName"></param>
    /// <param name="containerAppName"></param>
    /// <returns></returns>
    public bool Start(string resourceGroupName, string containerAppName)
    {
        // Returns true when the start call answers 200 OK or 202 Accepted.
        return StartStop(resourceGroupName, containerAppName, true);
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="resourceGroupName"></param>
    /// <param name="containerAppName"></param>
    /// <returns></returns>
    public bool Stop(string resourceGroupName, string containerAppName)
    {
        // Returns true when the stop call answers 200 OK or 202 Accepted.
        return StartStop(resourceGroupName, containerAppName, false);
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="resourceGroupName"></param>
    /// <param name="containerAppName"></param>
    /// <param name="enable"></param>
    /// <returns></returns>
    private bool StartStop(string resourceGroupName, string containerAppName, bool enable)
    {
        // The action name becomes the last path segment, for example .../containerApps/app1/start.
        var action = enable ? "start" : "stop";

        var response = _azureApiConnection.Managment.HttpPost(
            $"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.App/containerApps/{containerAppName}/{action}",
            ApiVersion.V_2024_03_01);

        // 200 OK and 202 Accepted are both reported as true; any other status is reported as false.
        return response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Accepted;
    }
}
