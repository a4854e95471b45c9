/*
 * Wraps Azure Resource Manager REST calls for the Logic Apps workflows of one subscription and
 * resource group: listing workflows, runs, run actions, repetitions and triggers, enabling and
 * disabling workflows, running and resetting triggers, and resubmitting runs. Each method builds a
 * resource path from the base-class fields _subscriptionId and _resourceGroupName and sends it
 * through _azureApiConnection.Managment, directly or through the base GetList and Get helpers.
 * Endpoints differ in the API version they need, so each call passes its own. The batch methods
 * turn every item into a full URL with FinalizeUrl, send them all in one POST to /batch and, for
 * resubmits, map each per-item response back to a result. Failures are handled per method: some
 * throw, some return false, and some hand back the raw response.
 */
using Flurl;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Gallerel.Libraries.Api;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.LogicApps.Workflows;
using Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRuns;
using Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRuns.Resubmit;
using Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRunActions;
using Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRunActionRepetitions;
using Gallerel.Libraries.Azure.Models.LogicApps.WorkflowTriggers;
using Gallerel.Libraries.Common.Extensions;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Libraries.Azure.Managers
{
	public class LogicAppsManager : _BaseResourceManager, ILogicAppsManager
	{
		/// <summary>
		/// All arguments go straight to the base class, which holds the subscription, resource
		/// group and connection fields that every path below is built from.
		/// </summary>
		public LogicAppsManager(IAzureApiConnection azureApiConnection, string subscriptionId, string resourceGroup, string subscriptionName) 
			: base(azureApiConnection, subscriptionId, resourceGroup, subscriptionName)
		{
		}

		public List<Workflow> GetWorkflows()
		{
			return GetList<Workflow>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Logic/workflows", ApiVersion.V_2016_06_01);
		}

		/// <summary>
		/// The resource group's workflows as flat LogicApp records, without their runs.
		/// </summary>
		public List<Models.LogicApps.LogicApp> GetLogicApps()
		{
			// Workflows without Properties give null state and endpoint, and DateTime.MinValue for
			// the created and changed times.
			return GetWorkflows().Select(w => new Models.LogicApps.LogicApp
			{
				id = w.Id,
				name = w.Name,
				type = w.Type,
				location = w.Location,
				state = w.Properties?.State,
				accessEndpoint = w.Properties?.AccessEndpoint,
				createdTime = w.Properties?.CreatedTime ?? default,
				changedTime = w.Properties?.ChangedTime ?? default,
				resourceGroup = _resourceGroupName,
				subscriptionId = _subscriptionId,
				subscriptionName = _subscriptionName
			}).ToList();
		}

		/// <summary>
		/// A workflow's runs started at or after startedFrom (all when null) with the given status
		/// (all when null), sorted by start time; latestOnly asks for the newest run alone.
		/// </summary>
		public List<Models.LogicApps.LogicAppRun> GetLogicAppRunsByName(string logicAppName, DateTime? startedFrom, string status, OrderByEnum orderBy, bool latestOnly = false)
		{
			// Conditions are collected first so they can be joined with " and ", e.g. status
			// "Failed" plus a start time gives "status eq 'Failed' and startTime ge <UTC
			// timestamp>".
			var filters = new List<string>();
			if (!string.IsNullOrWhiteSpace(status))
				filters.Add($"status eq '{status}'");
			if (startedFrom.HasValue)
				filters.Add($"startTime ge {startedFrom.Value.ToUniversalTime():yyyy-MM-ddTHH:mm:ss.fffffffZ}");

			var queryParameters = new Flurl.QueryParamCollection();
			// With neither a status nor a start time, no $filter is sent and the service returns
			// runs of every status.
			if (filters.Count > 0)
				queryParameters.Add("$filter", string.Join(" and ", filters));
			// $top=1 works together with the single-page Get below; without latestOnly no limit is
			// sent.
			if (latestOnly)
				queryParameters.Add("$top", 1);

			var path = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Logic/workflows/{logicAppName}/runs";
			// The service pages on; the newest run is the first one of the first page.
			var runs = latestOnly
				? Get<Models.Base.AzureApiResult<WorkflowRun>>(path, queryParameters, ApiVersion.V_2016_06_01)?.Value ?? new List<WorkflowRun>()
				: GetList<WorkflowRun>(path, queryParameters, ApiVersion.V_2016_06_01);

			// The projection is lazy, so each run, including the indented JSON copy stored in raw,
			// is built once when ToList runs.
			var result = runs.Select(r => new Models.LogicApps.LogicAppRun
			{
				name = r.Name,
				id = r.Id,
				startTime = r.Properties?.StartTime ?? default,
				endTime = r.Properties?.EndTime,
				correlationId = r.Properties?.Correlation?.ClientTrackingId,
				status = r.Properties?.Status,
				errorCode = r.Properties?.Error?.Code,
				errorMessage = r.Properties?.Error?.Message,
				raw = JsonConvert.SerializeObject(r, Formatting.Indented)
			});

			// Sorting happens here, after the fetch, so orderBy cannot change which run latestOnly
			// returns; OrderBy is stable, so runs with equal start times keep the service's order.
			return (orderBy == OrderByEnum.ASC ? result.OrderBy(r => r.startTime) : result.OrderByDescending(r => r.startTime)).ToList();
		}

		public Workflow GetWorkflow(string workflowName)
		{
			return Get<Workflow>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Logic/workflows/{workflowName}", ApiVersion.V_2016_06_01);
		}

		/// <summary>
		/// The tracked-property scan below reads actions and the workflow definition from the
		/// response body, so it can only find names when expand is true.
		/// </summary>
		public WorkflowRun GetWorkflowRun(string workflowName, string runName, bool expand = false)
		{
            var queryParameters = new Flurl.QueryParamCollection();

            if (expand)
            {
                queryParameters.Add("$expand", "properties/actions,properties/connectionParameters,workflow/properties");
            }

            var request =
				_azureApiConnection.Managment.HttpGet($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Logic/workflows/{workflowName}/runs/{runName}",
					queryParameters: queryParameters,
					apiVersion: ApiVersion.V_2016_10_01); // '2016-10-01' and not "2016-06-01"

			// A failed request throws ApiResponseException wrapping the whole response, whereas
			// Run and Reset rethrow the response's own exception.
			if (request.Exception != null)
			{
				throw new Api.Exceptions.ApiResponseException(request);
			}

			var result = JsonConvert.DeserializeObject<WorkflowRun>(request.Body);

            // Add Tracked Properties
            try
            {
				// The body is parsed a second time as a JObject to reach the definition, which the
				// WorkflowRun model does not map. Any exception in this scan is swallowed, so the
				// run is still returned with whatever tracked property names were added before the
				// failure.
				var responseAsJToken = JObject.Parse(request.Body);

                if (result.Properties != null && result.Properties.Actions != null)
                {
					foreach (var action in result.Properties.Actions)
					{
						// Actions whose status Strings.Compare matches to "Skipped" are left out,
						// so their tracked properties are not listed.
						if (!Strings.Compare(action.Value.Status, "Skipped"))
						{
							// Find action definition
                            var actionDefinition = responseAsJToken.SelectToken("$.properties.workflow.properties.definition.actions").FindTokens(action.Key);

                            // Each token FindTokens returns for the action's key is checked, so a
                            // definition matching more than once adds its tracked properties more
                            // than once.
                            foreach (var item in actionDefinition)
                            {
                                var trackedProperties = item.SelectToken("trackedProperties");

                                if (trackedProperties != null)
                                {
                                    var list = trackedProperties.Children<JProperty>();
                                    foreach (var prop in list)
                                    {
                                        // Only property names are recorded; the tracked values
                                        // themselves are not read.
                                        result.TrackedProperties.Add(prop.Name);
                                    }
                                }
                            }
                        }
					}
                }
            }
            catch (Exception)
            {
				// Just ignore and continue
            }
            
            return result;
		}

		public List<WorkflowRunAction> GetWorkflowRunActions(string workflowName, string runName)
		{
			return GetList<WorkflowRunAction>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Logic/workflows/{workflowName}/runs/{runName}/actions", ApiVersion.V_2016_10_01);
		}

		public List<WorkflowRunActionRepetition> GetWorkflowRunActionsRepetitions(string workflowName, string runName, string actionName)
		{
			// Lists the repetition records of a single action within a run, using the same API
			// version as the run detail calls.
			return GetList<WorkflowRunActionRepetition>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Logic/workflows/{workflowName}/runs/{runName}/actions/{actionName}/repetitions", ApiVersion.V_2016_10_01);
		}

		public bool EnableWorkflow(string workflowName)
		{
			var path = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Logic/workflows/{workflowName}/enable";

			var result = this._azureApiConnection.Managment.HttpPost(path, apiVersion: ApiVersion.V_2016_06_01);

			// Only 200 OK counts as success; any other status, 202 included, returns false, and
			// the response's Exception is not inspected.
			return result.StatusCode == System.Net.HttpStatusCode.OK; // Deviation for other endpoints
		}

		public bool DisableWorkflow(string workflowName)
		{
			var path = $"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Logic/workflows/{workflowName}/disable";

			var result = this._azureApiConnection.Managment.HttpPost(path, apiVersion: ApiVersion.V_2016_06_01);

			return result.StatusCode == System.Net.HttpStatusCode.OK; // Deviation for other endpoints
		}

		public List<WorkflowTrigger> GetTriggers(string workflowName)
		{
			return GetList<WorkflowTrigger>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Logic/workflows/{workflowName}/triggers", ApiVersion.V_2016_06_01);
		}

		/// <summary>
		/// Returns the name of the first trigger in the "value" array. A failed request throws a
		/// plain Exception, and an empty trigger list fails at the index instead of raising this
		/// message.
		/// </summary>
		public string GetTrigger(string logicAppName)
		{
            var path = $@"/subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Logic/workflows/{logicAppName}/triggers";

            var response = _azureApiConnection.Managment.HttpGet(path, ApiVersion.V_2016_06_01);

			if (response.Exception == null)
			{
				dynamic json = JsonConvert.DeserializeObject<dynamic>(response.Body);

				return json.value[0].name;
			}

			throw new Exception("Could not get the name of the trigger");
		}

		public bool ResubmitRun(string logicAppName, string triggerName, string runId)
		{
			var response = default(ApiResponse);

			// The response is discarded; callers that need it use the overload with the out
			// parameter.
			return ResubmitRun(logicAppName, triggerName, runId, out response);
		}

        /// <summary>
        /// Runs the specified workflow
        /// </summary>
        /// <param name="workflowName">The name of the workflow</param>
        /// <param name="triggerName">The name of the trigger to run</param>
        /// <param name="queryParameters">The query string</param>
        /// <param name="headers">HTTP POST headers</param>
        /// <param name="body">HTTP POST body</param>
        public ApiResponse Run(string workflowName, string triggerName, QueryParamCollection queryParameters = null, Dictionary<string, string> headers = null, string body = null)
        {
            var path = $@"/subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Logic/workflows/{workflowName}/triggers/{triggerName}/run";

            // Query parameters, headers and body are all optional and are passed through unchanged
            // to the trigger's run endpoint.
            var response = this._azureApiConnection.Managment.HttpPost(path, queryParameters, headers, body, ApiVersion.V_2016_06_01);

            if (response.Exception != null)
            {
                // Rethrows the response's own exception instead of wrapping it.
                throw response.Exception;
            }

            return response;
        }

        /// <summary>
        /// Polling Trigger
        /// Resetting the trigger may delay the next run; delays happen when you reset activation-capable triggers. Check your logic apps call history to verify whether a run was activated.
        /// <see href="https://learn.microsoft.com/en-us/rest/api/logic/workflow-triggers/reset?tabs=HTTP"/>
        /// </summary>
        public ApiResponse Reset(string workflowName, string triggerName)
        {
            var path = $@"/subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Logic/workflows/{workflowName}/triggers/{triggerName}/reset";

            var response = this._azureApiConnection.Managment.HttpPost(path, ApiVersion.V_2016_06_01);

            if (response.Exception != null)
            {
                throw response.Exception;
            }

            return response;
        }

        public bool ResubmitRun(string logicAppName, string triggerName, string runId, out ApiResponse apiResponse)
		{
			// A run is resubmitted through the trigger's history entry, so the trigger name must
			// be the one that started the run, for example as returned by GetTrigger.
			string path = $@"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Logic/workflows/{logicAppName}/triggers/{triggerName}/histories/{runId}/resubmit";

			apiResponse = this._azureApiConnection.Managment.HttpPost(path, apiVersion: ApiVersion.V_2016_10_01);

			// Success means only that the connection reported no exception; the status code is not
			// checked, and the caller can read it from apiResponse.
			if (apiResponse.Exception == null)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Resubmits several runs at once by using Batch requests
		/// </summary>
		/// <param name="runs">A list of Runs to resubmit</param>
		public List<ResubmitWorkflowRunResult> ResubmitRuns(string workflowName, List<ResubmitWorkflowRun> runs)
		{
			// Each run becomes one POST entry named with the run id, so every response in the
			// batch reply can be matched back to its run.
			var batchRequest = new BatchRequest
			{
				requests = new List<Request>()
			};

			foreach (var item in runs)
			{                
                // Every entry needs a complete URL carrying its own api-version, because the batch
                // endpoint is called with a different version.
                var resubmitRunUrl = this._azureApiConnection.Managment.FinalizeUrl($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Logic/workflows/{workflowName}/triggers/{item.Trigger}/histories/{item.Id}/resubmit", queryParameters: null, apiVersion: ApiVersion.V_2016_10_01);

				batchRequest.requests.Add(new Request
				{
					httpMethod = "POST",
					name = item.Id,
					url = resubmitRunUrl
				});
			}

			// Deviation: Must use '2015-11-01' and not "V_2016_06_01" for batch requests.
			var result = this._azureApiConnection.Managment.HttpPost("/batch", body: JsonConvert.SerializeObject(batchRequest), apiVersion: ApiVersion.V_2015_11_01);

			if (result.Exception != null)
			{
				throw new Api.Exceptions.ApiResponseException(result);
			}

			// The reply is read dynamically; each item in its responses array carries name,
			// httpStatusCode, optional headers and an optional body.
			dynamic body = JsonConvert.DeserializeObject<dynamic>(result.Body);

			var resubmitWorkflowRunResults = new List<ResubmitWorkflowRunResult>();

			foreach (var x in body.responses)
			{
				var success = false;

				// Both 200 and 202 count as success; any other code, 4xx and 5xx included, yields
				// a failed result.
				if (x.httpStatusCode == 202 || x.httpStatusCode == 200)
				{ success = true; }

				string bodyString = null;

				if (x.body != null)
				{
					bodyString = x.body.ToString();
				}

				Dictionary<string, string> headers = null;

				if (x.headers != null)
				{
					headers = new Dictionary<string, string>();
					foreach (var item in x.headers)
					{
						// Each header is a JProperty whose Value is a JValue, so the second .Value
						// takes out the raw value.
						headers.Add(item.Name, item.Value.Value);
					}
				}

				// The name echoes the request name, which is the run id set above.
				string resultName = $"{x.name}";

				resubmitWorkflowRunResults.Add(new ResubmitWorkflowRunResult(resultName, success, new ApiResponse()
				{
					StatusCode = (System.Net.HttpStatusCode)x.httpStatusCode,
					Body = bodyString,
					Headers = headers
				}));
			}

			return resubmitWorkflowRunResults;
		}

		/// <summary>
		/// Fetches up to 10 failed runs for each given workflow in one batch call and returns the
		/// raw batch response without checking it for an exception.
		/// </summary>
		public ApiResponse GetWorkflowsRunsBatch(List<Workflow> workflows)
		{
			var batchRequest = new BatchRequest
			{
				requests = new List<Request>()
			};

			foreach (var workflow in workflows)
			{
				var queryParameters = new Flurl.QueryParamCollection();
				queryParameters.Add("$top", 10);
				queryParameters.Add("$filter", "status eq 'Failed'");

				var workflowRunsUrl = this._azureApiConnection.Managment.FinalizeUrl($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Logic/workflows/{workflow.Name}/runs", queryParameters: queryParameters, apiVersion: ApiVersion.V_2016_06_01);

				// Entry names are fresh GUIDs, so they do not identify the workflow a response
				// belongs to.
				batchRequest.requests.Add(new Request
				{
					httpMethod = "GET",
					name = Guid.NewGuid().ToString(),
					url = workflowRunsUrl
				});
			}

			// Deviation: Must use '2015-11-01' and not "V_2016_06_01" for batch requests.
			var result = this._azureApiConnection.Managment.HttpPost("/batch", body: JsonConvert.SerializeObject(batchRequest), apiVersion: ApiVersion.V_2015_11_01);

			return result;
		}

		public void GetWorkflowsBatch()
		{
			// Resource Graph query: in~ and =~ compare case-insensitively, the project clause
			// keeps the listed workflow properties, and top limits the reply to 10000 rows.
			var content = new Content
			{
				subscriptions = new List<string> { _subscriptionId},
				query = $"where resourceGroup in~ ('{_resourceGroupName}') and type =~ 'Microsoft.Logic/workflows' | project resourceGroup,id,name,properties.createdTime,properties.changedTime,properties.state,properties.version,properties.accessEndpoint,properties.provisioningState|sort by resourceGroup asc",
				options = new Options
				{
					top = 10000,
					dataset = "Basic"
				}
			};

			var result = this._azureApiConnection.Managment.HttpPost("/providers/Microsoft.ResourceGraph/resources", body: JsonConvert.SerializeObject(content), apiVersion: ApiVersion.V_2019_04_01);
		}
	}
}
