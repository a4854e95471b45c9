/*
 * Fetches lookup data from the Web API with an ApiConnectionManagerCore built for each call. The
 * operator lists and the log agent check are first looked up in a Cache under a string key and
 * stored there after a fetch. Every response is read as an ApiCollection and converted with
 * ToObject. GetErrorObject builds a view model for an error marked as caused by the user.
 */
using Microsoft.Extensions.Options;

using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Models.Error;

namespace Gallerel.WebClientCore.Helpers;

public class CommonApiHelper
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly string _webApiBaseAddress;

    public CommonApiHelper(IHttpClientFactory httpClientFactory, IOptionsSnapshot<ServicesSettingsModel> servicesSettingsModelSnapshot)
    {
        _httpClientFactory = httpClientFactory;
        _webApiBaseAddress = servicesSettingsModelSnapshot.Value?.WebApiCoreEndpoint;
        // Fails when the services settings have no WebApiCoreEndpoint, so a missing endpoint is
        // reported when the helper is created rather than at the first request.
        ArgumentException.ThrowIfNullOrWhiteSpace(_webApiBaseAddress);
    }
    public async Task<List<MathematicalOperator>> GetMathematicalOperators()
    {
        // The cache key is the same relative path that is requested. A hit returns the stored list
        // without any HTTP call.
        var cache = new Cache();

        var cacheId = "api/MathematicalOperators";

        var mathematicalOperators = (List<MathematicalOperator>)cache.Get(cacheId);

        if (mathematicalOperators == null)
        {
            var apiManager = new ApiConnectionManagerCore(_httpClientFactory, _webApiBaseAddress, "")
            {
                UseDefaultCredentials = true,
                HttpClientName = Gallerel.Libraries.Authorization.HttpClientNames.WebApiClient
            };

            var response = await apiManager.GetRequest("api/MathematicalOperators");

            var apiCollection = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiCollection>(response.Body);

            mathematicalOperators = apiCollection?.ToObject<List<MathematicalOperator>>();
            // The list is stored with a 3600.0 expiry argument, so calls while the entry lives
            // reuse it.
            cache.Add(cacheId, mathematicalOperators, CachePriority.Default, 3600.0);
        }

        return mathematicalOperators;
    }

    public async Task<List<LogicalOperator>> GetLogicalOperators()
    {
        var cache = new Cache();

        var cacheId = "api/LogicalOperators";

        var logicalOperators = (List<LogicalOperator>)cache.Get(cacheId);

        if (logicalOperators == null)
        {
            var apiManager = new ApiConnectionManagerCore(_httpClientFactory, _webApiBaseAddress, "")
            {
                UseDefaultCredentials = true,
                HttpClientName = Gallerel.Libraries.Authorization.HttpClientNames.WebApiClient
            };

            var response = await apiManager.GetRequest("api/LogicalOperators");

            var apiCollection = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiCollection>(response.Body);

            logicalOperators = apiCollection.ToObject<List<LogicalOperator>>();
            cache.Add(cacheId, logicalOperators, CachePriority.Default, 3600.0);
        }

        return logicalOperators;
    }

    /// <summary>
    /// Returns true only when the log agent found for the value id has a non-null BizTalkLogAgent.
    /// A found agent is cached per id with a 120.0 expiry argument.
    /// </summary>
    public async Task<bool> IsLogAgentBizTalkLogAgent(long logAgentValueId)
    {
        var cache = new Cache();

        var cacheId = $"IsLogAgentBizTalkLogAgent_{logAgentValueId}";

        var logAgent = cache.Get(cacheId);

        if (logAgent == null)
        {
            var apiManager = new ApiConnectionManagerCore(_httpClientFactory, _webApiBaseAddress, "")
            {
                UseDefaultCredentials = true,
                HttpClientName = Gallerel.Libraries.Authorization.HttpClientNames.WebApiClient
            };

            var response = await apiManager.GetRequest($"api/LogAgents/GetByValueId?logAgentValueId={logAgentValueId}");

            var apiCollection = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiCollection>(response.Body);

            logAgent = apiCollection.ToObject<LogAgent>();

            if (logAgent != null)
            {
                cache.Add(cacheId, logAgent, CachePriority.Default, 120.0);
            }
            else
            {
                // When no agent is found, a plain object stands in and is not cached. It fails the
                // type check below, so the result is false and the next call asks the API again.
                logAgent = new object();
            }
        }

        bool returnValue = false;

        // The exact type is compared, so an instance of a type derived from LogAgent would also
        // give false.
        if (logAgent != null && logAgent.GetType() == typeof(LogAgent))
        {
            if (((LogAgent)logAgent).BizTalkLogAgent != null)
            {
                returnValue = true;
            }
            else
            {
                returnValue = false;
            }
        }

        return returnValue;
    }

    /// <summary>
    /// StatusCode, title and message are passed through unchanged. The flags mark the error as
    /// coming from the user, not from the Web API.
    /// </summary>
    public ErrorViewModel GetErrorObject(int StatusCode, string title, string message)
    {
        {
            var errorObject = new ErrorViewModel
            {
                ErrorFromWebApi = false,
                Exception = null,
                NoLayout = false,
                StatusCode = StatusCode,
                Title = title,
                Message = message,
                ErrorFromUser = true
            };

            return errorObject;
        }
    }
}
