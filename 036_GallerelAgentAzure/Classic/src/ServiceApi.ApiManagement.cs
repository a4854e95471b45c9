/*
 * Serves the API Management actions of ServiceApi. It pages a service's APIs and an API's
 * operations, calls one operation with caller-given parameters, and saves and deletes loggers
 * through ApiManagementServicesManager. It also keeps the list of APIs monitored on their own in
 * the saved subscription settings. Every action here except the certificate thresholds first calls
 * ActionArguments and returns at once when that hands back a response; otherwise it uses the
 * subscription, resource group and parent name that ActionArguments yields. Azure is reached
 * through a new manager per request, and the monitored-API list is changed only inside a
 * SaveSubscription callback. Bad JSON or input answers 400, and any other exception goes to
 * Failed.
 */
using Gallerel.Agent.Azure.Helpers;
using Gallerel.Agent.Azure.Models;
using Gallerel.Agent.Azure.Models.ApiManagement;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Agent.Azure.Models.ViewModels;
using Gallerel.Libraries.Api.Requests;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.ApiManagementServices;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Gallerel.Agent.Azure
{
    /// <summary>
    /// The routes of API Management: a service's APIs, testing an API's operations, its loggers
    /// (create, change, delete), the APIs monitored on their own, and the certificates'
    /// thresholds. An API's, logger's or certificate's application name is
    /// "subscription/resource group/service".
    /// </summary>
    public partial class ServiceApi
    {
        /// <summary>
        /// Page size shared by the API list and the operation list. Page n shows items (n-1)*25+1
        /// to n*25, so page 3 holds items 51 to 75.
        /// </summary>
        private const int ApiRowsPerPage = 25;

        /// <summary>
        /// One page of the service's APIs, each marked when it is monitored on its own.
        /// </summary>
        public ApiCollection APIManagementServiceAPIDetailsOnPagination(string resourceName, string categoryName, string applicationName, int page)
        {
            // When ActionArguments returns a response, it is returned unchanged and Azure is never
            // called. Otherwise the out values carry the subscription and resource group used
            // below.
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out _);
            if (response != null)
                return response;

            try
            {
                // A page of zero or less is treated as 1, so Skip never gets a negative count.
                page = Math.Max(page, 1);
                var apis = new ApiManagementServicesManager(subscription.AzureAPIConnection, subscription.SubscriptionId).GetApis(resourceGroup, resourceName);
                // A service with no saved settings counts as having no API monitored on its own,
                // so every IsMonitored below is then false.
                var specific = GetApiManagementServiceSettings(subscription, resourceName)?.SpecificConfigurations ?? new List<SpecificApiSettings>();
                // Pagination is built from the full count before paging, so the page links cover
                // all APIs.
                var pagination = new PaginationViewModel(apis.Count, page, ApiRowsPerPage);
                pagination.GeneratePages();

                // Sorting by display name before Skip and Take gives each page a fixed slice of
                // the list; an API without properties has a null display name and sorts first.
                // IsMonitored matches the API's name against the names of the service's specific
                // configurations with Strings.Compare.
                return View(new
                {
                    Name = resourceName,
                    ResourceGroupName = resourceGroup,
                    Apis = apis.OrderBy(a => a.Properties?.DisplayName).Skip((page - 1) * ApiRowsPerPage).Take(ApiRowsPerPage).Select(a => new
                    {
                        a.Name,
                        a.Properties?.DisplayName,
                        a.Properties?.Path,
                        a.Properties?.ServiceUrl,
                        IsMonitored = specific.Any(c => Strings.Compare(c.Name, a.Name, true))
                    }).ToList(),
                    Pagination = pagination
                }, "ApiManagementApis");
            }
            catch (Exception ex)
            {
                return Failed($"present the APIs of '{resourceName}'", ex);
            }
        }

        /// <summary>
        /// The form of a new logger of the service.
        /// </summary>
        public ApiCollection Create(string resourceName, string categoryName, string applicationName)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out _);
            if (response != null)
                return response;

            // Only prefills the form; nothing is sent to Azure here. The logger type starts as
            // azureEventHub, the same default the save applies to a blank type.
            return View(new ApiMgmtServiceLoggerDetailViewModel { ApiMgmtServiceName = resourceName, LoggerType = "azureEventHub", SubscriptionName = subscription.DisplayName, ResourceGroupName = resourceGroup }, "ApiManagementLogger");
        }

        /// <summary>
        /// Creates or changes a logger of the service: the one the category names (a logger's) or
        /// the one the data names (the service's, {"Name", "Description", "IsBuffered",
        /// "LoggerType", "ResourceId", "CredentialName", "CredentialConnectionString"}).
        /// </summary>
        public ApiCollection SaveAPIManagementServiceLoggerConfiguration(string resourceName, string categoryName, string applicationName, string data)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var parent);
            if (response != null)
                return response;

            try
            {
                // Blank data becomes an empty object, so a request with no body still gets a view
                // model whose fields are null or default.
                var given = JsonConvert.DeserializeObject<ApiMgmtServiceLoggerDetailViewModel>(string.IsNullOrWhiteSpace(data) ? "{}" : data);
                // The category decides which name is which. For a logger, resourceName is the
                // logger and the parent from ActionArguments is the service. For a service,
                // resourceName is the service and the logger's name comes from the data's Name.
                var isLogger = categoryName == "API Management Service - Logger";
                var service = isLogger ? parent : resourceName;
                var loggerId = isLogger ? resourceName : given.Name;

                // Without a logger name there is nothing to address in Azure, so the request stops
                // here with a 400.
                if (string.IsNullOrWhiteSpace(loggerId))
                    return Response_BadRequest("400", "Bad Settings", "The name of the logger must be provided");

                // Only non-blank credential parts are sent. With neither given, Credentials is an
                // empty dictionary rather than one holding blank values.
                var credentials = new Dictionary<string, string>();
                if (!string.IsNullOrWhiteSpace(given.CredentialName))
                    credentials["name"] = given.CredentialName;
                if (!string.IsNullOrWhiteSpace(given.CredentialConnectionString))
                    credentials["connectionString"] = given.CredentialConnectionString;

                // A blank logger type falls back to azureEventHub; description, buffering and
                // resource id are passed through as given.
                var logger = new LoggerContract
                {
                    Properties = new LoggerContractProperties
                    {
                        LoggerType = string.IsNullOrWhiteSpace(given.LoggerType) ? "azureEventHub" : given.LoggerType,
                        Description = given.Description,
                        IsBuffered = given.IsBuffered,
                        ResourceId = given.ResourceId,
                        Credentials = credentials
                    }
                };

                // Success is reported whenever this call returns without throwing, since its
                // result is not inspected.
                new ApiManagementServicesManager(subscription.AzureAPIConnection, subscription.SubscriptionId).CreateOrUpdateApiManagementServiceLogger(resourceGroup, service, loggerId, logger);
                return Executed("Success", $"The logger '{loggerId}' of '{service}' was saved");
            }
            catch (JsonException ex)
            {
                // Malformed JSON in the data answers 400 with the parser's message. This catch
                // must stay before the general one, which sends every other exception to Failed.
                return Response_BadRequest("400", "Bad Settings", ex.Message);
            }
            catch (Exception ex)
            {
                return Failed($"save the logger of '{resourceName}'", ex);
            }
        }

        /// <summary>
        /// Deletes the logger from its service.
        /// </summary>
        public ApiCollection Delete(string resourceName, string categoryName, string applicationName)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var service);
            if (response != null)
                return response;

            // Only a logger can be deleted here; any other category is refused before Azure is
            // called.
            if (categoryName != "API Management Service - Logger")
                return Response_BadRequest("1", "Input data incorrect", $"The category '{categoryName}' can not be deleted");

            try
            {
                // resourceName is the logger and service is the parent name from ActionArguments.
                var answer = new ApiManagementServicesManager(subscription.AzureAPIConnection, subscription.SubscriptionId).DeleteApiManagementServiceLogger(resourceGroup, service, resourceName);
                // Both 200 and 204 count as deleted. Any other status, such as 404, becomes an
                // error result carrying the numeric code rather than an exception.
                return answer.StatusCode == HttpStatusCode.OK || answer.StatusCode == HttpStatusCode.NoContent
                    ? Executed("Success", $"The logger '{resourceName}' of '{service}' was deleted")
                    : Executed("Error", $"Azure answered {(int)answer.StatusCode}: the logger '{resourceName}' of '{service}' could not be deleted", false);
            }
            catch (Exception ex)
            {
                return Failed($"delete the logger '{resourceName}' of '{service}'", ex);
            }
        }

        /// <summary>
        /// One page of the API's operations, each with the address it is called at.
        /// </summary>
        public ApiCollection TestApi(string resourceName, string categoryName, string applicationName, int page)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var service);
            if (response != null)
                return response;

            try
            {
                page = Math.Max(page, 1);
                var manager = new ApiManagementServicesManager(subscription.AzureAPIConnection, subscription.SubscriptionId);
                // The helper derives the API id from the resource name, and that same id is used
                // for both the address and the operations.
                var apiId = APIManagementServiceHelper.GetApiNameFromResourceName(resourceName);
                // Computed once and prefixed to every operation's URL template.
                var address = ApiAddress(manager, resourceGroup, service, apiId);
                // Operations are paged unsorted, in the order the manager returns them, with the
                // same 25-row page size as the API list.
                var operations = manager.GetOperations(resourceGroup, service, apiId);
                var pagination = new PaginationViewModel(operations.Count, page, ApiRowsPerPage);
                pagination.GeneratePages();

                // Each operation's URL is the API address followed directly by its URL template.
                // An address ending in /orders with the template /{id} gives .../orders/{id}, and
                // the placeholder is left for TestApi_Invoke to fill.
                return View(new
                {
                    Name = resourceName,
                    ApiId = apiId,
                    ServiceName = service,
                    Address = address,
                    Operations = operations.Skip((page - 1) * ApiRowsPerPage).Take(ApiRowsPerPage).Select(o => new InvokeApiObject
                    {
                        OperationName = o.Name,
                        HttpMethod = o.Properties?.Method,
                        FullRequestUrl = address + o.Properties?.urlTemplate,
                        TemplateParameters = o.Properties?.TemplateParameters ?? new List<ParameterContract>()
                    }).ToList(),
                    Pagination = pagination
                }, "TestApi");
            }
            catch (Exception ex)
            {
                return Failed($"present the operations of the API '{resourceName}'", ex);
            }
        }

        /// <summary>
        /// Calls an operation of the API (an InvokeApiRequestData: its address or operation, the
        /// template parameters' values, query parameters, headers and body) and shows the answer.
        /// </summary>
        public ApiCollection TestApi_Invoke(string resourceName, string categoryName, string applicationName, string data)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var service);
            if (response != null)
                return response;

            try
            {
                // Blank data becomes an empty request, which has neither address nor operation and
                // so ends at the address check below with a 400.
                var request = JsonConvert.DeserializeObject<InvokeApiRequestData>(string.IsNullOrWhiteSpace(data) ? "{}" : data);
                var manager = new ApiManagementServicesManager(subscription.AzureAPIConnection, subscription.SubscriptionId);
                var apiId = APIManagementServiceHelper.GetApiNameFromResourceName(resourceName);
                // A full address from the caller wins; the operation name is looked up only when
                // no address is given.
                var address = request.FullRequestUrl;

                if (string.IsNullOrWhiteSpace(address) && !string.IsNullOrWhiteSpace(request.OperationName))
                {
                    // The operation is found among the API's operations with Strings.Compare. When
                    // none matches, address becomes null and the check below answers 400.
                    var operation = manager.GetOperations(resourceGroup, service, apiId).FirstOrDefault(o => Strings.Compare(o.Name, request.OperationName, true));
                    address = operation == null ? null : ApiAddress(manager, resourceGroup, service, apiId) + operation.Properties?.urlTemplate;
                    // The caller's HTTP method, if given, is kept; the operation's method only
                    // fills a missing one.
                    request.HttpMethod = request.HttpMethod ?? operation?.Properties?.Method;
                }

                if (string.IsNullOrWhiteSpace(address))
                    return Response_BadRequest("1", "Input data incorrect", $"Neither an address nor a known operation of the API '{apiId}' was given");

                // A blank method means GET. The name is parsed ignoring case, so post and POST
                // both work, and a value that does not parse answers 400.
                if (!Enum.TryParse(string.IsNullOrWhiteSpace(request.HttpMethod) ? "GET" : request.HttpMethod, true, out ApiRequestMethod method))
                    return Response_BadRequest("1", "Input data incorrect", $"'{request.HttpMethod}' is no HTTP method");

                // Each placeholder {name} is replaced by its URL-escaped value, and a missing
                // value becomes empty: /orders/{id} with id 'a b' becomes /orders/a%20b.
                // Placeholders with no matching parameter stay in the address as written.
                foreach (var parameter in request.TemplateParameters ?? new List<InvokeApiTemplateParameter>())
                    address = address.Replace("{" + parameter.Name + "}", Uri.EscapeDataString(parameter.DefaultValue ?? string.Empty));

                // Query parameters with blank names are dropped. Names and values are escaped and
                // joined with &, so q='x y' and n=null give q=x%20y&n=.
                var query = string.Join("&", (request.QueryParameter ?? new List<InvokeApiQueryParameter>()).Where(q => !string.IsNullOrWhiteSpace(q.Name))
                    .Select(q => Uri.EscapeDataString(q.Name) + "=" + Uri.EscapeDataString(q.Value ?? string.Empty)));
                // The query is joined with & when the address already contains ?, and with ?
                // otherwise. An empty query leaves the address untouched.
                if (query.Length > 0)
                    address += (address.Contains("?") ? "&" : "?") + query;

                // Headers with blank names are dropped. Two headers with the same name make
                // ToDictionary throw, and that ends in Failed.
                var headers = (request.Headers ?? new List<InvokeApiHeader>()).Where(h => !string.IsNullOrWhiteSpace(h.Name)).ToDictionary(h => h.Name, h => h.Value);
                var answer = manager.InvokeApi(address, request.Body, method, headers, null);

                // The address shown is the final one, after placeholders and query were applied.
                // The status code Azure returned is shown as a number rather than treated as a
                // failure.
                return View(new { Name = resourceName, Address = address, Method = method.ToString(), StatusCode = (int)answer.StatusCode, answer.Body }, "TestFunctionResult");
            }
            catch (JsonException ex)
            {
                return Response_BadRequest("400", "Bad request data", ex.Message);
            }
            catch (Exception ex)
            {
                return Failed($"call the API '{resourceName}' of '{service}'", ex);
            }
        }

        /// <summary>
        /// The gateway address of the service with the API's path.
        /// </summary>
        private static string ApiAddress(ApiManagementServicesManager manager, string resourceGroup, string service, string apiId)
        {
            // The gateway loses its trailing slashes and the API path loses slashes at both ends,
            // so exactly one slash joins them: gateway G/ and path /orders/ give G/orders.
            var gateway = manager.GetApiManagementService(resourceGroup, service)?.Properties?.GatewayUrl?.TrimEnd('/');
            var path = manager.GetApi(resourceGroup, service, apiId)?.Properties?.Path?.Trim('/');
            // An API with an empty path is served at the gateway root, so the gateway is returned
            // alone.
            return string.IsNullOrEmpty(path) ? gateway : $"{gateway}/{path}";
        }

        /// <summary>
        /// Monitors the API on its own (the service's specific configurations).
        /// </summary>
        public ApiCollection SaveAPIManagementServiceAPI(string resourceName, string categoryName, string applicationName, string data) =>
            SaveSpecificApi(resourceName, categoryName, applicationName, null, true);

        /// <summary>
        /// No longer monitors the named API on its own.
        /// </summary>
        public ApiCollection DeleteSpecificAPI(string resourceName, string categoryName, string applicationName, string apiName) =>
            SaveSpecificApi(resourceName, categoryName, applicationName, apiName, false);

        /// <summary>
        /// Adds or removes one entry in the service's specific configurations. The add path from
        /// SaveAPIManagementServiceAPI passes no apiName, so its data is not used and the API is
        /// the resource itself. The remove path passes the API name from the route.
        /// </summary>
        private ApiCollection SaveSpecificApi(string resourceName, string categoryName, string applicationName, string apiName, bool add)
        {
            // Here the third out value is the service. The resource group is not needed, because
            // only saved settings change and Azure is not called.
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out _, out var service);
            if (response != null)
                return response;

            // The API comes from apiName when one is given, URL-decoded first, and from
            // resourceName otherwise. Either way the helper turns it into the name that is stored
            // and compared.
            var name = APIManagementServiceHelper.GetApiNameFromResourceName(string.IsNullOrWhiteSpace(apiName) ? resourceName : Flurl.Url.Decode(apiName, false));
            try
            {
                // Set inside the callback and read after SaveSubscription returns; it matters only
                // when removing.
                var found = true;
                // All changes are made on the subscription settings that SaveSubscription hands to
                // the callback.
                SaveSubscription(subscription, saved =>
                {
                    var settings = GetApiManagementServiceSettings(saved, service);
                    // Adding to a service with no saved settings first creates its entry. Removing
                    // from such a service leaves settings null, so found becomes false.
                    if (settings == null && add)
                        saved.APIManagements.Services.Add(settings = new APIManagementServiceSettings { Name = service });

                    // Every entry with the same name is removed first, so adding an API twice
                    // still leaves one entry. For a removal, found is true only if at least one
                    // entry was removed.
                    found = settings != null && settings.SpecificConfigurations.RemoveAll(c => Strings.Compare(c.Name, name, true)) > 0;
                    if (add)
                        settings.SpecificConfigurations.Add(new SpecificApiSettings { Name = name });
                });

                // Removing an API that was not monitored on its own answers 400 rather than
                // success.
                if (!add && !found)
                    return Response_BadRequest("1", "Input data incorrect", $"The API '{name}' of '{service}' is not monitored on its own");

                return Executed("Success", add ? $"The API '{name}' of '{service}' is monitored on its own" : $"The API '{name}' of '{service}' is no longer monitored on its own");
            }
            catch (Exception ex)
            {
                return Failed($"save the API '{name}' of '{service}'", ex);
            }
        }

        /// <summary>
        /// Returns the first saved service whose name matches, or null when there is none. Callers
        /// treat null as having no specific configurations, or, when adding, as a service to
        /// create.
        /// </summary>
        private static APIManagementServiceSettings GetApiManagementServiceSettings(SubscriptionSettings subscription, string service) =>
            subscription.APIManagements.Services.FirstOrDefault(s => Strings.Compare(s.Name, service, true));

        /// <summary>
        /// Saves the thresholds of the API Management certificates (a CertificateThreshold).
        /// </summary>
        public ApiCollection SaveAPICertificateThresholds(string resourceName, string categoryName, string applicationName, string data) =>
            SaveThresholds<CertificateThreshold>(resourceName, categoryName, applicationName, data, (saved, thresholds) => saved.APIManagements.Certificates = thresholds);
    }
}
