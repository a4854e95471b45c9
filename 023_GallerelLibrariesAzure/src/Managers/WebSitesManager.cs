using Flurl;
using log4net;
using Newtonsoft.Json;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Api.Logging;
using Gallerel.Libraries.Api.Requests;
using Gallerel.Libraries.Api.Responses;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Helpers;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.AppServices.Functions;
using Gallerel.Libraries.Azure.Models.AppServices.WebJobs;
using Gallerel.Libraries.Azure.Models.AppServices.WebSites;
using Gallerel.Libraries.Azure.Models.AppServices.WebSites.Config;
using Gallerel.Libraries.Azure.Models.ApplicationInsights.Query.Request;
using Gallerel.Libraries.Azure.Models.ApplicationInsights.Query.Response;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Gallerel.Libraries.Azure.Managers;

/// <summary>
/// Manages Azure WebSites
/// </summary>
public class WebSitesManager : _BaseResourceManager
{
    private static readonly ILog _log = LogManager.GetLogger("Web Sites Manager");

    /// <summary>
    /// The publishing profile
    /// </summary>
    private PublishingProfile _publishingProfile;

    private string _publishingProfileSiteName;

    /// <summary>
    /// Initializes a new instance of <see cref="WebSitesManager"/> class.
    /// </summary>
    /// <param name="azureApiConnection">The azure API connection.</param>
    /// <param name="subscriptionId">The subscription identifier.</param>
    public WebSitesManager(IAzureApiConnection azureApiConnection, string subscriptionId)
        : base(azureApiConnection, subscriptionId)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="WebSitesManager"/> class.
    /// </summary>
    /// <param name="azureApiConnection">The azure API connection.</param>
    /// <param name="subscriptionId">The subscription identifier.</param>
    /// <param name="resourceGroup">The Resource Group</param>
    public WebSitesManager(IAzureApiConnection azureApiConnection, string subscriptionId, string resourceGroup)
        : base(azureApiConnection, subscriptionId, resourceGroup)
    {
    }

    /// <summary>
    /// Gets the APIs versions.
    /// </summary>
    /// <returns>Details</returns>
    /// <remarks>https://docs.microsoft.com/en-us/rest/api/resources/providers/get</remarks>
    public ApiResponse GetApiVersions()
    {
        return Get<ApiResponse>($"subscriptions/{_subscriptionId}/providers/Microsoft.Web", ApiVersion.V_2019_08_01);
    }

    /// <summary>
    /// Explicit calls a function hosted by Azure Web Site App.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <param name="functionName">Name of the function.</param>
    /// <param name="invokeUrlTemplate">The invoke URL template.</param>
    /// <param name="body">The body.</param>
    /// <param name="method">The method.</param>
    /// <param name="headers">The headers.</param>
    /// <param name="queryParameters">The query parameters.</param>
    /// <returns>The HTTP Response</returns>
    /// <remarks>Returns body etc and HTTP status code</remarks>
    public ApiResponse InvokeFunction(string siteName, string functionName, string invokeUrlTemplate, string body, ApiRequestMethod method, Dictionary<string, string> headers, QueryParamCollection queryParameters)
    {
        // The request goes to invokeUrlTemplate exactly as given. The other parameters are not
        // used to build the request.
        ApiRequest request = new ApiRequest() { Uri = invokeUrlTemplate, Body = body, Headers = headers, Method = method };

        // With AzureApiType.None, the URI is taken as a full address and not resolved against a
        // management base.
        return _azureApiConnection.SendRequest(request, AzureApiType.None);
    }

    /// <summary>
    /// Gets all WebSites
    /// </summary>
    /// <returns>List of web sites.</returns>
    public List<WebSite> GetAll()
    {
        return GetList<WebSite>($"subscriptions/{_subscriptionId}/providers/Microsoft.Web/sites", ApiVersion.V_2024_04_01);
    }
    /// <summary>
    /// Gets all WebSites for a specific resource group.
    /// </summary>
    /// <returns>List of web sites.</returns>
    /// <param name="resourceGroupName">The resource group to get web sites for.</param>
    public List<WebSite> GetAll(string resourceGroupName)
    {
        return GetList<WebSite>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites", ApiVersion.V_2024_04_01);
    }

    /// <summary>
    /// Gets the specified site.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <returns></returns>
    public WebSite Get(string siteName)
    {
        // This uses the resource group given at construction. It is not a parameter.
        return Get<WebSite>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}");
    }

    /// <summary>
    /// Gets the host keys.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <returns></returns>
    /// <remarks>https://docs.microsoft.com/en-us/rest/api/appservice/webapps/listhostkeys#definitions_functionkeys</remarks>
    public HostKeys GetHostKeys(string siteName)
    {
        // listkeys is a POST even though it only reads the keys.
        return Post<HostKeys>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/host/default/listkeys");
    }

    /// <summary>
    /// Gets the function keys.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <param name="functionName">Name of the function.</param>
    /// <returns></returns>
    /// <remarks>https://docs.microsoft.com/en-us/rest/api/appservice/webapps/listfunctionkeys</remarks>
    public Dictionary<string, string> GetFunctionKeys(string siteName, string functionName)
    {
        return Post<Dictionary<string, string>>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/functions/{functionName}/listkeys");
    }

    /// <summary>
    /// Deletes the function key.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <param name="functionName">Name of the function.</param>
    /// <param name="keyName">Name of the key.</param>
    /// <returns>True if successful other HTTP error</returns>
    public bool DeleteFunctionKey(string siteName, string functionName, string keyName)
    {
        // 200 OK and 204 No Content count as success. Any other status returns false instead of throwing.
        if (_azureApiConnection.Managment.HttpDelete($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/functions/{functionName}/keys/{keyName}").StatusCode is HttpStatusCode.OK or HttpStatusCode.NoContent)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Creates or updates the function key.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <param name="functionName">Name of the function.</param>
    /// <param name="keyName">Name of the key.</param>
    /// <param name="keyValue">Should be null to let Azure generate a new value, or have a value to use as key value for the key name</param>
    /// <returns>
    /// The FunctionKey instance.
    /// </returns>
    /// <exception cref="System.Exception">
    /// </exception>
    public FunctionKey CreateOrUpdateFunctionKey(string siteName, string functionName, string keyName, string keyValue = null)
    {
        var uri = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/functions/{functionName}/keys/{keyName}";

        string body = "";

        // As input we should get optional value from the user, if the value is null then Azure will create a new value.
        if (string.IsNullOrWhiteSpace(keyValue))
        {
            // A null, empty or whitespace-only keyValue sends "value": null, and the service then
            // creates the key value. keyName and keyValue are placed into the JSON text without
            // escaping.
            body = "{\"properties\": { \"webSiteName\": \"" + keyName + "\" ,\"value\": null} }";
        }
        else
        {
            body = $"{{\"properties\": {{ \"webSiteName\": \"{keyName}\" ,\"value\": \"{keyValue}\"}} }}";
        }

        var apiResponse = _azureApiConnection.Managment.HttpPut(uri, body);

        if (apiResponse.StatusCode == HttpStatusCode.OK)
        {
            return JsonConvert.DeserializeObject<FunctionKey>(apiResponse.Body);
        }

        // Any status other than 200 throws, and the connection's exception, if any, is attached as
        // the inner exception.
        throw new Exception($"Failed to create function key {keyName} for function {functionName} in web site {siteName}", apiResponse.Exception);
    }

    /// <summary>
    /// Stop the site.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <returns>true if succeeded other Throws Exception</returns>
    /// <remarks>https://learn.microsoft.com/en-us/azure/app-service/deploy-staging-slots?tabs=powershell#command-automation</remarks>
    public bool Stop(string siteName)
    {
        // The commandName header goes with the stop POST. Only 200 OK returns true.
        Dictionary<string, string> headers = new Dictionary<string, string> { { "commandName", "WebsitesExtension.StopWebsite" } };
        var url = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/stop";

        if (_azureApiConnection.Managment.HttpPost(resource: url, headers: headers).StatusCode == HttpStatusCode.OK)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Starts the specified site.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <returns>true if succeeded other Throws Exception</returns>
    /// <remarks>https://learn.microsoft.com/en-us/azure/app-service/deploy-staging-slots?tabs=powershell#command-automation</remarks>
    public bool Start(string siteName)
    {
        // The commandName header goes with the start POST. Only 200 OK returns true.
        Dictionary<string, string> headers = new Dictionary<string, string> { { "commandName", "WebsitesExtension.StartWebsite" } };
        var url = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/start";

        if (_azureApiConnection.Managment.HttpPost(resource: url, headers: headers).StatusCode == HttpStatusCode.OK)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gets the configuration.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    public AppSettings GetConfig(string siteName)
    {
        // The app settings are read through a POST to the list endpoint.
        return Post<AppSettings>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/config/appsettings/list");
    }

    #region WebJobs

    /// <summary>
    /// Gets all WebJobs in a Site.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <returns>List of WebJobs</returns>
    public List<WebJob> GetAllWebJobs(string siteName)
    {
        return GetList<WebJob>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/webjobs");
    }

    /// <summary>
    /// Get the Profile required for any WebJob stuff. GET https://&lt;sitename&gt;.scm.azurewebsites.net/api/triggeredwebjobs
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <returns>List of PublishingProfiles incl WebJob credentials</returns>
    /// <exception cref="Exception">Throws when HTTP error communicating to Azure</exception>
    public List<PublishingProfile> GetPublishingProfile(string siteName)
    {
        var resource = $"subscriptions/{_subscriptionId}/resourcegroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/publishxml";

        // The status code is not checked. LoadXml throws XmlException when the body is not XML,
        // and also on an empty body.
        var apiResponse = _azureApiConnection.Managment.HttpPost(resource: resource);

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(apiResponse.Body);

        // The XPath is absolute from the document root. When nothing matches, the loop is skipped
        // and an empty list is returned.
        XmlNodeList profiles = doc.DocumentElement.SelectNodes("/publishData/publishProfile");

        List<PublishingProfile> items = new List<PublishingProfile>();

        foreach (XmlNode profile in profiles)
        {
            var publishingProfile = new PublishingProfile();

            // Get attributes
            foreach (XmlAttribute attribute in profile.Attributes)
            {
                // These properties should always be available.
                switch (attribute.Name)
                {
                    case "profileName":
                        publishingProfile.ProfileName = attribute.Value;
                        break;
                    case "publishMethod":
                        publishingProfile.PublishMethod = attribute.Value;
                        break;
                    case "publishUrl":
                        publishingProfile.PublishUrl = attribute.Value;
                        break;
                    case "msdeploySite":
                        publishingProfile.MSDeploySite = attribute.Value;
                        break;
                    case "userName":
                        publishingProfile.UserName = attribute.Value;
                        break;
                    case "userPWD":
                        publishingProfile.UserPWD = attribute.Value;
                        break;

                    // These properties is only present sometimes.
                    case "destinationAppUrl":
                        publishingProfile.DestinationAppUrl = attribute.Value;
                        break;
                    case "SQLServerDBConnectionString":
                        publishingProfile.SQLServerDBConnectionString = attribute.Value;
                        break;
                    case "mySQLDBConnectionString":
                        publishingProfile.MySQLDBConnectionString = attribute.Value;
                        break;
                    case "hostingProviderForumLink":
                        publishingProfile.HostingProviderForumLink = attribute.Value;
                        break;
                    case "controlPanelLink":
                        publishingProfile.ControlPanelLink = attribute.Value;
                        break;
                    case "webSystem":
                        publishingProfile.WebSystem = attribute.Value;
                        break;
                    default:
                        // Here continue moves to the next attribute of the foreach. Unknown
                        // attributes are ignored.
                        continue;
                }
            }
            items.Add(publishingProfile);
        }

        return items;
    }

    /// <summary>
    /// Gets all Triggered WebJobs in a Site.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <returns>List of WebJobs</returns>
    public List<WebJob> GetTriggeredWebJobs(string siteName)
    {
        return GetList<WebJob>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/triggeredwebjobs");
    }

    /// <summary>
    /// Gets the triggered web job.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <param name="jobName">Name of the job.</param>
    /// <returns>The WebJob instance</returns>
    public WebJob GetTriggeredWebJob(string siteName, string jobName)
    {
        return Get<WebJob>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/triggeredwebjobs/{jobName}");
    }

    /// <summary>
    /// Gets Text content of the Output.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <param name="output_Url">Output URL</param>
    /// <returns>Text from the Output URL</returns>
    public string GetTriggeredWebJobOutput(string siteName, string output_Url)
    {
        // This throws when no MSDeploy profile exists, before any request is made.
        TryGetPublishingProfile(siteName);

        using var httpClient = CreateHttpClient(_publishingProfile.UserName, _publishingProfile.UserPWD);

        // output_Url is requested as given, with the profile's Basic credentials. .Result blocks
        // the calling thread.
        var response = httpClient.GetAsync(output_Url).Result;

        if (!response.IsSuccessStatusCode)
        {
            throw new Exception($"There is a problem fetching the publishing profile, basic authentication must be enabled, Status Code: {response.StatusCode}, Reason: '{response.ReasonPhrase}'");
        }

        return response.Content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// Gets the triggered web job run command.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <param name="jobName">Name of the job.</param>
    /// <returns>List of runs</returns>
    public List<WebJobTriggeredJobRun> GetTriggeredWebJobRunCommand(string siteName, string jobName)
    {
        TryGetPublishingProfile(siteName);
        // The scm host name is built from siteName plus the fixed azurewebsites.net suffix.
        var url = $"https://{siteName}.scm.azurewebsites.net/api/triggeredwebjobs/{jobName}/history";

        using var httpClient = CreateHttpClient(_publishingProfile.UserName, _publishingProfile.UserPWD);

        // A failing status throws, and an empty history body gives an empty list.
        var response = httpClient.GetAsync(url).Result;

        if (!response.IsSuccessStatusCode)
        {
            throw new Exception($"There is a problem fetching the web job history, Status Code: {response.StatusCode}, Reason: '{response.ReasonPhrase}'");
        }

        var json = response.Content.ReadAsStringAsync().Result;
        var history = JsonConvert.DeserializeObject<WebJobsHistory>(json);

        if (history == null)
        {
            return new List<WebJobTriggeredJobRun>();
        }

        return history.Runs;
    }

    /// <summary>
    /// Gets the triggered web job history by using Azure API
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <param name="webJobName">Name of the web job.</param>
    /// <returns>List of executed runs</returns>
    /// <remarks>https://learn.microsoft.com/en-us/rest/api/appservice/web-apps/list-triggered-web-jobs?tabs=HTTP#code-try-0</remarks>
    public List<WebJobTriggeredJobRun> GetTriggeredWebJobHistory(string siteName, string webJobName)
    {
        // This reads the same history through the management API, so no publishing profile or
        // Basic auth is needed.
        return GetList<WebJobTriggeredJobRun>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/triggeredwebjobs/{webJobName}/history");
    }
    /// <summary>
    /// Try to get Publishing Profile needed for communicating with Azure
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <returns>PublishingProfile instance</returns>
    /// <exception cref="Exception">Throws when problem getting Publishing Profile</exception>
    private PublishingProfile TryGetPublishingProfile(string siteName)
    {
        // Once the field is set, it is returned for later calls on this instance for the same
        // siteName.
        if (_publishingProfile == null || _publishingProfileSiteName != siteName)
        {
            // 1. Cache lookup
            var cache = new Api.Extensions.Cache();

            // The key is subscription, resource group and site name joined with no separator.
            var key = "PublishingProfile" + this._subscriptionId + this._resourceGroupName + siteName;

            _publishingProfile = (PublishingProfile)cache.Get(key);
            _publishingProfileSiteName = siteName;

            if (_publishingProfile == null)
            {
                // 2. Call Azure API
                _publishingProfile = GetPublishingProfile(siteName).FirstOrDefault(pp => pp.PublishMethod == "MSDeploy");

                // 3. Throw if no MSDeploy profile was found
                if (_publishingProfile == null)
                {
                    throw new Exception("Could not get the Publishing Profile from Azure for Site " + siteName);
                }

                // 4. Add to cache
                // DEFAULTS to AbsoluteExpiration set at 1 hour from NOW.
                cache.Add(key, _publishingProfile, timeoutInSec: 60 * 60 /* 1 hr */);
            }
        }

        return _publishingProfile;
    }

    /// <summary>
    /// Runs the triggered web job.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <param name="url">The URL.</param>
    /// <param name="history_url">The history_url.</param>
    /// <param name="arguments">Commandline ARGS if any</param>
    /// <returns>
    /// History_Url containing the newly started job's RunID or empty string in case of failure.
    /// </returns>
    public bool RunTriggeredWebJob(string siteName, string url, out string history_url, string arguments = null)
    {
        TryGetPublishingProfile(siteName);

        var postUrl = url + "/run";

        if (!string.IsNullOrWhiteSpace(arguments))
        {
            // The arguments are appended as given, with no URL encoding. The caller supplies any
            // encoding the value needs.
            postUrl += "?arguments=" + arguments;
        }

        using var httpClient = CreateHttpClient(_publishingProfile.UserName, _publishingProfile.UserPWD);
        // The run endpoint is called with an empty body.
        var content = new StringContent(string.Empty);

        var postResult = httpClient.PostAsync(postUrl, content).Result;

        // Request accepted with 202 status code - Get header with ReadUrl
        IEnumerable<string> values;
        // TryGetValues leaves values null when there is no Location header. The null check below
        // covers that case.
        postResult.Headers.TryGetValues("Location", out values);

        if (values != null && values.Count() > 0)
        {
            history_url = values.First();
        }
        else
        {
            history_url = "";
        }

        // Only 202 Accepted counts as success. history_url is set either way, and it is an empty
        // string when there is no Location header.
        return postResult.StatusCode == HttpStatusCode.Accepted;
    }

    #endregion WebJobs

    #region ContinuousWebJobs

    /// <summary>
    /// Gets all Continuous WebJobs in a Site.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <returns>List of WebJobs</returns>
    public List<WebJob> GetContinuousWebJobs(string siteName)
    {
        return GetList<WebJob>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/continuouswebjobs");
    }

    /// <summary>
    /// Gets the continuous web job.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <param name="jobName">Name of the job.</param>
    /// <returns>The WebJob instance</returns>
    public WebJob GetContinuousWebJob(string siteName, string jobName)
    {
        return Get<WebJob>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/continuouswebjobs/{jobName}");
    }

    /// <summary>
    /// Gets the continuous web job console text.
    /// </summary>
    /// <param name="siteName">Name of the web site.</param>
    /// <param name="logUrl">LogURL.</param>
    /// <returns>Text from WebJob Log file</returns>
    /// <exception cref="Exception">There is a problem fetching the publishing profile, basic authentication must be enabled, Status Code: {response.StatusCode}, Reason: '{response.ReasonPhrase}';</exception>
    public string GetContinuousWebJobConsoleText(string siteName, string logUrl)
    {
        // 1. Ensure we got a Publishing Profile
        TryGetPublishingProfile(siteName);

        // 2. Call Azure to get Log file
        using var httpClient = CreateHttpClient(_publishingProfile.UserName, _publishingProfile.UserPWD);

        var response = httpClient.GetAsync(logUrl).Result;

        if (!response.IsSuccessStatusCode)
        {
            // If Basic Auth is turned off in Azure - Error Not authenticated 401 occurs.
            throw new Exception($"There is a problem fetching the publishing profile, basic authentication must be enabled, Status Code: {response.StatusCode}, Reason: '{response.ReasonPhrase}'");
        }

        return response.Content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// Starts the continuous web job.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <param name="url">The URL.</param>
    /// <returns>True if started or throws Exceptions</returns>
    public bool StartContinuousWebJob(string siteName, string url)
    {
        // url is expected to be the job's own endpoint, so "/start" is appended to it directly. A
        // trailing slash would give a double slash.
        var postUrl = url + "/start";

        return PostWebJob(siteName, postUrl);
    }

    /// <summary>
    /// Stops the continuous web job.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <param name="url">The URL.</param>
    /// <returns>True if stopped or throws Exceptions</returns>
    public bool StopContinuousWebJob(string siteName, string url)
    {
        var postUrl = url + "/stop";

        return PostWebJob(siteName, postUrl);
    }

    /// <summary>
    /// Gets the webjob's state.
    /// </summary>
    /// <param name="url">The URL.</param>
    /// <param name="username">The username.</param>
    /// <param name="password">The password.</param>
    /// <returns>JSON representation of the state</returns>
    private static Newtonsoft.Json.Linq.JObject GetWebjobState(string url, string username, string password)
    {
        // The body must be a JSON object. Any other JSON token makes the as-cast return null.
        using var httpClient = CreateHttpClient(username, password);
        var json = httpClient.GetStringAsync(url).Result;
        return JsonConvert.DeserializeObject(json) as Newtonsoft.Json.Linq.JObject;
    }

    /// <summary>
    /// Posts the WebJob command.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <param name="url">The URL.</param>
    /// <returns>True if succeeded other throws Exception</returns>
    private bool PostWebJob(string siteName, string url)
    {
        TryGetPublishingProfile(siteName);

        using var httpClient = CreateHttpClient(_publishingProfile.UserName, _publishingProfile.UserPWD);
        var content = new StringContent(string.Empty);

        var res = httpClient.PostAsync(url, content).Result;
        // Only 200 OK returns true. Other statuses, including other 2xx codes, return false.
        return res.StatusCode == HttpStatusCode.OK;
    }

    /// <summary>
    /// Creates the HTTP client with Basic Authentication.
    /// </summary>
    /// <param name="username">The username.</param>
    /// <param name="password">The password.</param>
    /// <returns>The HTTPClient</returns>
    private static HttpClient CreateHttpClient(string username, string password)
    {
        // A new HttpClient is created on every call, with the credentials fixed in its default
        // headers.
        var httpClient = new HttpClient();

        // Set credentials here
        string basicAuthInfo = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
        // The header value is "Basic " plus the Base64 of "user:password" in UTF-8. For example,
        // user "a" and password "b" give "Basic YTpi".
        httpClient.DefaultRequestHeaders.Add("authorization", basicAuthInfo);
        // The Accept header asks for JSON on every request made with this client.
        httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        return httpClient;
    }
    #endregion ContinuousWebJobs

    #region Azure Functions

    /// <summary>
    /// Disables the specified function.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <param name="functionName">Name of the function.</param>
    /// <returns>
    /// true if disabled correctly or Exceptions
    /// </returns>
    public bool DisableFunction(string siteName, string functionName)
    {
        var resource = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/functions/{functionName}/properties/state";
        // The state body is sent with a PUT to properties/state. Only 200 OK returns true.
        var body = "{properties: \"disabled\"}";

        var headers = new Dictionary<string, string> { { "commandName", "WebsitesExtension.DisableFunction" } };

        if (_azureApiConnection.Managment.HttpPut(resource: resource, headers: headers, data: body).StatusCode == HttpStatusCode.OK)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Enables the specified function.
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <param name="functionName">Name of the function.</param>
    /// <returns>
    /// true if enabled correctly or Exceptions
    /// </returns>
    public bool EnableFunction(string siteName, string functionName)
    {
        var resource = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/functions/{functionName}/properties/state";
        // The state body is sent with a PUT to properties/state. Only 200 OK returns true.
        var body = "{properties: \"enabled\"}";

        var headers = new Dictionary<string, string> { { "commandName", "WebsitesExtension.EnableFunction" } };

        if (_azureApiConnection.Managment.HttpPut(resource: resource, headers: headers, data: body).StatusCode == HttpStatusCode.OK)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Gets the functions.
    /// </summary>
    /// <param name="webSiteName">Name of the web site.</param>
    /// <param name="excludeFilters">Functions names to exclude</param>
    /// <returns>
    /// List of Functions
    /// </returns>
    public List<Function> GetFunctions(string webSiteName, List<string> excludeFilters = null)
    {
        var functions = GetList<Function>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{webSiteName}/functions");

        // Filter
        if (functions != null && functions.Count > 0 && excludeFilters != null && excludeFilters.Count > 0)
        {
            List<Function> consumableFunctions = new List<Function>();

            foreach (var function in functions)
            {
                // Each filter is an unanchored regular expression, so "Test" also excludes
                // "MyTestFunc". An invalid pattern throws ArgumentException.
                if (excludeFilters != null && !excludeFilters.Any(x => Regex.IsMatch(function.Name, x)))
                {
                    consumableFunctions.Add(function);
                }
            }
            return consumableFunctions;
        }

        // A null or empty result, or no filters, returns the list unchanged, which may be null.
        return functions;
    }

    /// <summary>
    /// Gets Azure Function
    /// </summary>
    /// <param name="siteName">Name of the site.</param>
    /// <param name="functionName">Name of the function.</param>
    public Function GetFunction(string siteName, string functionName)
    {
        return Get<Function>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/functions/{functionName}");
    }

    /// <summary>
    /// Gets the functions' execution metrics.
    /// </summary>
    /// <param name="appId">The application identifier.</param>
    /// <param name="functionAppWebSiteName">Name of the function application web site name.</param>
    /// <param name="functionsHistoryByPeriod"></param>
    /// <returns></returns>
    /// <exception cref="System.InvalidOperationException">The parameter 'functionsHistoryByPeriod' cannot be null and must have at least one named function</exception>
    /// <remarks>https://docs.microsoft.com/en-us/rest/api/application-insights/query/execute</remarks>
    public PrimaryResult GetFunctionsExecutionMetrics(string appId, string functionAppWebSiteName, List<Models.AppServices.Functions.FunctionsHistoryByPeriod> functionsHistoryByPeriod)
    {
        if (functionsHistoryByPeriod == null || functionsHistoryByPeriod.Count == 0)
        {
            throw new InvalidOperationException("The parameter 'functionsHistoryByPeriod' cannot be null and must have at least one named function");
        }

        // A single index runs across both loops, so every let variable gets a distinct name. For
        // example, two look-behind entries and one clear-date entry give l0, l1 and l2, and the
        // union becomes "l0, l1, l2".
        int index = 0;
        List<string> queryParts = new List<string>();
        List<string> unions = new List<string>();

        // Only entries with a positive LookBehindPeriodInMinutes get a relative window. An entry
        // with both a positive period and a clear date yields two query parts, one from each loop.
        var withLookBehindPeriodInMinutes = functionsHistoryByPeriod.Where(f => f.LookBehindPeriodInMinutes > 0).ToList();

        if (withLookBehindPeriodInMinutes.Count > 0)
        {
            // Ascending order by minutes decides the order of the let statements and of the union
            // list. The union result does not depend on that order.
            withLookBehindPeriodInMinutes.Sort((a, b) => a.LookBehindPeriodInMinutes.CompareTo(b.LookBehindPeriodInMinutes));

            // Common union lookbehind minutes - Up to X minutes
            foreach (var period in withLookBehindPeriodInMinutes)
            {
                // With LookBehindPeriodInMinutes = 30 the filter becomes "timestamp > ago(30m)".
                var queryPart = GetQueryPart(functionAppWebSiteName, index, period, $"ago({period.LookBehindPeriodInMinutes}m)");

                queryParts.Add(queryPart);
                unions.Add($"l{index}");

                index++;
            }
        }

        // When no entry has a positive period or a clear date, both lists stay empty. The
        // Aggregate on the union list below then throws InvalidOperationException, because
        // Aggregate without a seed rejects an empty sequence.
        var withLastClearDateTimeUTC = functionsHistoryByPeriod.Where(f => f.LastClearDateTimeUTC.HasValue).ToList();

        if (withLastClearDateTimeUTC.Count > 0)
        {
            // The clear-date entries are ordered by the text form of each nullable DateTime, which
            // follows the current culture's date format, not by the date value itself.
            withLastClearDateTimeUTC.Sort((a, b) => a.LastClearDateTimeUTC.ToString().CompareTo(b.LastClearDateTimeUTC.ToString()));

            // Common union lookbehind minutes - ALL since last magic cron job clear history date
            foreach (var period in withLastClearDateTimeUTC)
            {
                // The date is written into the Kusto datetime() literal in the invariant sortable
                // format.
                var queryPart = GetQueryPart(functionAppWebSiteName, index, period, $"datetime('{period.LastClearDateTimeUTC.Value.ToString("s", System.Globalization.CultureInfo.InvariantCulture)}')");

                queryParts.Add(queryPart);
                unions.Add($"l{index}");

                index++;
            }
        }

        // Set up union
        string unionQueryPart = unions.Aggregate((a, b) => { return a + ", " + b; });

        // ':' ~= is equal to '=~' case insensitive here :(
        string q = queryParts.Aggregate((a, b) => { return a + Environment.NewLine + b; }) + " union " + unionQueryPart + " | summarize sum(itemCount), max(duration), failedCount = countif(success =~'false') by operation_Name | order by sum_itemCount desc;";

        // The text sent here is each "let lN = ...;" statement on its own line, then " union l0,
        // l1 | summarize ... by operation_Name | order by sum_itemCount desc;". The limits are 64
        // MiB (1024 * 1024 * 64 = 67,108,864 bytes) and 10,000 records.
        var queryRequest = ToQueryJson(kustoQuery: q, truncationMaxSize: 1024 * 1024 * 64, truncationMaxRecords: 10000);

        var results = GetPrimaryResult(appId, queryRequest);

        return results;
    }

    /// <summary>
    /// Gets the query part.
    /// </summary>
    /// <param name="functionAppWebSiteName">Name of the function application web site.</param>
    /// <param name="index">The index.</param>
    /// <param name="period">The period.</param>
    /// <param name="time">The time.</param>
    /// <returns></returns>
    private static string GetQueryPart(string functionAppWebSiteName, int index, Models.AppServices.Functions.FunctionsHistoryByPeriod period, string time)
    {
        string names;

        // An empty FunctionNames list makes First() throw InvalidOperationException. A null list
        // throws on Count.
        if (period.FunctionNames.Count > 1)
        {
            // Each name is escaped and quoted, so ["A", "B"] becomes "'A', 'B'" inside the in
            // (...) list.
            names = string.Join(", ", period.FunctionNames.Select(name => "'" + EscapeKustoString(name) + "'"));
        }
        else
        {
            names = "'" + EscapeKustoString(period.FunctionNames.First()) + "'";
        }

        // The site name goes through the case-insensitive =~ operator, while operation_Name uses
        // in, which is case-sensitive.
        var queryPart = $"let l{index} = requests | where cloud_RoleName =~ '{EscapeKustoString(functionAppWebSiteName)}' and timestamp > {time} and operation_Name in ({names}) | project itemCount, duration, operation_Name, timestamp, success;";

        return queryPart;
    }

    /// <summary>
    /// Escapes a value for use inside a single-quoted Kusto string literal.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>The escaped value</returns>
    private static string EscapeKustoString(string value)
    {
        // Backslashes are doubled before quotes are escaped, so the backslash added in front of a
        // quote is not doubled again. For example, a\'b becomes a\\\'b. A null value stays null
        // and interpolates as nothing.
        return value?.Replace("\\", "\\\\").Replace("'", "\\'");
    }

    /// <summary>
    /// Gets the function execution metrics from the last [15] minutes.
    /// </summary>
    /// <param name="appId">The application identifier.</param>
    /// <param name="functionAppWebSiteName">Name of the function application web site name.</param>
    /// <param name="minutes">Last x minutes to collect metrics from. Default is [15] mins.</param>
    /// <returns></returns>
    public PrimaryResult GetFunctionsExecutionMetrics(string appId, string functionAppWebSiteName, int minutes = 15)
    {
        // Get Executions from Azure Functions
        var kusqoQuery = $"requests | where cloud_RoleName =~ '{EscapeKustoString(functionAppWebSiteName)}' and timestamp > ago({minutes}m) | project itemCount, duration, operation_Name, timestamp, success | summarize sum(itemCount), max(duration), failedCount = countif(success =~'false') by operation_Name;";

        // This overload has no per-function filter. Every operation_Name for the site within the
        // window is summarized, and the result is not sorted.
        var queryRequest = ToQueryJson(kusqoQuery, truncationMaxSize: 1024 * 1024 * 64, truncationMaxRecords: 10000);

        var results = GetPrimaryResult(appId, queryRequest);

        return results;
    }

    /// <summary>
    /// Gets the function execution history.
    /// </summary>
    /// <param name="appId">The application identifier.</param>
    /// <param name="functionAppWebSiteName">Name of the function application website.</param>
    /// <param name="functionName">Name of the function.</param>
    /// <param name="maxRows">Max rows to return. Default is [500]</param>
    /// <param name="minutes">Last x minutes to collect metrics from. Default is [15] mins.</param>
    /// <param name="durationMilliSeconds">Duration Milli-seconds.</param>
    /// <param name="success">The success.</param>
    /// <param name="resultCodes">The result codes.</param>
    /// <returns></returns>
    public PrimaryResult GetFunctionExecutionHistory(string appId, string functionAppWebSiteName, string functionName, int maxRows = 500, int minutes = 15, int durationMilliSeconds = 0, bool? success = null, List<string> resultCodes = null)
    {
        var success_filter = "";
        var resultCodes_filter = "";

        if (success != null)
        {
            // bool.ToString gives "True" or "False". The lowered text is compared with =~, which
            // is case-insensitive.
            success_filter = " and success =~ " + $"'{success.ToString().ToLower()}'";
        }

        if (resultCodes != null && resultCodes.Count > 0)
        {
            // Codes are escaped and quoted the same way as function names. For example, ["200",
            // "500"] gives "and resultCode in ('200','500')".
            if (resultCodes.Count > 1)
            {
                resultCodes_filter = " and resultCode in (" + string.Join(",", resultCodes.Select(code => "'" + EscapeKustoString(code) + "'")) + ")";
            }
            else
            {
                resultCodes_filter = " and resultCode in ("+ "'" +EscapeKustoString(resultCodes.First())+"'" + ")";
            }
        }

        // The default durationMilliSeconds of 0 still drops rows whose duration is exactly 0,
        // because the comparison is strict. minutes and maxRows are inserted as given, so take 500
        // returns at most 500 of the newest rows.
        string kustoQuery = $"requests | project timestamp, id, operation_Name, success, resultCode, duration, operation_Id, cloud_RoleName, invocationId=customDimensions['InvocationId'] | where timestamp > ago({minutes}m) and cloud_RoleName =~ '{EscapeKustoString(functionAppWebSiteName)}' and operation_Name =~ '{EscapeKustoString(functionName)}' and duration > {durationMilliSeconds} {success_filter} {resultCodes_filter}| order by timestamp desc | take { maxRows };";

        var queryRequest = ToQueryJson(kustoQuery);

        var results = GetPrimaryResult(appId, queryRequest);

        return results;
    }

    /// <summary>
    /// Gets the function run log.
    /// </summary>
    /// <param name="appId">The application identifier.</param>
    /// <param name="operationId">The operation identifier.</param>
    /// <param name="invocationId">The invocation identifier.</param>
    /// <returns></returns>
    public PrimaryResult GetFunctionRunLog(string appId, string operationId, string invocationId)
    {
        // The pieces are joined with no spaces. The pipes separate the operators, so the text
        // parses. The {{ }} in the interpolated string becomes a literal {OriginalFormat} key.
        var kustoFunctionLogQuery = $"union traces" +
                    $"| union exceptions" +
                    $"| where timestamp > ago(30d)" +
                    $"| where operation_Id == '{EscapeKustoString(operationId)}'" +
                    $"| where customDimensions['InvocationId'] == '{EscapeKustoString(invocationId)}'" +
                    $"| order by timestamp asc" +
                    $"| project timestamp, message = iff(message != '', message, iff(innermostMessage != '', innermostMessage, customDimensions.['prop__{{OriginalFormat}}'])), logLevel = customDimensions.['LogLevel'];";

        // This query passes no truncation limits, so ToQueryJson adds no set statements.
        var queryRequest = ToQueryJson(kustoFunctionLogQuery);

        var results = GetPrimaryResult(appId, queryRequest);

        return results;
    }

    /// <summary>
    /// Gets the functions' aggregated metrics.
    /// </summary>
    /// <param name="appId">The application identifier.</param>
    /// <param name="siteName">Name of the function application website.</param>
    /// <param name="fromDateTimeUTC">From which UTC time to collect the aggregated metrics for all functions.</param>
    /// <returns>PrimaryResult and JSON request body used.</returns>
    public (PrimaryResult Result, string JSON) GetFunctionsAggregatedMetrics(string appId, string siteName, DateTime fromDateTimeUTC)
    {
        // Get Executions from Azure Functions - Since X date
        var kusqoQuery = $"requests" +
            $"| where cloud_RoleName =~ '{EscapeKustoString(siteName)}' and timestamp > datetime('{fromDateTimeUTC.ToString("s", System.Globalization.CultureInfo.InvariantCulture)}')" +
            $"| project itemCount, duration, operation_Name, timestamp, success" +
            $"| summarize sum(itemCount), percentile(duration, 50), max(timestamp), min(timestamp), max(duration), min(duration), countif(success=~'false'),  countif(success=~'true') by operation_Name;";

        // The "s" format gives the invariant sortable form yyyy-MM-ddTHH:mm:ss, with no fractional
        // seconds and no offset. DateTime.Kind is not checked, so a local time is sent as if it
        // were UTC.
        var queryRequest = ToQueryJson(kusqoQuery, truncationMaxSize: 1024 * 1024 * 64, truncationMaxRecords: 10000);

        var results = GetPrimaryResult(appId, queryRequest);

        // The serialized request body is returned with the result, so the caller can see the exact
        // query that was run.
        return (results, queryRequest);
    }

    /// <summary>
    /// Serialize Kusto Query into JSON
    /// </summary>
    /// <param name="kustoQuery">The kusto query.</param>
    /// <param name="truncationMaxSize">Size of the truncation maximum.</param>
    /// <param name="truncationMaxRecords">The truncation maximum records.</param>
    /// <returns></returns>
    public string ToQueryJson(string kustoQuery, int? truncationMaxSize = null, int? truncationMaxRecords = null)
    {
        string kustoTruncationMaxSize = string.Empty;
        string kustoTruncationMaxRecord = string.Empty;

        // A null or negative limit adds no set statement. Zero is still emitted.
        if (truncationMaxSize != null && truncationMaxSize >= 0)
        {
            kustoTruncationMaxSize = $"set truncationmaxsize={truncationMaxSize};";
        }

        if (truncationMaxRecords != null && truncationMaxRecords >= 0)
        {
            kustoTruncationMaxRecord = $"set truncationmaxrecords={truncationMaxRecords};";
        }

        // combine queries into one
        kustoQuery = kustoTruncationMaxSize + kustoTruncationMaxRecord + kustoQuery;

        // The query is wrapped as {"query": "..."}. JsonConvert escapes any quotes and newlines in
        // the Kusto text.
        var body = JsonConvert.SerializeObject(new { query = kustoQuery });

        return body;
    }

    /// <summary>
    /// Gets the primary result.
    /// </summary>
    /// <param name="appId">The application identifier.</param>
    /// <param name="xapikey">The xapikey.</param>
    /// <param name="body">The body.</param>
    /// <returns>The PrimaryResult instance</returns>
    /// <exception cref="System.UnauthorizedAccessException">Client is not allowed to perform the query. Please review access rights in the Azure Portal. HTTP Status Code='{apiRespone.StatusCode}'</exception>
    public PrimaryResult GetPrimaryResult2(string appId, string xapikey, string body)
    {
        // Set Azure API Version
        QueryParamCollection queryParam = new QueryParamCollection();
        queryParam.Add("queryType", "getInvocationTraces");
        // The api-version parameter name and value come from ApiVersions, keyed by V_2024_04_01.
        queryParam.Add(ApiVersions.QUERY_PARAMETER_API_VERSION1, ApiVersions.GetApiVersion(ApiVersion.V_2024_04_01));

        var headers = new Dictionary<string, string> { { "Content-Type", "application/json" } };

        // x-api-key is added only when a non-blank key is given. Otherwise the request carries
        // only Content-Type.
        if (!string.IsNullOrWhiteSpace(xapikey))
        {
            headers.Add("x-api-key", xapikey);
        }

        // This variant builds the full public query URL itself and sends it with
        // AzureApiType.None, not through the ApplicationInsights connection.
        Url uri = new Url("https://api.applicationinsights.io/v1/apps/" + appId + "/query").SetQueryParams(queryParam);

        var request = new ApiPostRequest(uri: uri.ToString(), body: body) { Headers = headers };

        var apiRespone = _azureApiConnection.SendRequest(request, AzureApiType.None);

        if (apiRespone.StatusCode == HttpStatusCode.Unauthorized)
        {
            throw new UnauthorizedAccessException($"Client is not allowed to perform the query. Please review access rights in the Azure Portal. HTTP Status Code='{apiRespone.StatusCode}'");
        }

        // Response contains {  "Tables" [ {  "Columns" .. }, "Rows[[] ..] .. }
        return JsonConvert.DeserializeObject<PrimaryResult>(apiRespone.Body);
    }

    /// <summary>
    /// Gets the primary result.
    /// </summary>
    /// <param name="appId">The application identifier.</param>
    /// <param name="body">The body.</param>
    /// <returns>The PrimaryResult instance</returns>
    /// <exception cref="System.UnauthorizedAccessException">Client is not allowed to perform the query. Please review access rights in the Azure Portal. HTTP Status Code='{apiRespone.StatusCode}'</exception>
    public PrimaryResult GetPrimaryResult(string appId, string body)
    {
        // Empty headers are passed. Only the path and queryType are set here; the connection
        // object supplies everything else.
        var apiRespone = _azureApiConnection.ApplicationInsights.HttpPost(resource: "/v1/apps/" + appId + "/query", queryParameters: new QueryParamCollection() { { "queryType", "getInvocationTraces" } }, headers: new Dictionary<string, string>(), data: body);

        // Only 401 throws. Any other failing status falls through, and its body goes to the
        // deserializer as it is.
        if (apiRespone.StatusCode == HttpStatusCode.Unauthorized)
        {
            throw new UnauthorizedAccessException($"Client is not allowed to perform the query. Please review access rights in the Azure Portal. HTTP Status Code='{apiRespone.StatusCode}'");
        }

        // Response contains {  "Tables" [ {  "Columns" .. }, "Rows[[] ..] .. }
        return JsonConvert.DeserializeObject<PrimaryResult>(apiRespone.Body);
    }

    #endregion Azure Functions
}
