/*
 * Reads CloudHub application data through the connection manager inherited from BaseManager: the
 * full application list, and one page of a named application's deployments. On success each method
 * returns the deserialized data with a null out response. When the request carries an Exception,
 * it returns null and hands back the failed ApiResponse.
 */
using Newtonsoft.Json;
using Gallerel.Agent.MessageQueue.CloudHub.Model;
using Gallerel.Agent.MessageQueue.CloudHub.Shared;

namespace Gallerel.Agent.MessageQueue.CloudHub.Managers;

public class ApplicationsManager : BaseManager
{
    public ApplicationsManager(ref CloudHubConnectionManager cloudHubConnectionManager) : base(ref cloudHubConnectionManager)
    {
    }
    public List<Application> GetApplications(out ApiResponse response)
    {
        string uri = @"applications";
        var createResponse = cloudHubConnectionManager.GetRequest(uri);

        if (createResponse.Exception == null)
        {
            response = null;
            var deserialized = JsonConvert.DeserializeObject<List<Application>>(createResponse.Body);
            return deserialized;
        }
        else
        {
            response = createResponse;
            return null;
        }
    }

    public List<Deployment> GetDeploymentsByApplicationName(string applicationName, int numberOfItems, int page, out ApiResponse response)
    {
        var limit = numberOfItems;
        // Pages are 1-based: page 3 with 25 items gives offset (3 - 1) * 25 = 50, so items 51 to
        // 75 are requested, ordered by date descending.
        var offset = (page - 1) * numberOfItems;

        var uri = $"applications/{applicationName}/deployments?limit={limit}&offset={offset}&orderByDate=DESC";
        var createResponse = cloudHubConnectionManager.GetRequest(uri);

        if (createResponse.Exception == null)
        {
            response = null;
            var deserialized = JsonConvert.DeserializeObject<DeploymentsApiResult>(createResponse.Body);
            // Only the data list inside the paged result wrapper is returned to the caller.
            return deserialized.data;
        }
        else
        {
            response = createResponse;
            return null;
        }
    }
}
