/*
 * Wraps Azure management REST calls for Logic Apps Standard sites: listing and reading workflows,
 * reading a run with its actions and repetitions, switching a workflow on or off, and resubmitting
 * runs. Most reads build a resource path from the subscription and resource group held by the base
 * class and pass it to the inherited Get, GetList and Post helpers. Enabling or disabling is a
 * read-modify-write of the site's app settings: the whole set is fetched, one FlowState key is
 * changed, and the set is written back with a PUT. Bulk resubmission packs one POST per run into a
 * single /batch request and turns each batch response into a result tagged with the run id.
 */
using System;
using System.Collections.Generic;
using Flurl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Exceptions;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.AppServices.WebSites.Config;
using Gallerel.Libraries.Azure.Models.LogicApps.Standard.Workflows;
using Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRunActionRepetitions;
using Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRunActions;
using Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRuns;
using Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRuns.Resubmit;
using Gallerel.Libraries.Common.Extensions;

namespace Gallerel.Libraries.Azure.Managers
{
    public class LogicAppsManagerStandard : _BaseResourceManager
    {
        /// <summary>
        /// All scope values go to the base class, and every URL below reads _subscriptionId and
        /// _resourceGroupName from it.
        /// </summary>
        public LogicAppsManagerStandard(
            IAzureApiConnection azureApiConnection,
            string subscriptionId,
            string resourceGroup,
            string subscriptionName)
            : base(azureApiConnection, subscriptionId, resourceGroup, subscriptionName)
        {
        }

        /// <summary>
        /// Get all workflows in logic app
        /// </summary>
        /// <param name="siteName"></param>
        /// <returns></returns>
        public List<Workflow> GetWorkflows(string siteName)
        {
            // One request at site scope returns the workflows of that site, deserialized by the
            // inherited list helper.
            return GetList<Workflow>($"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/workflows", Models.ApiVersion.V_2022_03_01);
        }

        /// <summary>
        /// Get single workflow in logic app standard
        /// </summary>
        /// <param name="siteName"></param>
        /// <param name="workflowName"></param>
        /// <returns></returns>
        public Workflow GetWorkflow(string siteName, string workflowName)
        {
            return Get<Workflow>($"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/workflows/{workflowName}", Models.ApiVersion.V_2022_03_01);
        }

        /// <summary>
        /// Returns AppSettings for workflow
        /// </summary>
        /// <param name="siteName"></param>
        /// <param name="workflowName"></param>
        /// <returns></returns>
        public AppSettings GetWorkflowDetails(string siteName, string workflowName)
        {
            // This endpoint returns the settings of the whole site, not of one workflow, and is
            // called with POST; workflowName does not enter the request.
            string url = $"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/config/appsettings/list";
            var tags = new Dictionary<string, string>
            {
                { "commandName", "Microsoft_Azure_EMA.getAppSettings" }
            };

            // The request is sent with a null body and the commandName header above.
            return Post<Gallerel.Libraries.Azure.Models.AppServices.WebSites.Config.AppSettings>(url, null, tags, ApiVersion.V_2022_03_01);
        }

        /// <summary>
        /// Works in place on the Properties dictionary, so Properties must be non-null. For
        /// example, workflowName "orders" with enable false sets "Workflows.orders.FlowState" to
        /// "Disabled". A null appSettings returns without any change.
        /// </summary>
        private void UpdateAppSettingsEnabledDisabled(ref AppSettings appSettings, string workflowName, bool enable)
        {
            if (appSettings == null) return;
            string appSettingsKey = "Workflows." + workflowName + ".FlowState";

            // An existing key is overwritten through the indexer, because Add would throw on a
            // duplicate key.
            if (appSettings.Properties.ContainsKey(appSettingsKey))
                appSettings.Properties[appSettingsKey] = enable ? "Enabled" : "Disabled";
            else
                appSettings.Properties.Add(appSettingsKey, enable ? "Enabled" : "Disabled");
        }


        /// <summary>
        /// Enables an workflow.
        /// </summary>        
        /// <returns></returns>
        public bool EnableWorkflow(string siteName, string workflowName)
        {
            return EnableDisableWorkflow(siteName, workflowName, true);
        }
        /// <summary>
        /// Disables an workflow.
        /// </summary>        
        /// <returns></returns>
        public bool DisableWorkflow(string siteName, string workflowName)
        {
            return EnableDisableWorkflow(siteName, workflowName, false);
        }

        /// <summary>
        /// The full fetched settings set is sent back, not only the changed key, so every other
        /// setting read by GetWorkflowDetails is written again unchanged.
        /// </summary>
        private bool EnableDisableWorkflow(string siteName, string workflowName, bool enable)
        {
            AppSettings appsSettings = GetWorkflowDetails(siteName, workflowName);
            UpdateAppSettingsEnabledDisabled(ref appsSettings, workflowName, enable);

            string url = $"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{siteName}/config/appsettings";

            string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(appsSettings);

            var tags = new Dictionary<string, string>
            {
                { "commandName", "Microsoft_Azure_EMA.setAppSettings" }
            };

            // The PUT goes to the config/appsettings path, without the /list suffix used for
            // reading.
            ApiResponse response = _azureApiConnection.Managment.HttpPut(url, null, headers: tags, body: jsonString, apiVersion: ApiVersion.V_2022_03_01);

            // Only 200 counts as success. Any other status returns false instead of throwing,
            // unlike the run methods below, which throw ApiResponseException.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
                return true;
            else
                return false;
        }

        /// <summary>
        /// When expand is true, the query also asks for the run's actions, connection parameters
        /// and workflow definition. Tracked property names are collected from that definition, so
        /// they only show up in an expanded response.
        /// </summary>
        public WorkflowRun GetWorkflowRun(string logicAppStandardName, string workflowName, string runName, bool expand = false)
        {
            Flurl.QueryParamCollection qParams = new Flurl.QueryParamCollection();

            if (expand)
                qParams.Add("$expand", "properties/actions,properties/connectionParameters,workflow/properties");

            ApiResponse response1 = _azureApiConnection.Managment.HttpGet($"subscriptions/{_subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{logicAppStandardName}/hostruntime/runtime/webhooks//workflow/api/management/workflows/{workflowName}/runs/{runName}", qParams, ApiVersion.V_2018_11_01);

            // A failed request throws, carrying the whole response, rather than returning null.
            if (response1.Exception != null)
                throw new ApiResponseException(response1);

            // The typed model is filled first, and the same body is parsed again below as a
            // JObject so the workflow definition can be walked by path.
            Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRuns.WorkflowRun run = JsonConvert.DeserializeObject<Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRuns.WorkflowRun>(response1.Body);

            try
            {
                JObject o = JObject.Parse(response1.Body);

                // Any exception while collecting tracked properties is swallowed by the catch
                // below. The run is then still returned, holding whatever names were added before
                // the failure.
                if (run.Properties != null && run.Properties.Actions != null)
                    foreach (KeyValuePair<string, Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRunActions.WorkflowRunActionProperties> actionProperty in run.Properties.Actions)
                    {
                        // Skipped continue.
                        if (Gallerel.Libraries.Common.Generic.Strings.Compare(actionProperty.Value.Status, "Skipped")) continue;

                        // Each non-skipped action's key is searched for under the definition's
                        // actions, and every matching token with a trackedProperties object adds
                        // its property names.
                        foreach (var token in o.SelectToken("$.properties.workflow.properties.definition.actions").FindTokens(actionProperty.Key))
                        {
                            JToken trackedPropertiesToken = token.SelectToken("trackedProperties");

                            if (trackedPropertiesToken != null)
                            {
                                JEnumerable<JProperty> eumerable = trackedPropertiesToken.Children<JProperty>();

                                foreach (var property in eumerable)
                                {
                                    // Relies on the deserialized run already holding a
                                    // TrackedProperties collection. Otherwise the exception is
                                    // swallowed and no names are collected.
                                    run.TrackedProperties.Add(property.Name);
                                }
                            }
                        }
                    }
            }
            catch (Exception)
            {
                // ignore
            }

            return run;
        }

        /// <summary>
        /// Returns workflow run actions.
        /// </summary>
        /// <param name="logicAppStandardName"></param>
        /// <param name="workflowName"></param>
        /// <param name="runName"></param>
        /// <returns></returns>
        public List<WorkflowRunAction> GetWorkflowRunActions(string logicAppStandardName, string workflowName, string runName)
        {
            // Actions are listed through the host runtime management path, with a newer API
            // version than the single-run read above.
            return GetList<Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRunActions.WorkflowRunAction>($"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{logicAppStandardName}/hostruntime/runtime/webhooks/workflow/api/management/workflows/{workflowName}/runs/{runName}/actions", ApiVersion.V_2022_03_01);
        }

        /// <summary>
        /// Returns workflow run actions repetitions.
        /// </summary>
        /// <param name="logicAppStandardName"></param>
        /// <param name="workflowName"></param>
        /// <param name="runName"></param>
        /// <returns></returns>
        public List<WorkflowRunActionRepetition> GetWorkflowRunActionsRepetitions(string logicAppStandardName, string workflowName, string runName, string actionName)
        {
            // Lists repetitions for one named action within a run, using the same path as the
            // actions list plus the action name.
            return GetList<Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRunActionRepetitions.WorkflowRunActionRepetition>($"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{logicAppStandardName}/hostruntime/runtime/webhooks/workflow/api/management/workflows/{workflowName}/runs/{runName}/actions/{actionName}/repetitions", ApiVersion.V_2022_03_01);
        }

        /// <summary>
        /// runId is used as the trigger history id under the given trigger. The method returns true
        /// or throws, and never returns false.
        /// </summary>
        public bool ResubmitRun(string logicAppName, string workflowName, string runId, string triggerName)
        {
            var url = $"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{logicAppName}/hostruntime/runtime/webhooks/workflow/api/management/workflows/{workflowName}/triggers/{triggerName}/histories/{runId}/resubmit";

            ApiResponse response1 = _azureApiConnection.Managment.HttpPost(url, apiVersion: ApiVersion.V_2018_11_01);

            if (response1.Exception != null)
                throw new ApiResponseException(response1);

            return true;
        }

        /// <summary>
        /// Resubmit runs.
        /// </summary>
        public List<ResubmitWorkflowRunResult> ResubmitRuns(
            string logicAppName, 
            string workflowName, 
            List<ResubmitWorkflowRun> runs)
        {
            // Every resubmission is collected into one batch so that many runs cost a single HTTP
            // call.
            var batchRequest = new BatchRequest()
            {
                requests = new List<Request>() { }
            };

            foreach (var run in runs)
            {
                // The cast gives access to FinalizeUrl, which produces the complete URL with
                // api-version that each batch entry needs. An InvalidCastException is thrown if
                // Managment is some other implementation.
                var url = ((Gallerel.Libraries.Azure.Connections.Abstracts.Azure_Api)_azureApiConnection.Managment).FinalizeUrl(
                    $"subscriptions/{this._subscriptionId}/resourceGroups/{this._resourceGroupName}/providers/Microsoft.Web/sites/{logicAppName}/hostruntime/runtime/webhooks/workflow/api/management/workflows/{workflowName}/triggers/{run.Trigger}/histories/{run.Id}/resubmit",
                    queryParameters: null, apiVersion: ApiVersion.V_2018_11_01);

                // name is set to the run id so each batch response can be matched back to its run.
                batchRequest.requests.Add(
                    new Request()
                    {
                        httpMethod = "POST",
                        name = run.Id,
                        url = url
                    });
            }

            // The batch endpoint takes its own API version, separate from the version embedded in
            // each inner URL.
            ApiResponse response = _azureApiConnection.Managment.HttpPost(
                    $"/batch",
                    body: JsonConvert.SerializeObject(batchRequest),
                    apiVersion: ApiVersion.V_2020_06_01);

            // Only a failure of the batch call itself throws; failures of single runs come back as
            // entries in responses.
            if (response.Exception != null)
                throw new ApiResponseException(response);

            var result = new List<ResubmitWorkflowRunResult>();

            // The body is read dynamically and must contain a responses array; each entry carries
            // name, httpStatusCode, and optionally body and headers.
            dynamic messageBody = JsonConvert.DeserializeObject(response.Body);

            foreach (dynamic item in messageBody.responses)
            {
                // Only 200 or 202 marks a run as resubmitted, so a 409 or 404 yields false with
                // its status kept in the ApiResponse.
                bool success = false;

                /* Set success */
                if (item.httpStatusCode == 202 
                 || item.httpStatusCode == 200)
                    success = true;

                string errodDetails = null;

                // The entry body is kept as text whatever the status, so for successes it holds
                // the response body rather than an error.
                if(item.body != null)
                    errodDetails = item.body.ToString();

                Dictionary<string, string> headers = null;

                if (item.headers != null)
                {
                    headers = new Dictionary<string, string>();

                    // Each header is a JSON property whose raw value is taken; a repeated header
                    // name would make Add throw.
                    foreach (var header in item.headers)
                    {
                        headers.Add(header.Name, header.Value.Value);
                    }
                }

                // string.Format turns the dynamic name token into a plain string, and the numeric
                // status is cast straight to HttpStatusCode.
                result.Add(new ResubmitWorkflowRunResult(
                    id: string.Format("{0}", item.name),
                    resubmitted: success,
                    apiResponse: new ApiResponse()
                    { 
                        StatusCode = (System.Net.HttpStatusCode)item.httpStatusCode,
                        Body = errodDetails,
                        Headers = headers
                    }
                    ));
            }

            // One result per batch response, in the order the service returned them, which need
            // not match the order of the input list.
            return result;
        }
    }
}
