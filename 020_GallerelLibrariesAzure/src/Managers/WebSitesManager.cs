using Flurl;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Api.Requests;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Helpers;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.ApplicationInsights.Query.Response;
using Gallerel.Libraries.Azure.Models.AppServices.Functions;
using Gallerel.Libraries.Azure.Models.AppServices.WebJobs;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;

namespace Gallerel.Libraries.Azure.Managers
{
    using Gallerel.Libraries.Azure.Models.AppServices.WebSites;
    using Gallerel.Libraries.Azure.Models.AppServices.WebSites.Config;
    using System;
    using System.Linq;
    using System.Net.Http;

    public class WebSitesManager : _BaseResourceManager
    {
        #region Constructors

        private PublishingProfile _publishingProfile;

        private string _publishingProfileSiteName;

        public WebSitesManager(IAzureApiConnection azureApiConnection, string subscriptionId)
            : base(azureApiConnection, subscriptionId)
        {
        }

        public WebSitesManager(IAzureApiConnection azureApiConnection, string subscriptionId, string resourceGroup)
            : base(azureApiConnection, subscriptionId, resourceGroup)
        {
        }

        #endregion Constructors

        public ApiResponse GetApiVersions()
        {
            return this.Get<ApiResponse>($"subscriptions/{this._subscriptionId}/providers/Microsoft.Web", ApiVersion.V_2019_08_01);
        }

        /// <summary>
        /// siteName, functionName and queryParameters are not used; the request goes to
        /// invokeUrlTemplate as given, with no Azure API type applied.
        /// </summary>
        public ApiResponse InvokeFunction(string siteName, string functionName, string invokeUrlTemplate, string body, ApiRequestMethod method, Dictionary<string, string> headers, QueryParamCollection queryParameters)
        {
            var request = new ApiRequest()
            {
                Uri = invokeUrlTemplate,
                Body = body,
                Headers = headers,
                Method = method
               
            };

            return _azureApiConnection.SendRequest(request, Models.AzureApiType.None);

        }


        #region Functions

        public List<WebSite> GetAll()
        {
           var webSites = this.GetList<WebSite>($"subscriptions/{_subscriptionId}/providers/Microsoft.Web/sites"
                , ApiVersion.V_2024_04_01);

            return webSites;
        }

        public List<WebSite> GetAll(string resourceGroupName)
        {
                return
                  this.GetList<WebSite>(
                        $"subscriptions/{this._subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites"
                    , ApiVersion.V_2024_04_01);
            
        }

        public WebSite Get(string siteName)
        {

            return
                 this.Get<WebSite>(
                        $"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{siteName}"
                    , ApiVersion.V_2024_04_01);

        }

        public HostKeys GetHostKeys(string siteName)
        {
            return
                 this.Post<HostKeys>(
                        $"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/host/default/listkeys"
                    , ApiVersion.V_2024_04_01);
        }

        public Dictionary<string, string> GetFunctionKeys(string siteName, string functionName)
        {
            return
                 this.Post<Dictionary<string, string>>(
                        $"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/functions/{functionName}/listkeys"
                    , ApiVersion.V_2024_04_01);
        }

        public bool DeleteFunctionKey(string siteName, string functionName, string  keyName)
        {
            // 200 and 204 count as deleted; any other status returns false.
            var response = this._azureApiConnection.Managment.HttpDelete($"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/functions/{functionName}/keys/{keyName}"
                    , ApiVersion.V_2024_04_01);

            if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent)
                return true;
            else return false;
        }

        /// <summary>
        /// A blank keyValue sends value null. Any status other than 200 throws, carrying the
        /// response exception as the inner exception.
        /// </summary>
        public FunctionKey CreateOrUpdateFunctionKey(string siteName, string functionName, string keyName, string keyValue = null)
        {
            var url=$"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/functions/{functionName}/keys/{keyName}";
            var body = "";

            if (string.IsNullOrWhiteSpace(keyValue))
            {
                // keyName and keyValue are concatenated into the JSON unescaped, so quotes or
                // backslashes in them change the body.
                body = "{\"properties\": { \"webSiteName\": \"" + keyName + "\" ,\"value\": null} }";
            }
            else
            {
                body = $"{{\"properties\": {{ \"webSiteName\": \"{keyName}\" ,\"value\": \"{keyValue}\"}} }}";
            }
             var response = this._azureApiConnection.Managment.HttpPut(url, body
                    , ApiVersion.V_2024_04_01);

            if (response.StatusCode == HttpStatusCode.OK )
            
                return Newtonsoft.Json.JsonConvert.DeserializeObject<Gallerel.Libraries.Azure.Models.AppServices.Functions.FunctionKey>(response.Body);
             
            throw new Exception($"Failed to create function key {keyName} for function {functionName} in web site {siteName}", response.Exception);

            
        }

        public bool Stop(string siteName)
        {
            var headers = new Dictionary<string, string>()
            {
                { "commandName", "WebsitesExtension.StopWebsite" }
            };

            var response = this._azureApiConnection.Managment.HttpPost($"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/stop"
                    , null, headers, null
                    , ApiVersion.V_2024_04_01);

            if (response.StatusCode == HttpStatusCode.OK)

                return true;
            else return false;
        }

        public bool Start(string siteName)
        {
            var headers = new Dictionary<string, string>()
            {
                { "commandName", "WebsitesExtension.StartWebsite" }
            };

            var response = this._azureApiConnection.Managment.HttpPost($"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/start"
                    , null, headers, null
                    , ApiVersion.V_2024_04_01);

            if (response.StatusCode == HttpStatusCode.OK)

                return true;
            else return false;
        }

        public AppSettings GetConfig(string siteName)
        {
            return
                 this.Post<AppSettings>(
                        $"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/config/appsettings/list"
                    , ApiVersion.V_2024_04_01);
        }

        public List<WebJob> GetAllWebJobs(string siteName)
        {
                 return
                 this.GetList<WebJob>(
                        $"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/webjobs"
                    , ApiVersion.V_2024_04_01);

        }

        /// <summary>
        /// Attributes are read by exact name, and unknown ones are ignored. The response body must
        /// be XML with publishData/publishProfile nodes, or LoadXml throws.
        /// </summary>
        public List<PublishingProfile> GetPublishingProfile(string siteName)
        {
            var url = $"subscriptions/{_subscriptionId}/resourcegroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/publishxml";

            var response = this._azureApiConnection.Managment.HttpPost(url
                    , ApiVersion.V_2024_04_01);

            var document = new XmlDocument();

            document.LoadXml(response.Body);

            var nodes = document.DocumentElement.SelectNodes("/publishData/publishProfile");

            var publishProfiles = new List<PublishingProfile>();

            foreach (XmlNode node in nodes)
            {
                var publishProfile = new PublishingProfile();

                foreach (XmlAttribute item in node.Attributes)
                {
                    switch (item.Name)
                    {
                        case "profileName":
                            publishProfile.ProfileName = item.Value;
                            break;

                        case "publishMethod":
                            publishProfile.PublishMethod = item.Value;
                            break;

                        case "publishUrl":
                            publishProfile.PublishUrl = item.Value;
                            break;

                        case "msdeploySite":
                            publishProfile.MSDeploySite = item.Value;
                            break;

                        case "userName":
                            publishProfile.UserName = item.Value;
                            break;

                        case "userPWD":
                            publishProfile.UserPWD = item.Value;
                            break;

                        case "destinationAppUrl":
                            publishProfile.DestinationAppUrl = item.Value;
                            break;

                        case "SQLServerDBConnectionString":
                            publishProfile.SQLServerDBConnectionString = item.Value;
                            break;

                        case "mySQLDBConnectionString":
                            publishProfile.MySQLDBConnectionString = item.Value;
                            break;

                        case "hostingProviderForumLink":
                            publishProfile.HostingProviderForumLink = item.Value;
                            break;

                        case "controlPanelLink":
                            publishProfile.ControlPanelLink = item.Value;
                            break;
                        case "webSystem":
                            publishProfile.WebSystem = item.Value;
                            break;

                    }
                }

                publishProfiles.Add(publishProfile);
            }

            return publishProfiles;
        }

        public List<WebJob> GetTriggeredWebJobs(string siteName)
        {
            return
                 this.GetList<WebJob>(
                        $"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/triggeredwebjobs"
                    , ApiVersion.V_2024_04_01);
        }

        public WebJob GetTriggeredWebJob(string siteName, string jobName)
        {
            return
                 this.Get<WebJob>(
                        $"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/triggeredwebjobs/{jobName}"
                    , ApiVersion.V_2024_04_01);
        }

        /// <summary>
        /// output_Url must be an absolute SCM URL; it is fetched with the bearer-then-basic
        /// fallback.
        /// </summary>
        public string GetTriggeredWebJobOutput(string siteName, string output_Url)
        {
            var response = GetScmAsync(siteName, output_Url);

            if (!response.IsSuccessStatusCode)
                throw new Exception($"There is a problem fetching the WebJob output. Status Code: {response.StatusCode}, Reason: '{response.ReasonPhrase}'");

            return response.Content.ReadAsStringAsync().Result;
        }

        public List<WebJobTriggeredJobRun> GetTriggeredWebJobRunCommand(string siteName, string jobName)
        {
            // The history is read from the site's SCM endpoint rather than through the management
            // API.
            var historyUrl = $"https://{siteName}.scm.azurewebsites.net/api/triggeredwebjobs/{jobName}/history";

            var response = GetScmAsync(siteName, historyUrl);

            if (!response.IsSuccessStatusCode)
                throw new Exception($"There is a problem fetching the WebJob run history. Status Code: {response.StatusCode}, Reason: '{response.ReasonPhrase}'");

            return Newtonsoft.Json.JsonConvert.DeserializeObject<WebJobsHistory>(response.Content.ReadAsStringAsync().Result)?.Runs ?? new List<WebJobTriggeredJobRun>();
        }

        public List<WebJobTriggeredJobRun> GetTriggeredWebJobHistory(string siteName, string webJobName)
        {
            return
                 this.GetList<WebJobTriggeredJobRun>(
                        $"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/triggeredwebjobs/{webJobName}/history"
                    , ApiVersion.V_2024_04_01);
        }

        /// <summary>
        /// The profile is memoised on the instance and in the shared cache for 3600 seconds. Once
        /// the field is set, later calls for the same siteName return it.
        /// </summary>
        private PublishingProfile TryGetPublishingProfile(string siteName)
        {
            if (_publishingProfile == null || _publishingProfileSiteName != siteName)
            {
                var cacheKey = "PublishingProfile" + _subscriptionId + _resourceGroupName + siteName;

                var cacheManager = new Cache();
                _publishingProfile = (PublishingProfile)cacheManager.Get(cacheKey);
                _publishingProfileSiteName = siteName;

                if (_publishingProfile == null)
                {
                    // Only the MSDeploy profile is used; its credentials are the ones the
                    // basic-auth SCM calls need.
                    _publishingProfile = GetPublishingProfile(siteName).FirstOrDefault(pp => pp.PublishMethod == "MSDeploy");

                    if (_publishingProfile == null)
                        throw new Exception("Could not get the Publishing Profile from Azure for Site " + siteName);

                    cacheManager.Add(cacheKey, _publishingProfile, CachePriority.Default, 3600);
                }
            }
            return _publishingProfile;
        }

        /// <summary>
        /// history_url is always set to an empty string here; the run response is not parsed for
        /// it.
        /// </summary>
        public bool RunTriggeredWebJob(string siteName, string url, out string history_url, string arguments = null)
        {
            var jobName = GetWebJobNameFromUrl(url, "triggeredwebjobs");
            var path = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/triggeredwebjobs/{jobName}/run";
            QueryParamCollection queryParams = null;

            // The arguments query parameter is sent only when non-blank.
            if (!string.IsNullOrWhiteSpace(arguments))
                queryParams = new QueryParamCollection() { { "arguments", arguments } };

            var response = _azureApiConnection.Managment.HttpPost(path, queryParams, new Dictionary<string, string>(), null, ApiVersion.V_2024_04_01);
            history_url = string.Empty;

            return IsSuccessfulWebJobAction(response);
        }

        public List<WebJob> GetContinuousWebJobs(string siteName)
        {
            return
             this.GetList<WebJob>(
                    $"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/continuouswebjobs"
                , ApiVersion.V_2024_04_01);
        }

        public WebJob GetContinuousWebJob(string siteName, string jobName)
        {
            return
             this.Get<WebJob>(
                    $"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/continuouswebjobs/{jobName}"
                , ApiVersion.V_2024_04_01);
        }

        public string GetContinuousWebJobConsoleText(string siteName, string url)
        {
            var response = GetScmAsync(siteName, url);

            if (!response.IsSuccessStatusCode)
                throw new Exception($"There is a problem fetching the WebJob console data. Status Code: {response.StatusCode}, Reason: '{response.ReasonPhrase}'");

            var content = response.Content.ReadAsStringAsync().Result;
            // Continuous job status JSON may carry a log_url. When present, the log at that
            // address is returned; otherwise the first response body is returned as is.
            var logUrl = TryGetContinuousWebJobLogUrl(content);

            if (string.IsNullOrWhiteSpace(logUrl))
                return content;

            var logResponse = GetScmAsync(siteName, logUrl);

            if (!logResponse.IsSuccessStatusCode)
                throw new Exception($"There is a problem fetching the WebJob console log. Status Code: {logResponse.StatusCode}, Reason: '{logResponse.ReasonPhrase}'");

            return logResponse.Content.ReadAsStringAsync().Result;
        }

        public bool StartContinuousWebJob(string siteName, string url)
        {
            return PostWebJobManagementAction(siteName, url, "continuouswebjobs", "start");
        }

        public bool StopContinuousWebJob(string siteName, string url)
        {
            return PostWebJobManagementAction(siteName, url, "continuouswebjobs", "stop");
        }

        private bool PostWebJobManagementAction(string siteName, string url, string webJobType, string action)
        {
            var jobName = GetWebJobNameFromUrl(url, webJobType);
            var path = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/{webJobType}/{jobName}/{action}";
            var response = _azureApiConnection.Managment.HttpPost(path, ApiVersion.V_2024_04_01);

            return IsSuccessfulWebJobAction(response);
        }

        /// <summary>
        /// The managed bearer token is tried first. Only on 401 or 403 does this retry with the
        /// basic credentials from the MSDeploy publishing profile, which is fetched and cached on
        /// first use.
        /// </summary>
        private System.Net.Http.HttpResponseMessage GetScmAsync(string siteName, string url)
        {
            using var httpClient = CreateBearerHttpClient(_azureApiConnection.GetAccessToken(Models.AzureApiType.Managment));
            var response = httpClient.GetAsync(url).Result;

            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
            {
                // TryGetPublishingProfile either sets _publishingProfile or throws, so the field
                // is non-null on the next line.
                TryGetPublishingProfile(siteName);
                using var scmHttpClient = CreateHttpClient(_publishingProfile.UserName, _publishingProfile.UserPWD);

                return scmHttpClient.GetAsync(url).Result;
            }

            return response;
        }

        /// <summary>
        /// 200, 202 and 204 all count as success for job actions.
        /// </summary>
        private static bool IsSuccessfulWebJobAction(ApiResponse apiResponse)
        {
            return apiResponse.StatusCode == HttpStatusCode.OK
                || apiResponse.StatusCode == HttpStatusCode.Accepted
                || apiResponse.StatusCode == HttpStatusCode.NoContent;
        }

        /// <summary>
        /// Takes the segment after the webjob type, e.g. .../triggeredwebjobs/job1/run gives job1.
        /// Without that segment it takes the last path segment, and a blank url gives an empty
        /// name.
        /// </summary>
        private static string GetWebJobNameFromUrl(string url, string webJobType)
        {
            if (string.IsNullOrWhiteSpace(url))
                return string.Empty;

            // Absolute URLs are split on their path only, so host and query string do not become
            // segments.
#if NET48
            var urlSegments = (Uri.TryCreate(url, UriKind.Absolute, out var parsedUrl) ? parsedUrl.AbsolutePath : url)
                .Split('/').Select(segment => segment.Trim()).Where(segment => segment.Length > 0).ToArray();
#else
            var urlSegments = Uri.TryCreate(url, UriKind.Absolute, out var parsedUrl)
                ? parsedUrl.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                : url.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
#endif

            var webJobTypeIndex = Array.FindIndex(urlSegments,
                segment => string.Equals(segment, webJobType, StringComparison.OrdinalIgnoreCase));

            if (webJobTypeIndex >= 0 && webJobTypeIndex + 1 < urlSegments.Length)
                return Uri.UnescapeDataString(urlSegments[webJobTypeIndex + 1]);

            return Uri.UnescapeDataString(urlSegments.Length > 0 ? urlSegments[urlSegments.Length - 1] : url);
        }

        private Newtonsoft.Json.Linq.JObject GetWebjobState(string url, string username, string password)
        {
            using var httpClient = CreateHttpClient(username, password);
            var result = httpClient.GetStringAsync(url).Result;

            return Newtonsoft.Json.JsonConvert.DeserializeObject(result) as Newtonsoft.Json.Linq.JObject;
        }

        /// <summary>
        /// Content that is not JSON, or not a JSON object, yields an empty string rather than an
        /// exception, so plain-text responses fall through.
        /// </summary>
        private static string TryGetContinuousWebJobLogUrl(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
                return string.Empty;

            try
            {
                return (Newtonsoft.Json.JsonConvert.DeserializeObject(content) as Newtonsoft.Json.Linq.JObject)?["log_url"]?.ToString() ?? string.Empty;
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return string.Empty;
            }
        }

        private bool PostWebJob(string siteName, string url)
        {
            TryGetPublishingProfile(siteName);
            using var httpClient = CreateHttpClient(_publishingProfile.UserName, _publishingProfile.UserPWD);
            var response = httpClient.PostAsync(url, new StringContent(string.Empty)).Result;

            return response.StatusCode == HttpStatusCode.OK
                || response.StatusCode == HttpStatusCode.Accepted
                || response.StatusCode == HttpStatusCode.NoContent;
        }

        /// <summary>
        /// Each call builds a new HttpClient, routed through the connection's proxy when one is
        /// set.
        /// </summary>
        private System.Net.Http.HttpClient NewHttpClient()
        {
            if (_azureApiConnection.Proxy != null)
                return new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { Proxy = _azureApiConnection.Proxy, UseProxy = true });

            return new System.Net.Http.HttpClient();
        }

        /// <summary>
        /// Credentials are sent as HTTP Basic auth, base64 of "username:password" in UTF-8.
        /// </summary>
        private System.Net.Http.HttpClient CreateHttpClient(string username, string password)
        {
            var httpClient = NewHttpClient();

            var authInfo = username + ":" + password;
            authInfo = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(authInfo));
            string auth = "Basic " + authInfo;
            httpClient.DefaultRequestHeaders.Add("authorization", auth);

            httpClient.DefaultRequestHeaders.Accept.Add(
                new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            return httpClient;
        }

        private System.Net.Http.HttpClient CreateBearerHttpClient(string accessToken)
        {
            var httpClient = NewHttpClient();

            httpClient.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);

            httpClient.DefaultRequestHeaders.Accept.Add(
                new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            return httpClient;
        }

        public bool DisableFunction(string siteName, string functionName)
        {
            var url = $"subscriptions/{this._subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/functions/{functionName}/properties/state";
            var body = "{properties: \"disabled\"}";
            var headers = new Dictionary<string, string>()
            {
                { "commandName", "WebsitesExtension.DisableFunction" }
            };

            var response = this._azureApiConnection.Managment.HttpPut(url, null, headers, body
                    , ApiVersion.V_2024_04_01);

            if (response.StatusCode == HttpStatusCode.OK)

                return true;
            else return false;
        }

        public bool EnableFunction(string siteName, string functionName)
        {
            var url = $"subscriptions/{this._subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/functions/{functionName}/properties/state";
            var body = "{properties: \"enabled\"}";

            var headers = new Dictionary<string, string>()
            {
                { "commandName", "WebsitesExtension.EnableFunction" }
            };

            var response = this._azureApiConnection.Managment.HttpPut(url, null, headers, body
                    , ApiVersion.V_2024_04_01);

            if (response.StatusCode == HttpStatusCode.OK)

                return true;
            else return false;
        }

        /// <summary>
        /// Each exclude filter is a regular expression matched anywhere in the function name; a
        /// name matching any filter is dropped. A null or empty result, or no filters, returns the
        /// list unfiltered.
        /// </summary>
        public List<Function> GetFunctions(string webSiteName, List<string>? excludeFilters = null)
        {
            var result = this.GetList<Function>(
                 $"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{webSiteName}/functions"
                , ApiVersion.V_2024_04_01);

            if(result != null && result.Count > 0 && excludeFilters != null && excludeFilters.Count > 0)
            {
                var filteredResult = new List<Function>();

                foreach(var item in result)
                {
                    if (excludeFilters != null && !excludeFilters.Any(x => Regex.IsMatch(item.Name, x)))
                    {
                        filteredResult.Add(item);
                    }
                }

                return filteredResult;
            }
            else return result;
        }

        public Function GetFunction(string siteName, string functionName)
        {
            return

                 this.Get<Function>(
                        $"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/functions/{functionName}"
                    , ApiVersion.V_2024_04_01);
        }

        public PrimaryResult GetFunctionsExecutionMetrics(string appId, string functionAppWebSiteName, List<FunctionsHistoryByPeriod> functionsHistoryByPeriod)
        {
            //https://learn.microsoft.com/en-us/azure/azure-monitor/essentials/api-filter
            //https://learn.microsoft.com/en-us/azure/event-grid/handler-webhooks#event-handling-by-webhooks-1
            //https://learn.microsoft.com/en-us/azure/azure-monitor/logs/queries#generate-json-with-query-and-check-for-errors
            //https://learn.microsoft.com/en-us/azure/azure-monitor/logs/get-started-portal

            if(functionsHistoryByPeriod == null || functionsHistoryByPeriod.Count == 0)
                throw new InvalidOperationException("The parameter 'functionsHistoryByPeriod' cannot be null and must have at least one named function");

            #region query parts

            // letCounter is shared by both loops so every let name is unique across both period
            // kinds.
            var letCounter = 0;
            List<string> queryLetParts = new();
            List<string> letItemNames = new List<string>();

            var periods = functionsHistoryByPeriod
                .Where(f => f.LookBehindPeriodInMinutes > 0)
                .ToList();

            if (periods.Count > 0)
            {
                // Periods are ordered shortest first so the let names l0, l1, ... are assigned in
                // ascending look-behind order; numbering continues after these for the clear-date
                // periods.
                periods.Sort((a,b) => a.LookBehindPeriodInMinutes.CompareTo( b.LookBehindPeriodInMinutes));

                foreach (var functionsPeriod in periods)
                {
                    var queryPart =
                        GetQueryPart(functionAppWebSiteName, letCounter, functionsPeriod, $"ago({functionsPeriod.LookBehindPeriodInMinutes}m)");

                    queryLetParts.Add(queryPart);
                    letItemNames.Add($"l{letCounter}");

                    letCounter += 1;
                }

            }

            periods = functionsHistoryByPeriod
               .Where(f => f.LastClearDateTimeUTC.HasValue)
               .ToList();

            if (periods.Count > 0)
            {
                // LastClearDateTimeUTC values are ordered by their string form, which follows the
                // current culture and need not match chronological order; only the l-name
                // numbering depends on this order.
                periods.Sort((a, b) => a.LastClearDateTimeUTC.ToString().CompareTo(b.LastClearDateTimeUTC.ToString()));

                foreach (var functionsPeriod in periods)
                {
                    var queryPart =
                        GetQueryPart(functionAppWebSiteName, letCounter, functionsPeriod, $"datetime('{functionsPeriod.LastClearDateTimeUTC.Value.ToString("s", System.Globalization.CultureInfo.InvariantCulture)}')");

                    queryLetParts.Add(queryPart);
                    letItemNames.Add($"l{letCounter}");

                    letCounter += 1;
                }

            }

            // Aggregate without a seed throws on an empty list, so at least one entry must have
            // LookBehindPeriodInMinutes > 0 or a LastClearDateTimeUTC value; entries with neither
            // produce no let part and, if all are like that, the call fails here.
            var queryUnion = letItemNames.Aggregate((a, b) => a + ", " + b);

            // The let statements come first, then a union of their names, so every period shares
            // one summarize; rows matched by more than one period are counted once per matching
            // let.
            var query =
                  queryLetParts.Aggregate((a, b) => a + Environment.NewLine + b)
                         + " union "
                         + queryUnion
                         + " | summarize sum(itemCount), max(duration), failedCount = countif(success =~'false') by operation_Name | order by sum_itemCount desc;";

            // 67108864 is 64 MiB, the upper limit the truncationmaxsize note allows; 10000 caps
            // the returned rows.
            var json = ToQueryJson(kustoQuery: query, truncationMaxSize: 67108864, truncationMaxRecords: 10000);

            #endregion query parts

            return (this.GetPrimaryResult(appId, json));
        }

        private static string GetQueryPart(string functionAppWebSiteName, int index
            , FunctionsHistoryByPeriod period, string time)
        {
            string operationNames;

            // FunctionNames must be non-null and hold at least one name; First() throws on an
            // empty list. Each name is escaped and quoted, e.g. ["a","b"] gives 'a', 'b'.
            if (period.FunctionNames.Count > 1)
                operationNames = string.Join(", ", period.FunctionNames.Select(name => "'" + EscapeKqlString(name) + "'"));
            else
                operationNames = $"'{EscapeKqlString(period.FunctionNames.First())}'";

            // Each let filters the requests table to one app and a time floor, and projects only
            // the columns the later summarize needs.
            string queryPart = $"let l{index} = requests | where cloud_RoleName =~ '{EscapeKqlString(functionAppWebSiteName)}' and timestamp > {time} and operation_Name in ({operationNames}) | project itemCount, duration, operation_Name, timestamp, success;";

            return queryPart;

        }

        public PrimaryResult GetFunctionsExecutionMetrics(string appId, string functionAppWebSiteName, int minutes = 15)
        {
            //https://learn.microsoft.com/en-us/azure/azure-monitor/essentials/api-filter
            //https://learn.microsoft.com/en-us/azure/event-grid/handler-webhooks#event-handling-by-webhooks-1
            //https://learn.microsoft.com/en-us/azure/azure-monitor/logs/queries#generate-json-with-query-and-check-for-errors
            //https://learn.microsoft.com/en-us/azure/azure-monitor/logs/get-started-portal

            var query = $"requests | where cloud_RoleName =~ '{EscapeKqlString(functionAppWebSiteName)}' and timestamp > ago({minutes}m) | project itemCount, duration, operation_Name, timestamp, success | summarize sum(itemCount), max(duration), failedCount = countif(success =~'false') by operation_Name;";
            var json = ToQueryJson(kustoQuery: query, truncationMaxSize: 67108864, truncationMaxRecords: 10000);

            return (this.GetPrimaryResult(appId, json));
        }

        public PrimaryResult GetFunctionExecutionHistory(string appId, string functionAppWebSiteName
            , string functionName, int maxRows = 500, int minutes = 15, int durationMilliSeconds = 0, bool? success = null, List<string> resultCodes = null)
        {
            //https://learn.microsoft.com/en-us/rest/api/application-insights/query/execute
            //https://learn.microsoft.com/en-us/azure/event-grid/handler-webhooks#event-handling-by-webhooks-1
            //https://learn.microsoft.com/en-us/azure/azure-monitor#logs-and-queries

            string successClause = "";
            string resultCodeClause = "";

            if (success.HasValue)
            {
                if (success.Value)
                    successClause = $" and success =~ 'true'";
                else
                    successClause = $" and success =~ 'false'";

            }

            // A single code and several codes both yield an in (...) list; the branch only changes
            // how the list is built.
            if (resultCodes is not null && resultCodes.Count > 0)
            {
                if (resultCodes.Count > 1)
                    resultCodeClause = " and resultCode in (" + string.Join(",", resultCodes.Select(code => "'" + EscapeKqlString(code) + "'")) + ")";
                else
                    resultCodeClause = " and resultCode in ('" + EscapeKqlString(resultCodes.First()) + "')";
            }

            #region Query

            // durationMilliSeconds = 0 keeps every row with a positive duration. The optional
            // success and resultCode clauses start with " and", so empty strings leave the where
            // clause valid.
            var query =
            $"requests | project timestamp, id, operation_Name, success, resultCode, duration, operation_Id, cloud_RoleName, invocationId=customDimensions['InvocationId'] " +
         $"| where timestamp > ago({minutes}m) and cloud_RoleName =~ '{EscapeKqlString(functionAppWebSiteName)}' and operation_Name =~ '{EscapeKqlString(functionName)}' " +
         $"and duration > {durationMilliSeconds} {successClause} {resultCodeClause}" +
         $"| order by timestamp desc | take {maxRows};";

            #endregion Query

            var json = ToQueryJson(kustoQuery: query);

            return (this.GetPrimaryResult(appId, json));
        }

        public PrimaryResult GetFunctionRunLog(string appId, string operationId, string invocationId)
        {
            //https://learn.microsoft.com/en-us/rest/api/application-insights/query/execute
            //https://learn.microsoft.com/en-us/azure/event-grid/handler-webhooks#event-handling-by-webhooks-1
            //https://learn.microsoft.com/en-us/azure/azure-monitor#logs-and-queries

            #region Query
            string query =
            $"union traces" +
            $"| union exceptions" +
            $"| where timestamp > ago(30d)" +
            $"| where operation_Id == '{EscapeKqlString(operationId)}'" +
            $"| where customDimensions['InvocationId'] == '{EscapeKqlString(invocationId)}'" +
            $"| order by timestamp asc" +
            $"| project timestamp, message = iff(message != '', message, iff(innermostMessage != '', innermostMessage, customDimensions.['prop__{{OriginalFormat}}']))" +
            $", logLevel = customDimensions.['LogLevel'];";

            #endregion Query

            var json = ToQueryJson(kustoQuery: query);

            return (this.GetPrimaryResult(appId, json));
        }

        public (PrimaryResult, string) GetFunctionsAggregatedMetrics(string appId, string siteName, DateTime fromDateTimeUTC)
        {
            //https://learn.microsoft.com/en-us/azure/azure-monitor/essentials/api-filter
            //https://learn.microsoft.com/en-us/azure/event-grid/handler-webhooks#event-handling-by-webhooks-1
            //https://learn.microsoft.com/en-us/azure/azure-monitor/logs/queries#generate-json-with-query-and-check-for-errors
            //https://learn.microsoft.com/en-us/azure/azure-monitor/logs/get-started-portal

            string query =
                $"requests" +
                $"| where cloud_RoleName =~ '{EscapeKqlString(siteName)}' and timestamp > datetime('{fromDateTimeUTC.ToString("s", System.Globalization.CultureInfo.InvariantCulture)}')" +
                $"| project itemCount, duration, operation_Name, timestamp, success" +
                $"| summarize sum(itemCount), percentile(duration, 50), max(timestamp), min(timestamp), max(duration), min(duration), countif(success=~'false'),  countif(success=~'true') by operation_Name;";

            var json = ToQueryJson(kustoQuery: query, truncationMaxSize: 67108864, truncationMaxRecords: 10000);

            // The request JSON is returned alongside the result so the caller can see the exact
            // query sent.
            return
                (this.GetPrimaryResult(appId, json), json);
        }

        #endregion Functions

        #region Helpers

        /// <summary>
        /// Truncation settings are prepended as set statements before the query; negative or null
        /// limits are left out. The result is a JSON object with a single query property.
        /// </summary>
        public string ToQueryJson(string kustoQuery, int? truncationMaxSize = null, int? truncationMaxRecords = null)
        {
            var truncationMaxSizeClause = string.Empty;
            var truncationMaxRecordsClause = string.Empty;

            // https://learn.microsoft.com/en-us/athena/g/samples/list-the-ids-of-overloaded-servers-and-their-current-connection-counts-10491
            //Truncates the output string. When specified, the maximum output size is the specified value and the value of MaxValue must be less or equal to 67108864 (64M).

            if (truncationMaxSize != null && truncationMaxSize >= 0)
                truncationMaxSizeClause = $"set truncationmaxsize={truncationMaxSize};";

            if (truncationMaxRecords != null && truncationMaxRecords >= 0)
                truncationMaxRecordsClause = $"set truncationmaxrecords={truncationMaxRecords};";

            return Newtonsoft.Json.JsonConvert.SerializeObject(new

            {
                query = truncationMaxSizeClause
                + truncationMaxRecordsClause
                + kustoQuery
            });
        }

        /// <summary>
        /// Escapes backslashes before quotes so an added backslash is not doubled again; e.g. it's
        /// becomes it\'s. Null returns null, which interpolates as an empty string.
        /// </summary>
        private static string EscapeKqlString(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// When xapikey is non-blank it is sent as the x-api-key header; only 401 is turned into an
        /// exception, and other failures are deserialized as they are.
        /// </summary>
        public PrimaryResult GetPrimaryResult2(string appId, string xapikey, string body)
        {
            var queryString =
                new QueryParamCollection()
                {
                    { "queryType", "getInvocationTraces" },
                    { ApiVersions.QUERY_PARAMETER_API_VERSION1, ApiVersions.GetApiVersion(ApiVersion.V_2024_04_01) }
                };

            var headers = new Dictionary<string, string>()
            {
                { "Content-Type", "application/json"},
            };

            if (!string.IsNullOrWhiteSpace(xapikey))
            {
                headers.Add("x-api-key", xapikey);
            }

            var url = new Flurl.Url($"https://api.applicationinsights.io/v1/apps/{appId}/query").SetQueryParams(queryString);

            var response = this._azureApiConnection.SendRequest(new ApiPostRequest(url.ToString(), body) { Headers = headers }, AzureApiType.None);

            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                throw new System.UnauthorizedAccessException($"Client is not allowed to perform the query. Please review access rights in the Azure Portal. HTTP Status Code='{response.StatusCode}'");
            }

            return
                    Newtonsoft.Json.JsonConvert.DeserializeObject<PrimaryResult>(response.Body);


        }

        /// <summary>
        /// Only 401 throws; any other failed status is still deserialized from the response body.
        /// </summary>
        public PrimaryResult GetPrimaryResult(string appId, string body)
        {
            var path = "/v1/apps/" + appId + "/query";
            var queryString =
                new QueryParamCollection()
                {
                    { "queryType", "getInvocationTraces" }
                };

            //https://learn.microsoft.com/en-us/azure/azure-monitor/app/api-custom-events-metrics#batching
            var response = this._azureApiConnection.ApplicationInsights.HttpPost(path, queryString, new Dictionary<string, string>(),body, ApiVersion.V_2024_04_01);

            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                throw new System.UnauthorizedAccessException($"Client is not allowed to perform the query. Please review access rights in the Azure Portal. HTTP Status Code='{response.StatusCode}'");
            }

            return Newtonsoft.Json.JsonConvert.DeserializeObject<PrimaryResult>(response.Body);
        }

        #endregion Helpers
    }
}
