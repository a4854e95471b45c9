using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.EventGrids.EventSubscriptions;
using Gallerel.Libraries.Azure.Models.EventGrids.Topics;
using System;
using System.Collections.Generic;
using System.Linq;
#if !NET48
using System.Runtime.Intrinsics.X86;
#endif
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Azure.Managers;

/// <summary>
///
/// </summary>
public class EventGridManager : _BaseResourceManager
{
    /// <summary>
    ///
    /// </summary>
    /// <param name="azureConnectionManager"></param>
    /// <param name="subscriptionId"></param>
    /// <param name="resourceGroup"></param>
    public EventGridManager(IAzureApiConnection azureConnectionManager, string subscriptionId, string resourceGroup) : base(azureConnectionManager, subscriptionId, resourceGroup)
    {
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="excludeFilters"></param>
    /// <returns></returns>
    public List<EventGridTopic> GetTopics(List<string> excludeFilters = null)
    {
        // The resource group comes from the constructor, so this manager is bound to one group.
        var listOfTopics = GetList<EventGridTopic>(
            $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.EventGrid/topics",
            ApiVersion.V_2022_06_15);

        // Are we filtering out topics?
        if (listOfTopics == null || listOfTopics.Count <= 0 || excludeFilters == null || excludeFilters.Count <= 0)
        {
            // A null listing is returned unchanged.
            return listOfTopics;
        }

        var listOfTopicsMatchingCriteria = new List<EventGridTopic>();

        foreach (EventGridTopic item in listOfTopics)
        {
            // Topic names matching any exclusion regex, even only in part, are left out.
            if (excludeFilters == null || !excludeFilters.Any(x => Regex.IsMatch(item.Name, x)))
            {
                listOfTopicsMatchingCriteria.Add(item);
            }
        }

        return listOfTopicsMatchingCriteria;
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public EventGridTopic GetTopic(string name)
    {
        // Reads a single topic in the resource group given to the constructor.
        return Get<EventGridTopic>(
            $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.EventGrid/topics/{name}",
            ApiVersion.V_2022_06_15);
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="resourceName"></param>
    /// <returns></returns>
    public List<EventSubscription> GetEventSubscriptions(string resourceName)
    {
        // Lists subscriptions nested under the topic's own provider path, so resourceName must be
        // a topic in that group.
        return GetList<EventSubscription>(
            $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.EventGrid/topics/{resourceName}/providers/Microsoft.EventGrid/eventSubscriptions",
            ApiVersion.V_2022_06_15);
    }
}
