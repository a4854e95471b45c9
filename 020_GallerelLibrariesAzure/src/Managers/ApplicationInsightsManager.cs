/*
 * Reads Application Insights data through two different APIs: the Azure management API for
 * components and API keys, and the Application Insights query API for Kusto queries. Listing,
 * single reads and key listing go through the base class's GetList/Get helpers, using the
 * subscription id given to the constructor and API version 2015-05-01. ExecuteQuery wraps the
 * query text with ToQueryJson, then posts it through the connection's ApplicationInsights client.
 * Non-success status codes are turned into exceptions before the body is parsed.
 */
using Flurl;
using Newtonsoft.Json;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.ApplicationInsights.Components;
using Gallerel.Libraries.Azure.Models.ApplicationInsights.Query;
using Gallerel.Libraries.Azure.Models.ApplicationInsights.Query.Response;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Azure.Managers;

public class ApplicationInsightsManager : _BaseResourceManager
{
    /// <summary>
    ///
    /// </summary>
    /// <param name="azureConnectionManager"></param>
    /// <param name="subscriptionId"></param>
    public ApplicationInsightsManager(IAzureApiConnection azureConnectionManager, string subscriptionId) : base(azureConnectionManager, subscriptionId)
    {
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="excludeFilters"></param>
    /// <returns></returns>
    /// <exception cref="System.ArgumentNullException"></exception>
    public List<Component> GetComponents(List<string> excludeFilters = null)
    {
        // The path has no resource group segment, so the listing covers every component in the
        // subscription.
        var listOfEventHubs = GetList<Component>($"subscriptions/{_subscriptionId}/providers/Microsoft.Insights/components", ApiVersion.V_2015_05_01);

        // Are we filtering out components?
        if (listOfEventHubs == null || listOfEventHubs.Count <= 0 || excludeFilters == null || excludeFilters.Count <= 0)
        {
            // The fetched list is returned as is, including a null or empty list, when there is
            // nothing to filter or no filters were given.
            return listOfEventHubs;
        }

        var listOfEventHubsMatchingCriteria = new List<Component>();

        foreach (Component item in listOfEventHubs)
        {
            // Regex.IsMatch finds a match anywhere in the name, so a filter "test" excludes
            // "app-test-01", while "^test$" excludes only a component named exactly "test". A
            // component matching any one filter is dropped.
            if (excludeFilters == null || !excludeFilters.Any(x => Regex.IsMatch(item.Name, x)))
            {
                listOfEventHubsMatchingCriteria.Add(item);
            }
        }

        // Kept components stay in the order the API returned them.
        return listOfEventHubsMatchingCriteria;
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="resourceGroupName"></param>
    /// <param name="resourceName"></param>
    /// <returns></returns>
    public Component GetComponent(string resourceGroupName, string resourceName)
    {
        // https://learn.microsoft.com/en-us/rest/api/application-insights/components/get?view=rest-application-insights-2015-05-01&tabs=HTTP
        return Get<Component>(
            $"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Insights/components/{resourceName}",
            ApiVersion.V_2015_05_01);
    }


    /// <summary>
    ///
    /// </summary>
    /// <param name="resourceGroupName"></param>
    /// <param name="resourceName"></param>
    /// <returns></returns>
    public List<APIKey> GetApiKeys(string resourceGroupName, string resourceName)
    {
        var queryParams = new QueryParamCollection();
        queryParams.Add("commandName", "AppInsightsExtension.", false, Flurl.NullValueHandling.Remove);

        // https://learn.microsoft.com/en-us/rest/api/application-insights/aPIKeys/list?view=rest-application-insights-2015-05-01&tabs=HTTP
        return GetList<APIKey>(
            $"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Insights/components/{resourceName}/ApiKeys",
            ApiVersion.V_2015_05_01);
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="kustoQuery"></param>
    /// <returns></returns>
    public string ToQueryJson(string kustoQuery)
    {
        // The anonymous property name becomes the JSON key, so the query text "requests | take 5"
        // serializes to {"query":"requests | take 5"}, with quotes and backslashes in the query
        // escaped by Json.NET.
        var query = new
        {
            query = kustoQuery
        };

        var queryAsJson = JsonConvert.SerializeObject(query);

        return queryAsJson;
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="appId"></param>
    /// <param name="query"></param>
    /// <returns></returns>
    public PrimaryResult ExecuteQuery(string appId, string query)
    {
        // The path is relative to the query service host used by the ApplicationInsights client,
        // not the management host. An empty query parameter collection and an empty header list
        // are passed.
        var requestPayload = ToQueryJson(query);

        // HTTP POST URL: https://api.applicationinsights.io/v1/apps/{app-id}/query

        var response = _azureApiConnection.ApplicationInsights.HttpPost(
            $"/v1/apps/{appId}/query",
            new QueryParamCollection(),
            [],
            requestPayload,
            ApiVersion.V_2024_04_01);

        // 401 is turned into an access exception; other failure codes raise a general exception
        // instead of having their body deserialized as a result.
        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            throw new UnauthorizedAccessException($"Client is not allowed to perform the query. Please review access rights in the Azure Portal. HTTP Status Code='{response.StatusCode}'");
        }

        if ((int)response.StatusCode < 200 || (int)response.StatusCode > 299)
        {
            throw new InvalidOperationException($"Query failed. HTTP Status Code='{response.StatusCode}', Body='{response.Body}'");
        }

        // Only a 2xx body reaches this point, and it is mapped onto PrimaryResult by Json.NET.
        var contentAsJson = JsonConvert.DeserializeObject<PrimaryResult>(response.Body);

        return contentAsJson;
    }
}
