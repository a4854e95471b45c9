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
        // This lists the Microsoft.Web/sites resources in the configured resource group with API
        // version 2020-06-01.
        return this.GetList<ApiApp>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites", ApiVersion.V_2020_06_01);
    }
}
