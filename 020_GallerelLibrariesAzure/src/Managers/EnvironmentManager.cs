/*
 * Lists and reads Azure Container Apps managed environments in a given resource group, through the
 * base class's GetList/Get helpers with API version 2023-05-01. Listing can drop environments
 * whose names match exclusion regexes. The using alias makes Environment mean the container apps
 * model type throughout the file.
 */
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.ContainerApps;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Environment = Gallerel.Libraries.Azure.Models.ContainerApps.Environment;

namespace Gallerel.Libraries.Azure.Managers;

/// <summary>
///
/// </summary>
public class EnvironmentManager : _BaseResourceManager
{
    /// <summary>
    ///
    /// </summary>
    /// <param name="azureConnectionManager"></param>
    /// <param name="subscriptionId"></param>
    public EnvironmentManager(IAzureApiConnection azureConnectionManager, string subscriptionId) : base(azureConnectionManager, subscriptionId)
    {
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="resourceGroupName"></param>
    /// <param name="excludeFilters"></param>
    /// <returns></returns>
    public List<Environment> GetEnvironments(string resourceGroupName, List<string> excludeFilters = null)
    {
        // Scoped to one resource group, unlike the subscription-wide listings in the other
        // managers.
        var listOfEnvironments = GetList<Environment>(
            $"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.App/managedEnvironments",
            ApiVersion.V_2023_05_01);

        // Are we filtering out environments?
        if (listOfEnvironments == null || listOfEnvironments.Count <= 0 || excludeFilters == null || excludeFilters.Count <= 0)
        {
            // A null listing, an empty listing, or an absent filter list is handed back untouched.
            return listOfEnvironments;
        }

        var listOfEnvironmentsMatchingCriteria = new List<Environment>();

        foreach (Environment item in listOfEnvironments)
        {
            // Any partial regex match excludes the environment. For example, "^prod" drops
            // "prod-env" but keeps "env-prod".
            if (excludeFilters == null || !excludeFilters.Any(x => Regex.IsMatch(item.Name, x)))
            {
                listOfEnvironmentsMatchingCriteria.Add(item);
            }
        }

        return listOfEnvironmentsMatchingCriteria;
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="resourceGroupName"></param>
    /// <param name="environmentName"></param>
    /// <returns></returns>
    public Environment GetEnvironment(string resourceGroupName, string environmentName)
    {
        // Reads one managed environment by its resource group and name.
        return Get<Environment>(
            $"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.App/managedEnvironments/{environmentName}",
            ApiVersion.V_2023_05_01);
    }
}
