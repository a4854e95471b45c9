using Newtonsoft.Json;

using Gallerel.Libraries.Api;
using Gallerel.Libraries.CloudHub.Model;

using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.CloudHub.Managers;

/// <summary>
/// Manager for handling Cloud Hub Connection
/// </summary>
public class ServersManager : BaseManager
{
    /// <summary>
    /// Main constructor for this class
    /// </summary>
    /// <param name="cloudHubConnectionManager">connection manager</param>
    /// <param name="hybridConnectionManager">hybrid connection manager</param>
    public ServersManager(ref CloudHubConnectionManager cloudHubConnectionManager, ref HybridConnectionManager hybridConnectionManager) : base(ref cloudHubConnectionManager, ref hybridConnectionManager)  { }

    /// <summary>
    /// Get Servers List
    /// </summary>
    /// <returns></returns>
    public List<Server> GetServers(out ApiResponse response)
    {
        // The servers list comes from the hybrid API, not the CloudHub one.
        var url = $"{"servers"}";

        var apiResponse = hybridConnectionManager.GetRequest(url);

        if (apiResponse.Exception == null)
        {
            response = null;
            // Only the Data member of the wrapper is returned; a null body would make
            // deserialization throw.
            return JsonConvert.DeserializeObject<ServerResponse>(apiResponse.Body).Data;
        }
        else
        {
            response = apiResponse;
            return null;
        }
    }

    /// <summary>
    /// Get Logs for applications
    /// </summary>
    /// <param name="applicationName"></param>
    /// <param name="deploymentId"></param>
    /// <param name="instanceId"></param>
    /// <param name="startTime"></param>
    /// <param name="endTime"></param>
    /// <param name="filter"></param>
    /// <param name="limit"></param>
    /// <param name="maxMessageLength"></param>
    /// <param name="descending"></param>
    /// <returns></returns>
    public List<LogEvent> GetLogs(string applicationName, string deploymentId, string instanceId,
        long startTime, long endTime, string filter, int limit, int maxMessageLength,
        bool descending)
    {
        // The time range, filter, limit, length and order arguments go in the body as the search
        // criteria.
        var url = $"applications/{applicationName}/logs";
        var body = new LogRequestBody2 { DeploymentId = deploymentId, InstanceId = instanceId, StartTime = startTime, EndTime = endTime, Text = filter, Limit = limit, LimitMsgLen = maxMessageLength, Descending = descending };

        // A failed request returns null instead of deserializing its body as a log list.
        var apiResponse = cloudHubConnectionManager.PostRequest(url, JsonConvert.SerializeObject(body));
        if (apiResponse.Exception != null)
        {
            return null;
        }

        var results = JsonConvert.DeserializeObject<List<LogEventApiResult>>(apiResponse.Body);
        if (results == null)
        {
            return null;
        }

        var logEvents = results.Select(l => l.ConvertToLogEvent()).ToList();

        return logEvents;
    }

    /// <summary>
    /// Get details about an Application
    /// </summary>
    /// <param name="applicationName">Name of the App</param>
    /// <returns></returns>
    public Application GetApplicationByName(string applicationName, out ApiResponse response)
    {
        var url = $"applications/{applicationName}";

        var result = cloudHubConnectionManager.GetRequest(url);

        if (result.Exception == null)
        {
            response = null;
            return JsonConvert.DeserializeObject<Application>(result.Body);
        }
        else
        {
            response = result;
            return null;
        }
    }

    /// <summary>
    /// Get details about an Application
    /// </summary>
    /// <param name="applicationName">Name of the application</param>
    /// <param name="numberOfItems">Number of items</param>
    /// <param name="page">The page number, that the items should be retrived from</param>
    /// <returns></returns>
    public List<Deployment> GetDeploymentsByApplicationName(string applicationName, int numberOfItems, int page, out ApiResponse response)
    {
        var limit = numberOfItems;  // maximum number of records to retrieve
        // Pages count from 1: page 3 with 20 items gives offset 40. Page 0 gives a negative
        // offset.
        var offset = (page - 1) * numberOfItems;    // the index of the first record to retrieve
        var orderByDate = "DESC";

        var url = $"applications/{applicationName}/deployments?limit={limit}&offset={offset}&orderByDate={orderByDate}";

        var result = cloudHubConnectionManager.GetRequest(url);

        if (result.Exception == null)
        {
            response = null;

            return JsonConvert.DeserializeObject<DeploymentsApiResult>(result.Body).data;
        }
        else
        {
            response = result;
            return null;
        }
    }

    /// <summary>
    /// Get details about an Application
    /// </summary>
    /// <param name="applicationName">Name of the app</param>
    /// <returns></returns>
    public List<Deployment> GetDeploymentsByApplicationName(string applicationName, out ApiResponse response)
    {
        // Without paging arguments this returns the 25 newest deployments.
        var limit = 25;  // maximum number of records to retrieve
        var offset = 0;    // the index of the first record to retrieve
        var orderByDate = "DESC";

        var url = $"applications/{applicationName}/deployments?limit={limit}&offset={offset}&orderByDate={orderByDate}";

        var result = cloudHubConnectionManager.GetRequest(url);

        if (result.Exception == null)
        {
            response = null;
            return JsonConvert.DeserializeObject<DeploymentsApiResult>(result.Body).data;
        }
        else
        {
            response = result;
            return null;
        }
    }
}
