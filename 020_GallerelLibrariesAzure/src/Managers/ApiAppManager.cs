using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.ApiApps;

using Gallerel.Libraries.Azure.Connections.Interfaces;

namespace Gallerel.Libraries.Azure.Managers;

/// <summary>
/// Manager for Azure API Apps
/// </summary>
public class ApiAppManager : _BaseResourceManager
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ApiAppManager"/> class.
    /// </summary>
    /// <param name="azureConnectionManager">The azure connection manager.</param>
    /// <param name="subscriptionId">The subscription unique identifier.</param>
    /// <param name="resourceGroup">The resource group.</param>
    /// <param name="subscriptionName">Name of the subscription.</param>
    public ApiAppManager(IAzureApiConnection azureConnectionManager, string subscriptionId, string resourceGroup, string subscriptionName) : base(azureConnectionManager, subscriptionId, resourceGroup, subscriptionName)
    {

    }

    /// <summary>
    /// Gets the API apps.
    /// </summary>
    /// <returns>List&lt;ApiApp&gt;.</returns>
    public List<ApiApp> GetApiApps()
    {
        // This lists every resource in the subscription with API version 2020-06-01. It does not
        // filter by resource group or type, and the resource group passed to the constructor plays
        // no part in this path.
        return this.GetList<ApiApp>($"subscriptions/{_subscriptionId}/resources", ApiVersion.V_2020_06_01);
    }
}
