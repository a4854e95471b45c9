/*
 * Manages Azure Data Factory through the management API, pinned to API version 2018-06-01. It
 * lists factories with regex name exclusion, reads a single factory and its pipelines, and starts
 * pipeline runs. It also counts a factory's integration runtimes, linked services, datasets and
 * triggers. Run queries are posted directly through the connection's management client.
 * QueryAllPipelineRunsByDataFactory repeats that call, feeding each continuation token back into
 * the caller's query object until no token remains. The remaining calls go through the base class
 * helpers, using the subscription id from the constructor.
 */
using Flurl;
using Newtonsoft.Json;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Exceptions;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.Base;
using Gallerel.Libraries.Azure.Models.DataFactory;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Azure.Managers;

/// <summary>
///
/// </summary>
public class DataFactoryManager : _BaseResourceManager
{
    /// <summary>
    ///
    /// </summary>
    /// <param name="azureConnectionManager"></param>
    /// <param name="subscriptionId"></param>
    public DataFactoryManager(IAzureApiConnection azureConnectionManager, string subscriptionId) : base(azureConnectionManager, subscriptionId)
    {
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="excludeFilters"></param>
    /// <returns></returns>
    public List<Factory> GetDataFactories(List<string> excludeFilters = null)
    {
        // Lists factories across the whole subscription, without a resource group filter.
        var listOfFactories = GetList<Factory>($"subscriptions/{_subscriptionId}/providers/Microsoft.DataFactory/factories", ApiVersion.V_2018_06_01);

        // Are we filtering out factories?
        if (listOfFactories == null || listOfFactories.Count <= 0 || excludeFilters == null || excludeFilters.Count <= 0)
        {
            // A null or empty result, or a missing or empty filter list, returns the fetched list
            // unchanged.
            return listOfFactories;
        }

        var listOfFactoriesMatchingCriteria = new List<Factory>();

        foreach (Factory item in listOfFactories)
        {
            // A factory is dropped when its name matches any filter anywhere in the string. For
            // example, "dev" excludes both "adf-dev" and "devtools-adf".
            if (excludeFilters == null || !excludeFilters.Any(x => Regex.IsMatch(item.Name, x)))
            {
                listOfFactoriesMatchingCriteria.Add(item);
            }
        }

        // The surviving factories keep the API's order.
        return listOfFactoriesMatchingCriteria;
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="resourceGroupName"></param>
    /// <param name="factoryName"></param>
    /// <returns></returns>
    public Factory GetFactory(string resourceGroupName, string factoryName)
    {
        // Reads one factory by its resource group and name.
        return Get<Factory>(
            $"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.DataFactory/factories/{factoryName}",
            ApiVersion.V_2018_06_01);
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="resourceGroupName"></param>
    /// <param name="factoryName"></param>
    /// <returns></returns>
    public List<Pipeline> GetPipelinesByDataFactory(string resourceGroupName, string factoryName)
    {
        // Returns the pipelines defined in the named factory.
        return GetList<Pipeline>(
            $"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers//Microsoft.DataFactory/factories/{factoryName}/pipelines",
            ApiVersion.V_2018_06_01);
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="resourceGroupName"></param>
    /// <param name="factoryName"></param>
    /// <param name="query"></param>
    /// <returns></returns>
    public PipelineRunsResponse QueryPipelineRunsByDataFactory(string resourceGroupName, string factoryName, PipelineRunsQuery query)
    {
        /*
            HTTP POST:
            https://management.azure.com/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.DataFactory/factories/{factoryName}/queryPipelineRuns?api-version=2018-06-01
        */

        ApiResponse response = _azureApiConnection.Managment.HttpPost(
            $"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers//Microsoft.DataFactory/factories/{factoryName}/queryPipelineRuns",
            JsonConvert.SerializeObject(query),
            ApiVersion.V_2018_06_01);

        // A transport or HTTP error recorded on the response is raised as ApiResponseException,
        // which carries the whole response.
        if (response.Exception != null)
        {
            throw new ApiResponseException(response);
        }

        // A call without an error but also without a body is treated as a failure, rather than
        // returning null.
        if (response.Body == null)
        {
            throw new Exception("No content returned. The response body is null.");
        }

        // The body is parsed into the page of runs plus the continuation token for the next page.
        var contentAsJson = JsonConvert.DeserializeObject<PipelineRunsResponse>(response.Body);

        return contentAsJson;
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="resourceGroupName"></param>
    /// <param name="factoryName"></param>
    /// <param name="query"></param>
    /// <returns></returns>
    public List<PipelineRun> QueryAllPipelineRunsByDataFactory(string resourceGroupName, string factoryName, PipelineRunsQuery query)
    {
        /*
            HTTP POST:
            https://management.azure.com/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.DataFactory/factories/{factoryName}/queryPipelineRuns?api-version=2018-06-01
        */

        var allRunsList = new List<PipelineRun>();

        // Starting with null makes the first request fetch the first page.
        string continuationToken = null;

        do
        {
            // This writes into the caller's query object. After the loop, query.ContinuationToken
            // holds the token sent for the last page, or null if there was only one page. A caller
            // reusing the same query must reset it.
            query.ContinuationToken = continuationToken;

            // Each page is a separate POST. Any exception thrown for a page ends the loop, and
            // runs gathered so far are lost.
            PipelineRunsResponse runsResponse = QueryPipelineRunsByDataFactory(resourceGroupName, factoryName, query);

            // A page with no run list adds nothing, but its token is still followed.
            if (runsResponse?.PipelineRun != null)
            {
                allRunsList.AddRange(runsResponse.PipelineRun);
            }

            // The loop stops once the token is null, empty or whitespace. For example, pages
            // answering with tokens "a", "b" and then none make three calls, and their runs are
            // joined in that order.
            continuationToken = runsResponse?.ContinuationToken;
        }

        while (!string.IsNullOrWhiteSpace(continuationToken));

        // An empty list means no page held any runs.
        return allRunsList;
    }


    /// <summary>
    ///
    /// </summary>
    /// <param name="resourceGroupName"></param>
    /// <param name="factoryName"></param>
    /// <param name="pipelineName"></param>
    /// <param name="isRecovery"></param>
    /// <param name="startFromFailure"></param>
    /// <param name="referencePipelineRunId"></param>
    /// <param name="startActivityName"></param>
    /// <returns></returns>
    public PipelineRun CreateRun(string resourceGroupName, string factoryName, string pipelineName, bool isRecovery, bool startFromFailure = true, string referencePipelineRunId = null, string startActivityName = null)
    {
        /*
            HTTP POST:
            https://management.azure.com/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.DataFactory/factories/{factoryName}/pipelines/{pipelineName}/createRun?api-version=2018-06-01&isRecovery={isRecovery}&startFromFailure={startFromFailure}
        */

        var resource = $"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.DataFactory/factories/{factoryName}/pipelines/{pipelineName}/createRun";

        // Query parameters are built only for a recovery run or a rerun of a reference run.
        // isRecovery=false with referencePipelineRunId "abc" sends only
        // referencePipelineRunId=abc. isRecovery=true with the default startFromFailure and no
        // activity name sends isRecovery=true&startFromFailure=true.
        if (isRecovery || !string.IsNullOrWhiteSpace(referencePipelineRunId))
        {
            var queryParams = new QueryParamCollection();

            if (!string.IsNullOrWhiteSpace(referencePipelineRunId))
            {
                // Whitespace-only ids are treated as absent and not sent.
                queryParams.Add("referencePipelineRunId", referencePipelineRunId, false, Flurl.NullValueHandling.Remove);
            }

            if (isRecovery)
            {
                // startActivityName and startFromFailure are only sent inside this branch, so
                // without isRecovery they are ignored even though startFromFailure defaults to
                // true.
                queryParams.Add("isRecovery", true, false, Flurl.NullValueHandling.Remove);

                if (!string.IsNullOrWhiteSpace(startActivityName))
                {
                    queryParams.Add("startActivityName", startActivityName, false, Flurl.NullValueHandling.Remove);
                }

                if (startFromFailure)
                {
                    // When startFromFailure is false, the parameter is omitted rather than sent as
                    // false.
                    queryParams.Add("startFromFailure", true, false, Flurl.NullValueHandling.Remove);
                }
            }

            // The response body of the createRun POST is returned as a PipelineRun.
            var createRunResponse = Post<PipelineRun>(resource, queryParams, null, ApiVersion.V_2018_06_01);

            return createRunResponse;
        }
        else
        {
            // A plain run posts with no extra query parameters.
            var createRunResponse = Post<PipelineRun>(resource, ApiVersion.V_2018_06_01);

            return createRunResponse;
        }
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="resourceGroupName"></param>
    /// <param name="factoryName"></param>
    /// <returns></returns>
    public int GetIntegrationRuntimeCount(string resourceGroupName, string factoryName)
    {
        // Only the number of listed items is used, so each one is read as a bare resource
        // reference.
        var result = GetList<AzureResourceReference>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.DataFactory/factories/{factoryName}/integrationRuntimes", ApiVersion.V_2018_06_01);

        // A null listing counts as zero. The same rule holds for the other count methods below.
        return result?.Count ?? 0;
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="resourceGroupName"></param>
    /// <param name="factoryName"></param>
    /// <returns></returns>
    public int GetLinkedServiceCount(string resourceGroupName, string factoryName)
    {
        var result = GetList<AzureResourceReference>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.DataFactory/factories/{factoryName}/linkedservices", ApiVersion.V_2018_06_01);

        return result?.Count ?? 0;
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="resourceGroupName"></param>
    /// <param name="factoryName"></param>
    /// <returns></returns>
    public int GetDatasetCount(string resourceGroupName, string factoryName)
    {
        var result = GetList<AzureResourceReference>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.DataFactory/factories/{factoryName}/datasets", ApiVersion.V_2018_06_01);

        return result?.Count ?? 0;
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="resourceGroupName"></param>
    /// <param name="factoryName"></param>
    /// <returns></returns>
    public int GetTriggerCount(string resourceGroupName, string factoryName)
    {
        var result = GetList<AzureResourceReference>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.DataFactory/factories/{factoryName}/triggers", ApiVersion.V_2018_06_01);

        return result?.Count ?? 0;
    }
}
