/*
 * Handles artefact operations for the agent. The three start/stop entry points each pass a fixed
 * verb to one shared action routine. Tracking validates its arguments, opens an ExplorerOM catalog
 * on the configured connection string, and asks a host helper for details chosen by category name.
 * The action listings build the operations a caller may run from the service settings, and the
 * baseline overload merges every category into one deduplicated list. Each instance entry point
 * returns an ApiCollection response and turns exceptions into a logged internal-server-error
 * response instead of throwing.
 */
using Microsoft.BizTalk.Operations;
using Newtonsoft.Json;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.BizTalk.Contracts;
using Gallerel.MonitoringAgent.BizTalk.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.BizTalk
{
    public partial class ServiceApi : Libraries.Service.ServiceApiBase, IBizTalkContract
    {
        public Libraries.Models.Generic.Api.Collection_Json.ApiCollection EnlistFromApplication(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            // The three entry points differ only in the verb string; the resource, category,
            // application, caller identity and raw request data are forwarded unchanged.
            return ExecuteStartStopAction("Enlist", resourceName, categoryName, applicationName, userIdentity, data);
        }

        public Libraries.Models.Generic.Api.Collection_Json.ApiCollection EnableFromApplication(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            return ExecuteStartStopAction("Enable", resourceName, categoryName, applicationName, userIdentity, data);
        }

        public Libraries.Models.Generic.Api.Collection_Json.ApiCollection DisableFromApplication(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            return ExecuteStartStopAction("Disable", resourceName, categoryName, applicationName, userIdentity, data);
        }

        public ApiCollection Tracking(string resourceName, string categoryName, string applicationName)
        {
            // A non-null result is already a complete error response, so nothing below runs unless
            // the arguments and connection passed the check.
            var validateParametersResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
            if (validateParametersResult != null)
            {
                return validateParametersResult;
            }

            var answer = new Libraries.Models.Generic.Api.Collection_Json.Collection()
            {
                Items = new List<Libraries.Models.Generic.Api.Collection_Json.Item>()
            };

            // Execution status.
            var executedActionMessage = new ExecutedActionMessage()
            {
                StatusOk = true
            };

            var trackingInfo = new Models.Tracking();

            answer.Items.Add(new Item()
            {
                Data = trackingInfo,
            });

            // Settings is passed by ref, and can be corrected
            Libraries.Service.Contracts.IServiceSettings serviceSettings = _settings; // Create temp object for inlining

            try
            {
                // The catalog is disposed when the using block ends, including when the helper or
                // template loading throws inside it.
                using (var expCatalog = new Microsoft.BizTalk.ExplorerOM.BtsCatalogExplorer() { ConnectionString = _settings.ConnectionString })
                {
                    // The helper receives the local variable by ref, so any reassignment it makes
                    // lands in serviceSettings and never in the _settings field.
                    var hostHelper = new Helpers.HostHelper(ref serviceSettings, _sourceManager);

                    // The response is rebuilt empty here, so the returned items come only from the
                    // case that matches below.
                    answer = new Libraries.Models.Generic.Api.Collection_Json.Collection()
                    {
                        Items = new List<Libraries.Models.Generic.Api.Collection_Json.Item>()
                    };

                    // Category names must match exactly, case included; any other value falls to
                    // default and produces an OK response with no items and no template.
                    switch (categoryName)
                    {
                        case "Send Port":
                            answer.Items.Add(new Item()
                            {
                                Data = hostHelper.Action_SendPortDetails(applicationName, categoryName, resourceName, "Tracking"),
                            });
                            // Each case pairs the shared scripts template with the detail view
                            // that matches the data it added.
                            answer.Template = GetTemplates(new List<string>()
                            {
                                "_CommonScripts",
                                "SendPortDetails"
                            });
                            break;
                        case "Receive Location":
                            answer.Items.Add(new Item()
                            {
                                Data = hostHelper.Action_ReceiveLocationDetails(applicationName, categoryName, resourceName, "Tracking"),
                            });
                            answer.Template = GetTemplates(new List<string>()
                            {
                                "_CommonScripts",
                                "ReceiveLocationDetails"
                            });
                            break;
                        case "Orchestration":
                            answer.Items.Add(new Item()
                            {
                                Data = hostHelper.Action_OrchestrationDetails(applicationName, categoryName, resourceName, "Tracking"),
                            });
                            answer.Template = GetTemplates(new List<string>()
                            {
                                "_CommonScripts",
                                "OrchestrationDetails"
                            });
                            break;
                        default:
                            break;
                    }

                    return Response_Ok(answer);
                }
            }
            catch (Exception exceptionListener)
            {
                // A failure anywhere in the try is logged with the resource name, and the logged
                // text becomes the message of the 500 response.
                executedActionMessage.Message = LogFailure($"Failed to edit tracking for resource '{resourceName}'", exceptionListener);
                executedActionMessage.StatusOk = false;

                return Response_InternalServerError("500", "Exception", executedActionMessage.Message);
            }
        }

        public ApiCollection GetActions(string filter = null)
        {
            // The optional parameter lets callers omit the filter; the work and response handling
            // are those of Actions.
            return Actions(filter);
        }

        public override ApiCollection Actions(string filter)
        {
            // Authentication is checked inside the try, so an exception thrown by the check itself
            // also becomes a 500 response rather than escaping.
            try
            {
                // Verify callers permission
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                var actionsFound = BuildActionsList(filter, _settings);

                return Response_Ok(CreateCollection_MultipleOk(actionsFound));
            }
            catch (Exception exception)
            {
                return Response_InternalServerError("500", "Error", LogFailure($"Failed to get actions", exception));
            }
        }

        /// <summary>
        /// Static entry for callers without a service instance, with settings passed in; unlike
        /// Actions it does no authentication check, returns the bare list and lets exceptions
        /// propagate.
        /// </summary>
        public static List<Libraries.Models.Generic.Mustache.Actions.Action> GetActions(string filter, ExtendedServiceSettings _settings)
        {
            return BuildActionsList(filter, _settings);
        }

        /// <summary>
        /// Build a full list of actions (baseline).
        /// </summary>
        public static List<Libraries.Models.Generic.Mustache.Actions.Action> GetActions(int resourceId, ExtendedServiceSettings _settings)
        {
            // Categories are queried in this order, and the order also decides which duplicate
            // survives the final deduplication.
            var filtersToExport = new List<string>();

            filtersToExport.Add("Group");
            filtersToExport.Add("Host Instance");
            filtersToExport.Add("Send Port");
            filtersToExport.Add("Send Port Group");
            filtersToExport.Add("Orchestration");
            filtersToExport.Add("Receive Location");
            filtersToExport.Add("Health Check");
            filtersToExport.Add("Tracking");
            filtersToExport.Add("Application");
            filtersToExport.Add("Suspended instance(s) (resumable) - Send Port");
            filtersToExport.Add("Suspended instance(s) (not resumable) - Send Port");
            filtersToExport.Add("Suspended instance(s) (resumable) - Receive Port");
            filtersToExport.Add("Suspended instance(s) (not resumable) - Receive Port");
            filtersToExport.Add("Active instance(s)");
            filtersToExport.Add("Scheduled instance(s)");
            filtersToExport.Add("Retrying instance(s)");
            filtersToExport.Add("Ready to run instance(s)");
            filtersToExport.Add("Dehydrated orchestration instance(s)");
            filtersToExport.Add("Pipeline");

            var actionsFound = new List<Libraries.Models.Generic.Mustache.Actions.Action>();

            foreach (var filter in filtersToExport)
            {
                // A category whose list building throws adds nothing, and the remaining categories
                // are still collected.
                try
                {
                    var actions = BuildActionsList(filter, _settings);
                    // Duplicates across categories build up here and are removed on return by
                    // ActionId, keeping the first one seen; for example, if Send Port and Tracking
                    // both yield ActionId 7, only the Send Port entry remains, at its original
                    // position.
                    actionsFound.AddRange(actions);
                }
                catch
                {
                    // Do nothing
                }
            }

            // return Distinct list
            return actionsFound
                .GroupBy(a => a.ActionId)
                .Select(g => g.First())
                .ToList();
        }
    }
}
