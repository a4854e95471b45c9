using Flurl;
using Newtonsoft.Json;

using Gallerel.Libraries.Api.Requests;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.ApiManagementServices;

using System.Net;
using System.Text.RegularExpressions;
using Gallerel.Libraries.Azure.Connections.Interfaces;

namespace Gallerel.Libraries.Azure.Managers;

/// <summary>
/// Manager for Azure API Management services
/// See https://learn.microsoft.com/en-us/rest/api/apimanagement/
/// </summary>
public class ApiManagementServicesManager : _BaseResourceManager
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ApiManagementServicesManager"/> class.
    /// </summary>
    /// <param name="azureConnectionManager">The azure connection manager.</param>
    /// <param name="subscriptionId">The subscription unique identifier.</param>
    public ApiManagementServicesManager(IAzureApiConnection azureConnectionManager, string subscriptionId) : base(azureConnectionManager, subscriptionId)
    {
    }

    /// <summary>
    /// Gets the API Management services.
    /// </summary>
    /// <param name="excludeFilters">The exclude filters.</param>
    /// <returns>List&lt;ApiManagementService&gt;.</returns>
    public List<ApiManagementService> GetApiManagementServices(List<string> excludeFilters = null)
    {
        // Services whose Name matches any exclude filter are dropped. Each filter is a .NET
        // regular expression and matches anywhere in the name unless anchored, so "test" also
        // excludes "my-test-svc".
        var serviceList = this.GetList<ApiManagementService>($"subscriptions/{_subscriptionId}/providers/Microsoft.ApiManagement/service", ApiVersion.V_2022_08_01);

        // With a null or empty filter list, or a null or empty result, the list from GetList is
        // returned as it is, including null.
        if (serviceList != null && serviceList.Count > 0 && excludeFilters != null && excludeFilters.Count > 0)
        {
            var filteredList = new List<ApiManagementService>();
            foreach (var item in serviceList)
            {
                // The null check repeats the guard above. An invalid pattern makes Regex.IsMatch
                // throw ArgumentException, which propagates to the caller.
                if (excludeFilters != null && !excludeFilters.Any(x => Regex.IsMatch(item.Name, x)))
                {
                    filteredList.Add(item);
                }
            }

            // This is a new list, so the caller never receives the instance that GetList returned.
            return filteredList;
        }

        return serviceList;
    }

    /// <summary>
    /// Get a specific API Management Service.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <returns>ApiManagementService.</returns>
    public ApiManagementService GetApiManagementService(string resourceGroupName, string serviceName)
    {
        var service = this.Get<ApiManagementService>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}", ApiVersion.V_2022_08_01);

        return service;
    }

    /// <summary>
    /// Gets the API management service network status.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <returns>NetworkStatusContract.</returns>
    public List<NetworkStatusContractByLocation> GetApiManagementServiceNetworkStatus(string resourceGroupName, string serviceName)
    {
        // Network status is read as a plain JSON array of per-location entries, so GetExplicitType
        // is used here rather than GetList.
        var networkStatus = this.GetExplicitType<List<NetworkStatusContractByLocation>>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/networkstatus", ApiVersion.V_2022_08_01);
        if (networkStatus != null)
        {
            // Each entry is stamped with the subscription, resource group and service it was
            // requested for. This lets callers that merge results from several services tell the
            // entries apart.
            foreach (var item in networkStatus)
            {
                item.SubscriptionId = _subscriptionId;
                item.ResourceGroupName = resourceGroupName;
                item.ServiceName = serviceName;
            }

        }

        // Null is passed through unchanged when the request yields nothing.
        return networkStatus;
    }

    /// <summary>
    /// Gets the API management service loggers.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <returns>LoggerContract.</returns>
    public List<LoggerContract> GetApiManagementServiceLoggers(string resourceGroupName, string serviceName)
    {
        return this.GetList<LoggerContract>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/loggers", ApiVersion.V_2022_08_01);
    }

    /// <summary>
    /// Gets the API management service logger.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="loggerId">The logger identifier.</param>
    /// <returns>LoggerContract.</returns>
    public LoggerContract GetApiManagementServiceLogger(string resourceGroupName, string serviceName, string loggerId)
    {
        return this.Get<LoggerContract>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/loggers/{loggerId}", ApiVersion.V_2022_08_01);
    }

    /// <summary>
    /// Creates or updates and return logger instance inside API Management Service.
    /// </summary>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="serviceName">The service name.</param>
    /// <param name="loggerId">The logger identifier.</param>
    /// <param name="loggerContract">The logger contract.</param>
    /// <returns>LoggerContract.</returns>
    public LoggerContract CreateOrUpdateApiManagementServiceLogger(string resourceGroupName, string serviceName, string loggerId, LoggerContract loggerContract)
    {
        // The same path addresses the logger for get, put and delete. A PUT to it creates the
        // logger if loggerId is new and replaces it otherwise.
        var urlTemplate = $"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/loggers/{loggerId}";

        var header = new Dictionary<string, string>();
        // The whole contract is serialized with Newtonsoft defaults, so null properties are sent
        // as explicit nulls.
        var body = JsonConvert.SerializeObject(loggerContract).ToString();

        // No extra headers are sent. The empty dictionary is passed in place of null.
        var response = _azureApiConnection.Managment.HttpPut(urlTemplate, null, header, body, ApiVersion.V_2022_08_01);

        // 200 OK (updated) and 201 Created (new) are treated as success. Any other status falls
        // through to the exception below.
        if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
        {
            return JsonConvert.DeserializeObject<LoggerContract>(response.Body);
        }

        // The transport exception from the response, if any, becomes the inner exception so the
        // cause is preserved.
        throw new Exception($"Failed to create Logger with Id {loggerId} for Service {serviceName} in resource group {resourceGroupName}", response.Exception);
    }

    /// <summary>
    /// Deletes the API management service logger.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="loggerId">The logger identifier.</param>
    /// <returns>ApiResponse.</returns>
    public Libraries.Api.ApiResponse DeleteApiManagementServiceLogger(string resourceGroupName, string serviceName, string loggerId)
    {
        // The raw response is returned without a status check, so the caller has to inspect
        // StatusCode to know whether the delete succeeded.
        return _azureApiConnection.Managment.HttpDelete($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/loggers/{loggerId}", ApiVersion.V_2022_08_01);
    }

    /// <summary>
    /// Gets the API in API Management Services.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <returns>List&lt;APITag&gt;.</returns>
    public List<APITag> GetApiManagementServiceApisWithTags(string resourceGroupName, string serviceName)
    {
        // The apisByTags endpoint groups APIs by their tags, so one API can appear once for each
        // tag it carries.
        return this.GetList<APITag>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/apisByTags", ApiVersion.V_2022_08_01);
    }

    /// <summary>
    /// Gets the API management tags.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <returns>TagCollection.</returns>
    public TagCollection GetApiManagementServiceTags(string resourceGroupName, string serviceName)
    {
        // This returns the tags defined on the whole service, not the tags attached to a single
        // API.
        return this.Get<TagCollection>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/tags", ApiVersion.V_2022_08_01);
    }

    /// <summary>
    /// Gets the tag description(s) for a specific API.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="apiId">The API identifier.</param>
    /// <returns>TagCollection.</returns>
    public TagCollection GetApiTags(string resourceGroupName, string serviceName, string apiId)
    {
        //https://learn.microsoft.com/en-us/rest/api/apimanagement/api-tag/list-by-api?view=rest-apimanagement-2021-08-01&tabs=HTTP

        var response = this.Get<TagCollection>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/apis/{apiId}/tags", ApiVersion.V_2021_08_01);
        // The request above uses API version 2021-08-01, unlike the 2022-08-01 used everywhere
        // else in this class.
        return response;


    }

    /// <summary>
    /// Gets the API in API Management Services.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="apiId">The API identifier.</param>
    /// <returns>API.</returns>
    public API GetApi(string resourceGroupName, string serviceName, string apiId)
    {
        return this.Get<API>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/apis/{apiId}", ApiVersion.V_2022_08_01);
    }

    /// <summary>
    /// Gets the APIs in API Management Services.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="excludeFilters">The exclude filters.</param>
    /// <returns>List&lt;API&gt;.</returns>
    public List<API> GetApis(string resourceGroupName, string serviceName, List<string> excludeFilters = null)
    {
        // APIs are filtered by Name with the same regex rules as GetApiManagementServices.
        var apiList = this.GetList<API>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/apis", ApiVersion.V_2022_08_01);

        // A null or empty filter list, or an empty result, returns the fetched list unfiltered,
        // including null.
        if (apiList != null && apiList.Count > 0 && excludeFilters != null && excludeFilters.Count > 0)
        {
            var filteredList = new List<API>();
            foreach (var item in apiList)
            {
                // Any filter that matches excludes the API. An invalid pattern throws from
                // Regex.IsMatch.
                if (excludeFilters != null && !excludeFilters.Any(x => Regex.IsMatch(item.Name, x)))
                {
                    filteredList.Add(item);
                }
            }

            return filteredList;
        }

        return apiList;
    }

    /// <summary>
    /// Gets the operations for a specific Azure API Management Service API.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="apiId">The API identifier.</param>
    /// <returns>List&lt;Operation&gt;.</returns>
    public List<Operation> GetOperations(string resourceGroupName, string serviceName, string apiId)
    {
        // The operations listed are those defined on the given API within this service.
        return this.GetList<Operation>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/apis/{apiId}/operations", ApiVersion.V_2022_08_01);
    }

    /// <summary>
    /// Invokes a specific Azure Management API.
    /// </summary>
    /// <param name="urlTemplate">The URL template.</param>
    /// <param name="body">The body.</param>
    /// <param name="method">The method.</param>
    /// <param name="headers">The headers.</param>
    /// <param name="queryParameters">The query parameters.</param>
    /// <returns>Libraries.Api.ApiResponse.</returns>
    public Libraries.Api.ApiResponse InvokeApi(string urlTemplate, string body, ApiRequestMethod method, Dictionary<string, string> headers, QueryParamCollection queryParameters)
    {
        // urlTemplate is sent as given, so it must already be a complete management path. It is
        // not prefixed with the subscription.
        var url = new Url(urlTemplate);
        if (queryParameters != null)
        {
            foreach (var p in queryParameters)
            {
                url.QueryParams.Add(p.Name, p.Value);
            }
        }

        var request = new Libraries.Api.Requests.ApiRequest()
        {
            Uri = url.ToString(),
            Body = body,
            Headers = headers,
            Method = method
        };


        // AzureApiType.None sends the request without routing it to one of the typed API
        // endpoints.
        var responseResult = _azureApiConnection.SendRequest(request, AzureApiType.None);

        return responseResult;
    }

    /// <summary>
    /// Get list of the Products to which the API is added. Products are how APis are eventually published.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="apiId">The API identifier.</param>
    /// <returns>List&lt;ProductContract&gt;.</returns>
    public List<ProductContract> GetApiProduct(string resourceGroupName, string serviceName, string apiId)
    {
        // The result lists the products that contain this API, not the products in the whole
        // service.
        return this.GetList<ProductContract>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/apis/{apiId}/products", ApiVersion.V_2022_08_01);
    }

    /// <summary>
    /// Get list of API Subscriptions from the APIM Instance.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <returns>List&lt;SubscriptionContract&gt;.</returns>
    public List<SubscriptionContract> GetAPIManagementserviceSubscriptions(string resourceGroupName, string serviceName)
    {
        // These are API access subscriptions within the service, not Azure subscriptions.
        return this.GetList<SubscriptionContract>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/subscriptions", ApiVersion.V_2022_08_01);
    }

    /// <summary>
    /// Gets the product subscriptions.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="productId">The product identifier.</param>
    /// <returns>List&lt;SubscriptionContract&gt;.</returns>
    public List<SubscriptionContract> ProductSubscriptions(string resourceGroupName, string serviceName, string productId)
    {
        // This is limited to the subscriptions attached to one product.
        return this.GetList<SubscriptionContract>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/products/{productId}/subscriptions", ApiVersion.V_2022_08_01);
    }

    /// <summary>
    /// Gets the keys of a subscription.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="sid">The sid.</param>
    /// <returns>SubscriptionKeysContract.</returns>
    public SubscriptionKeysContract SubscriptionSecrets(string resourceGroupName, string serviceName, string sid)
    {
        // listSecrets is an action endpoint, so the keys are requested with POST rather than GET.
        return this.Post<SubscriptionKeysContract>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/subscriptions/{sid}/listSecrets", ApiVersion.V_2022_08_01);
    }

    /// <summary>
    /// Gets the policies by API.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="apiId">The API identifier.</param>
    /// <returns>Policies.</returns>
    public Policies GetPoliciesByAPI(string resourceGroupName, string serviceName, string apiId)
    {
        // This reads the policy set at API scope only. Operation-level policies are read by
        // GetPoliciesByAPIOperation.
        return this.Get<Policies>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/apis/{apiId}/policies", ApiVersion.V_2022_08_01);
    }

    /// <summary>
    /// Gets the policy for an API operation.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="apiId">The API identifier.</param>
    /// <param name="operationId">The operation identifier.</param>
    /// <returns>Policies.</returns>
    public Policies GetPoliciesByAPIOperation(string resourceGroupName, string serviceName, string apiId, string operationId)
    {
        // This reads the policy for a single operation, the narrowest scope.
        return this.Get<Policies>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/apis/{apiId}/operations/{operationId}/policies", ApiVersion.V_2022_08_01);
    }

    /// <summary>
    /// Gets the certificates by service name.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="excludeFilters">The exclude filters.</param>
    /// <returns>List&lt;Certificate&gt;.</returns>
    public List<Certificate> GetCertificatesByServiceName(string resourceGroupName, string serviceName, List<string> excludeFilters = null)
    {
        // Certificates are filtered by Name with the same regex rules as the other list methods.
        var certificateList = this.GetList<Certificate>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/certificates", ApiVersion.V_2022_08_01);

        // Without filters or results, the list from GetList is returned unchanged, which may be
        // null.
        if (certificateList != null && certificateList.Count > 0 && excludeFilters != null && excludeFilters.Count > 0)
        {
            var filteredList = new List<Certificate>();
            foreach (var item in certificateList)
            {
                // A certificate is kept only when none of the patterns match its name.
                if (excludeFilters != null && !excludeFilters.Any(x => Regex.IsMatch(item.Name, x)))
                {
                    filteredList.Add(item);
                }
            }

            return filteredList;
        }

        return certificateList;
    }

    /// <summary>
    /// Gets the certificate by service name.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="certificateId">The certificate identifier.</param>
    /// <returns>Certificate.</returns>
    public Certificate GetCertificateByServiceName(string resourceGroupName, string serviceName, string certificateId)
    {
        // certificateId is the resource name of the certificate within the service.
        return this.Get<Certificate>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/certificates/{certificateId}", ApiVersion.V_2022_08_01);
    }

    /// <summary>
    /// Gets the number of Products for the specified API Management instance.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <returns>System.Int32 representing products for the specified API Management instance.</returns>
    public int GetProductCount(string resourceGroupName, string serviceName)
    {
        // Only the count is needed, so items are read as bare resource references.
        var productList = this.GetList<Models.Base.AzureResourceReference>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/products", ApiVersion.V_2022_08_01);
        // A null list counts as 0, so a failed read and an empty service look the same.
        return productList?.Count ?? 0;
    }

    /// <summary>
    /// Gets the user count.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <returns>System.Int32 representing user count for the specified API Management instance.</returns>
    public int GetUserCount(string resourceGroupName, string serviceName)
    {
        // Users are read as references and counted. Null is reported as 0.
        var userList = this.GetList<Models.Base.AzureResourceReference>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/users", ApiVersion.V_2022_08_01);
        return userList?.Count ?? 0;
    }

    /// <summary>
    /// Gets count of values in the Named Values Collection for a specified API Management instance.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <returns>System.Int32 for number of items in the Named Values collection for a specified API Management Instance/</returns>
    public int GetNamedValueCount(string resourceGroupName, string serviceName)
    {
        // Only references are read, so named value contents are not deserialized.
        var namedValueList = this.GetList<Models.Base.AzureResourceReference>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/namedValues", ApiVersion.V_2022_08_01);
        // A null result gives 0.
        return namedValueList?.Count ?? 0;
    }

    /// <summary>
    /// Gets the backend count.
    /// </summary>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="serviceName">Name of the service.</param>
    /// <returns>System.Int32 for number of backend items for the specified API Management instance.</returns>
    public int GetBackendCount(string resourceGroupName, string serviceName)
    {
        // Backends are counted from their references.
        var backendList = this.GetList<Models.Base.AzureResourceReference>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}/backends", ApiVersion.V_2022_08_01);
        // Null yields 0, the same as a service with no backends.
        return backendList?.Count ?? 0;
    }
}
