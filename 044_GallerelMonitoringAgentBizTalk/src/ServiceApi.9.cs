/*
 * Serves the BizTalk agent's HTTP contract methods for dynamic values, metric action lists and
 * chart data, and wraps every result in an ApiCollection through the small Ok and Error helpers at
 * the top. Dynamic values go through two steps: GetDynamicValues advertises a suspended-instance
 * count action for the suspended-instance categories, and LoadDynamicValues groups the client's
 * requested resources by action name and fills in counts from the monitor agent database. Metrics
 * go through three steps: GetMetrics lists one Metrics_Graph action per supported category,
 * Metrics_Graph returns the chart item layout for a category, and Graph fills line data from the
 * shared performance counter metrics. AllDynamicValues, DynamicValues, LoadDynamicValues, Metrics
 * and Graph return Unauthorized before doing any work if IsAuthenticated fails. The metric
 * endpoints call EnsureMetricsManagerInitialized before they touch the shared source manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Gallerel.Libraries.Models.Generic.DynamicValues.Response;
using Gallerel.Libraries.Agents.Actions;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.Helpers;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.DynamicValues.Control;
using Gallerel.Libraries.Models.Generic.Metrics.Colors;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using Gallerel.Libraries.Models.Generic.Metrics.Interfaces;
using Gallerel.Libraries.Models.Generic.Metrics.Response;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.BizTalk.Constants;
using Gallerel.MonitoringAgent.BizTalk.Contracts;
using Gallerel.MonitoringAgent.BizTalk.Contracts.Enums;
using Gallerel.MonitoringAgent.BizTalk.DAL.Actions;
using Gallerel.MonitoringAgent.BizTalk.DAL.Metrics;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.BizTalk.Models.Database;
using Gallerel.MonitoringAgent.BizTalk.OrchestrationDrawer.Extensions;
using Newtonsoft.Json;
using GraphAction = Gallerel.Libraries.Models.Generic.Metrics.Control.GraphAction;
using ControlResource = Gallerel.Libraries.Models.Generic.DynamicValues.Control.ControlResource;

namespace Gallerel.MonitoringAgent.BizTalk
{
    public partial class ServiceApi : ServiceApiBase, IBizTalkContract
    {
        /// <summary>
        /// Return HTTP code 200.
        /// </summary>
        protected ApiCollection OkItems<T>(IEnumerable<T> items)
        {
            // ToList materializes the sequence once, so a lazy query passed in is enumerated here
            // and not again when the collection is built.
            return Response_Ok_WithEtag(CreateCollection_MultipleOk(items.ToList()));
        }

        /// <summary>
        /// Return HTTP code 200.
        /// </summary>
        protected ApiCollection OkSingle<T>(T item)
        {
            // Wraps exactly one item in the collection, which is how the dynamic value and graph
            // responses reach the client as a single object.
            return Response_Ok_WithEtag(CreateCollection_SingleOk(item));
        }

        /// <summary>
        /// Return HTTP code 200.
        /// </summary>
        protected ApiCollection OkCollection(Collection collection)
        {
            // Used when the caller has already built the collection's items and template, as
            // Metrics_Graph does for its chart layouts.
            return Response_Ok_WithEtag(collection);
        }

        /// <summary>
        /// Status and title are passed as strings; the message becomes the error text shown to the
        /// client.
        /// </summary>
        protected ApiCollection Error500(string message)
        {
            return Response_InternalServerError("500", "Exception", message);
        }

        /// <summary>
        /// Despite the Ok prefix, this yields a 400 Bad Request response; Metrics_Graph uses it for
        /// an unsupported category.
        /// </summary>
        protected ApiCollection OkBadRequest(string message)
        {
            return Response_BadRequest("400", "Bad Category", message);
        }

        /// <summary>
        /// Sends plain text as a single-item collection, the same way as any other single object.
        /// </summary>
        protected ApiCollection OkText(string text)
        {
            return OkSingle(text);
        }

        /// <summary>
        /// Builds the manifest resource name from the template name and reads it from this
        /// assembly, so a name of Chart resolves to
        /// Gallerel.MonitoringAgent.BizTalk.Templates.Chart.html.
        /// </summary>
        private static Template GetTemplate(string name)
        {
            // Loads an embedded template HTML for a UI in the Monitoring Agent.
            return EmbeddedResources.GetTemplate($"Gallerel.MonitoringAgent.BizTalk.Templates.{name}.html", Assembly.GetAssembly(typeof(ServiceApi)));
        }

        /// <summary>
        /// Applies the same name pattern to each entry and loads them together, so every name must
        /// match an embedded .html resource in this assembly.
        /// </summary>
        private static Template GetTemplates(List<string> names)
        {
            return EmbeddedResources.GetTemplates(names.Select(n => $"Gallerel.MonitoringAgent.BizTalk.Templates.{n}.html").ToList(), Assembly.GetAssembly(typeof(ServiceApi)));
        }

        #region IBizTalkContract Members

        /// <summary>
        /// Lists every dynamic value action the agent can offer, across all suspended-instance
        /// categories, for clients that don't ask about a specific resource.
        /// </summary>
        public ApiCollection AllDynamicValues()
        {
            if (!IsAuthenticated())
                return Response_Unauthorized();

            // The category names must match, character for character, the strings GetDynamicValues
            // and LoadDynamicValues test against; a typo here would silently drop the action.
            var categoryNames = new List<string>();
            
            // With InstancesByService set, categories are split into Send Port and Receive Port
            // variants, so four names are queried instead of two.
            if(_settings.InstancesByService)
            {
                categoryNames.Add("Suspended instance(s) (not resumable) - Send Port");
                categoryNames.Add("Suspended instance(s) (not resumable) - Receive Port");
                categoryNames.Add("Suspended instance(s) (resumable) - Send Port");
                categoryNames.Add("Suspended instance(s) (resumable) - Receive Port");
            }
            else
            {
                categoryNames.Add("Suspended instance(s) (not resumable)");
                categoryNames.Add("Suspended instance(s) (resumable)");
            }

            var dynamicValues = new List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action>();

            foreach (var categoryName in categoryNames)
            {
                // Resource and application are passed as null because, in the shown code, the
                // result depends only on the settings and the category name.
                dynamicValues.AddRange(GetDynamicValues(null, categoryName, null, _settings));
            }

            // Each category produces its own Action object, so Distinct removes only the entries
            // that the Action type's equality treats as equal.
            dynamicValues = dynamicValues.Distinct().ToList();

            return OkItems(dynamicValues);
        }

        public ApiCollection DynamicValues(string resourceName, string categoryName, string applicationName)
        {
            if (!IsAuthenticated())
                return Response_Unauthorized();

            // Normalizes the three route values before they are used, since they arrive
            // URL-encoded in the request path.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            return OkItems(GetDynamicValues(resourceName, categoryName, applicationName, _settings));
        }

        /// <summary>
        /// Gets the dynamic values.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="_settings">The Service Settings.</param>
        /// <returns>List{Action}.</returns>
        public static List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action> GetDynamicValues(string resourceName, string categoryName, string applicationName, ExtendedServiceSettings _settings)
        {
            // The three Field objects are shared by reference in the Fields list of the action
            // built below; they describe the parameters a client sends back when it invokes the
            // action.
            Field resourceNameField = new Field
            {
                Name = "resourceName",
                FieldType = FieldType.String,
                Description = "Name of the resource"
            };

            Field categoryNameField = new Field
            {
                Name = "categoryName",
                FieldType = FieldType.String,
                Description = "Name of the category"
            };

            Field applicationNameField = new Field
            {
                Name = "applicationName",
                FieldType = FieldType.String,
                Description = "Name of the application"
            };

            var actions = new List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action>();

            // Without the monitor agent database there is no source for counts, so an empty list
            // is returned and the client is offered no action.
            if (_settings.UseMonitorAgentDatabase)
            {
                // Returns a list of avalible Actions for a resource - if content is not handled by interface, it will not be visible to the User.
                // Required WITH Database 

                if (categoryName == "Suspended instance(s) (not resumable) - Send Port" || 
                    categoryName == "Suspended instance(s) (not resumable) - Receive Port" ||
                    categoryName == "Suspended instance(s) (not resumable)" || 
                    categoryName == "Suspended instance(s) (resumable) - Send Port" || 
                    categoryName == "Suspended instance(s) (resumable) - Receive Port" ||
                    categoryName == "Suspended instance(s) (resumable)")
                {
                    // Retrieves Suspended Instances count for selected resource.
                    actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
                    {
                        ActionId = Guid.Parse("2A4923CD-36D3-4AB1-9D30-7D8BFDE8D7CA"),
                        DisplayName = "Number of Suspended instances",
                        Name = "SuspendedInstancesCount",
                        Description = "Get the count of list of suspended messages for selected Resource",
                        Method = "GET",
                        Fields = new List<Field>(){resourceNameField, categoryNameField, applicationNameField}
                    });
                }
            }

            // Holds at most one action: the suspended-instance count for the six recognized
            // category names, or nothing for any other name, including null.
            return actions;
        }

        /// <summary>
        /// Resolves a <see cref="DynamicValueAction"/> into a <see cref="DynamicValueResponse"/>.
        /// </summary>
        /// <param name="dynamicValueActionJson"></param>
        /// <returns><see cref="DynamicValueResponse"/>.</returns>
        /// <remarks>Request format - <see cref="DynamicValueAction"/>.</remarks>
        /// <remarks>Response format - <see cref="DynamicValueResponse"/>.</remarks>
        public ApiCollection LoadDynamicValues(string dynamicValueActionJson)
        {
            // Authentication is checked before the body is deserialized, so unauthenticated
            // callers never reach the JSON parser.
            if (!IsAuthenticated())
                return Response_Unauthorized();

            // The request can carry resources, categories and applications, and each of them names
            // the action it wants resolved.
            var dynamicValues = JsonConvert.DeserializeObject<DynamicValueAction>(dynamicValueActionJson);

            // HTTP/400 - Bad request not handled explicitly.
            if (_settings.UseMonitorAgentDatabase == false)
                return Response_MonitorAgentDatabase_NotActivated();

            // Built before any request is grouped; its CanConnect property is checked later, only
            // when a count action was requested.
            var suspendedInstancesDataAccess = new SuspendedInstancesDataAccess(_settings.MonitorAgentConnectionString);
            
            // Group by Action
            var groupByActions = new Dictionary<string, List<ControlResource>>();

            // Resources
            if (dynamicValues.Resources != null)
            {
                // Resources already carry their category and application names, so they are added
                // to their action's group as they are.
                foreach (var resource in dynamicValues.Resources)
                {
                    if (!groupByActions.ContainsKey(resource.Action))
                    {
                        groupByActions.Add(resource.Action, new List<ControlResource>());
                    }

                    groupByActions[resource.Action].Add(resource);
                }
            }

            // Categories
            if (dynamicValues.Categories != null)
            {
                foreach (var category in dynamicValues.Categories)
                {
                    if (!groupByActions.ContainsKey(category.Action))
                    {
                        groupByActions.Add(category.Action, new List<ControlResource>());
                    }

                    // A category lists its resources without the category name, so each resource
                    // is copied with the enclosing category's name filled in; counts are later
                    // grouped by this value.
                    groupByActions[category.Action].AddRange(category.Resources.Select(r => new ControlResource()
                    {
                        ResourceId     = r.ResourceId,
                        ApplicationName = r.ApplicationName,
                        Name           = r.Name,
                        CategoryName   = category.Name,
                    }));
                }
            }

            // Applications
            if (dynamicValues.Applications != null)
            {
                foreach (var application in dynamicValues.Applications)
                {
                    if (!groupByActions.ContainsKey(application.Action))
                    {
                        groupByActions.Add(application.Action, new List<ControlResource>());
                    }

                    // The reverse applies here: the application's name is copied into each
                    // resource, while the category comes from the resource itself, because counts
                    // are matched by application.
                    groupByActions[application.Action].AddRange(application.Resources.Select(r => new ControlResource()
                    {
                        ResourceId     = r.ResourceId,
                        ApplicationName = application.Name,
                        Name           = r.Name,
                        CategoryName   = r.CategoryName
                    }));
                }
            }

            // Only the SuspendedInstancesCount group is resolved; resources grouped under any
            // other action name are ignored and get no value.
            List<ResourceResponse> resources = new List<ResourceResponse>();
            if (groupByActions.ContainsKey("SuspendedInstancesCount"))
            {
                // Grouping by category lets one database query serve every resource of a category
                // instead of one query per resource.
                var resourcesByCategoryName = groupByActions["SuspendedInstancesCount"].GroupBy(r => r.CategoryName);
                // Database Connection String did not timeout.
                if (suspendedInstancesDataAccess.CanConnect)
                {
                    // If CanConnect is false, this loop is skipped and the client still gets 200
                    // with an empty Resources list.
                    foreach (var resourceByCategoryName in resourcesByCategoryName)
                    {
                        // Suspended Instances, Resumable
                        if ((_settings.InstancesByService == false && resourceByCategoryName.Key.Equals("Suspended instance(s) (resumable)")) ||
                            (_settings.InstancesByService && (resourceByCategoryName.Key.Equals("Suspended instance(s) (resumable) - Send Port") || 
                                                              resourceByCategoryName.Key.Equals("Suspended instance(s) (resumable) - Receive Port") ||
                                                              resourceByCategoryName.Key.Equals("Suspended instance(s) (resumable) - Orchestration"))))
                        {
                            // Each matching category group runs its own GroupCountByApplication
                            // query, so a request spanning Send Port and Receive Port groups
                            // queries once per group.
                            List<GroupCountByApplication> resumable = suspendedInstancesDataAccess.GroupCountByApplication(BizTalkSuspendedInstanceStateGroupNames.Resumable, _settings.InstancesByService);
                            // Resources and count rows are matched by application name; for a
                            // resource in application Orders and a row with Application Orders and
                            // Count 3, one response with Value "3" is added.
                            foreach (var resource in resourceByCategoryName)
                            {
                                foreach (var item in resumable)
                                {
                                    // A resource whose application has no row gets no entry at all
                                    // rather than a zero, and a resource matching several rows
                                    // gets one entry per row.
                                    if (resource.ApplicationName == item.Application)
                                    {
                                        resources.Add(new ResourceResponse()
                                        {
                                            ResourceId = resource.ResourceId,
                                            Value = string.Format("{0}", item.Count)
                                        });
                                    }
                                }
                            }
                        }
                        // Suspended Instances, Not Resumable
                        else if ((_settings.InstancesByService == false && resourceByCategoryName.Key.Equals("Suspended instance(s) (not resumable)")) ||
                                 (_settings.InstancesByService && (resourceByCategoryName.Key.Equals("Suspended instance(s) (not resumable) - Send Port")  ||
                                                                   resourceByCategoryName.Key.Equals("Suspended instance(s) (not resumable) - Receive Port"))))
                        {
                            // Same matching as the resumable branch, but the count comes from the
                            // non-resumable state group.
                            List<GroupCountByApplication> nonResumable = suspendedInstancesDataAccess.GroupCountByApplication(BizTalkSuspendedInstanceStateGroupNames.NonResumable, _settings.InstancesByService);
                            foreach (var resource in resourceByCategoryName)
                            {
                                foreach (var item in nonResumable)
                                {
                                    if (resource.ApplicationName == item.Application)
                                    {
                                        resources.Add(new ResourceResponse()
                                        {
                                            ResourceId = resource.ResourceId,
                                            Value = string.Format("{0}", item.Count)
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Returns whatever counts were gathered; an empty list also covers requests that asked
            // for no count action at all.
            return OkSingle(new DynamicValueResponse()
            {
                Resources = resources
            });
        }

        /// <summary>
        /// Gets all avalible Metrics.
        /// </summary>
        /// <returns>One or many Metrics.</returns>
        /// <remarks><para><b>HTTP Resource</b> - <c>/Metrics</c>.</para>
        /// <para><b>HTTP Method</b> - <c>POST</c>.</para>
        /// <para><b>HTTP Return Codes</b> - <c>200, 401, 403, 500</c>.</para>
        /// <para><b>Request format</b> - <c>List[Action]</c>.</para>
        /// <para><b>Response format</b> - <c>List[Actions]</c>.</para>
        /// </remarks>
        public ApiCollection Metrics(string filter = "")
        {
            // Callers pass a category name as the filter to learn which chart actions that
            // category supports.
            if (!IsAuthenticated())
                return Response_Unauthorized();

            // Makes sure the shared metrics source exists before chart actions are advertised, so
            // a client that follows up with Metrics_Graph or Graph finds it ready.
            EnsureMetricsManagerInitialized();

            // Returns a list of available actions supported for hosted resource.
            return OkItems(GetMetrics(filter));
        }

        /// <summary>
        /// Get a <see cref="Action"/> list with all supported Metrics Actions.
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private static List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action> GetMetrics(string filter = "")
        {
            // With the default empty filter, or any category not tested below, the list stays
            // empty.
            List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action> actions = new List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action>();

            // All three actions share these fields, so the client always sends back resource,
            // category and application names to Metrics_Graph.
            Field resourceNameField = new Field
            {
                Name = "resourceName",
                FieldType = FieldType.String,
                Description = "Name of the resource"
            };

            Field categoryNameField = new Field
            {
                Name = "categoryName",
                FieldType = FieldType.String,
                Description = "Name of the category"
            };

            Field applicationNameField = new Field
            {
                Name = "applicationName",
                FieldType = FieldType.String,
                Description = "Name of the application"
            };

            // Every branch adds an action named Metrics_Graph, matching the endpoint below, and
            // they differ only in ActionId and display text.
            if (filter.Compare("Host Instance", true))
            {
                // Returns a list of avalible Actions for a Host Instance.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
                {
                    ActionId = Guid.Parse("2B4E9D56-1973-487B-92D2-E25D2658CD58"),
                    Name = "Metrics_Graph",
                    DisplayName = "Throttling chart",
                    Description = "Shows a chart of throttling info",
                    Method = "GET",
                    Fields = new List<Field>(){resourceNameField, categoryNameField, applicationNameField}
                });
            }
            else if (filter.Compare("Health Check", true))
            {
                // The Health Check action uses the same fields and endpoint as the Host Instance
                // one; Metrics_Graph tells the two apart by category name.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
                {
                    ActionId = Guid.Parse("2B4E9D56-0920-487B-92D2-E25D2658CD58"),
                    Name = "Metrics_Graph",
                    DisplayName = "Metrics chart",
                    Description = "Shows a chart of metrics info",
                    Method = "GET",
                    Fields = new List<Field>(){resourceNameField, categoryNameField, applicationNameField}
                });
            }
            else if (filter.Compare("Suspended instance(s) (resumable)", true))
            {
                // The category string must match the one Metrics_Graph and Graph test for,
                // otherwise the advertised action would lead to a bad request.
                actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
                {
                    // Shows Graph for Suspended instance(s) (resumable)
                    ActionId = Guid.Parse("358F787F-4F79-4960-BA53-C1E3D994574A"),
                    Name = "Metrics_Graph",
                    DisplayName = "Metrics chart",
                    Description = "Shows a chart of metrics info",
                    Method = "GET",
                    Fields = new List<Field>(){resourceNameField, categoryNameField, applicationNameField}
                });
            }

            // Holds zero or one action, depending on which category the filter named.
            return actions;
        }

        /// <summary>
        /// Gets the Metrics in <b>JSON</b> format.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <returns>Json</returns>
        public ApiCollection Metrics_Graph(string resourceName, string categoryName, string applicationName)
        {
            // Decodes the route values first, so the category comparisons below see plain text.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            try
            {
                // Initialization happens inside the try, so a failure there is logged and returned
                // as a 500 rather than escaping.
                EnsureMetricsManagerInitialized();
                var collection = new Collection { Items = new List<Item>() };

                // For a host instance, the layout holds two charts, delivery and publishing
                // throttling, keyed by host name.
                if (categoryName.Compare("Host Instance", true))
                {
                    var hostName = string.Empty;
                    if (resourceName != null)
                    {
                        // The resource name is expected as host@server;
                        // "BizTalkServerApplication@SRV01" gives a host name of
                        // "BizTalkServerApplication".
                        var nameSplited = resourceName.Split(new[] {'@'});
                        // A name without '@' leaves the host name empty, and the charts are still
                        // built with that empty name.
                        if (nameSplited != null && nameSplited.Length > 1)
                        {
                            hostName = nameSplited[0];
                        }
                    }

                    var data = new List<object>();

                    collection.Items.Add(GetChartItem("Message delivery throttling state", hostName));
                    collection.Items.Add(GetChartItem("Message publishing throttling state", hostName));

                    // The template data list carries a single null entry; the Health Check and
                    // resumable branches build their templates the same way.
                    data.Add(null);
                    
                    collection.Template = new Template { data = data };
                    
                    return OkCollection(collection);
                }
                // A Health Check resource name picks which chart set is built; an unrecognized
                // name returns 200 with no items and no template.
                if (categoryName.Compare("Health Check", true))
                {
                    if (resourceName.Equals("Throttling"))
                    {
                        PopulateHealthCheckCollection(collection, "Throttling");
                    }
                    else if (resourceName.Equals("Suspended instances"))
                    {
                        PopulateHealthCheckCollection(collection, "Suspended instances");
                    }
                    else if (resourceName.Equals("Spool count"))
                    {
                        PopulateHealthCheckCollection(collection, "Spool count");
                    }
                    else if (resourceName.Equals("Tracking Data count"))
                    {
                        PopulateHealthCheckCollection(collection, "Tracking Data count");
                    }

                    return OkCollection(collection);
                }
                // Two charts are built for the given application: the overall resumable count and
                // a per-service breakdown.
                if (categoryName.Compare("Suspended instance(s) (resumable)", true))
                {
                    var data = new List<object>();

                    collection.Items.Add(GetInstancesChartItem("Suspended instance(s) (resumable)", applicationName));
                    collection.Items.Add(GetInstancesChartItem("Suspended instance(s) (resumable) - per service", applicationName));

                    data.Add(null);
                    
                    collection.Template = new Template { data = data };
                    
                    return OkCollection(collection);
                }

                // Any other category ends here as a 400 that names the rejected category.
                var result = new ExecutedActionMessage { Message = $"The category '{categoryName}' is not supported.", StatusOk = false };

                return OkBadRequest(result.Message);
            }
            catch (Exception ex)
            {
                // LogFailure records the exception, and the message it returns becomes the 500
                // response text.
                var result = new ExecutedActionMessage { Message = LogFailure($"Failed to show metrics for '{resourceName}'", ex), StatusOk = false };

                return Error500(result.Message);
            }
        }


        /// <summary>
        /// Populates the health check collection.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="resourceName">Name of the resource.</param>
        private static void PopulateHealthCheckCollection(Collection collection, string resourceName)
        {
            // Appends charts to the caller's collection instead of building a new one, then sets
            // its template.
            var data = new List<object>();

            switch (resourceName)
            {
                case "Throttling":
                    collection.Items.Add(GetThrottlingChart("Throttling"));
                    break;
                case "Suspended instances":
                    // Suspended instances get two charts, one for active and one for aggregated
                    // counts.
                    collection.Items.Add(GetSuspendedInstancesChart("Active"));
                    collection.Items.Add(GetSuspendedInstancesChart("Aggregated"));
                    break;
                case "Spool count":
                    collection.Items.Add(GetSpoolChart("Spool count"));
                    break;
                case "Tracking Data count":
                    collection.Items.Add(GetTrackingDataChart("Tracking Data count"));
                    break;
            }

            // The template is set even when the switch matched nothing, so the collection always
            // leaves with a template.
            data.Add(null);
            
            collection.Template = new Template { data = data };
        }

        #region Internal functions for Metrics_Graph implementation

        /// <summary>
        /// These wrappers only forward to MetricsUiBuilder, which keeps chart layout construction
        /// out of the endpoint code.
        /// </summary>
        private static Item GetInstancesChartItem(string name, string applicationName)
        {
            return MetricsUiBuilder.BuildInstancesChartItem(name, applicationName);
        }

        /// <summary>
        /// The chart name passed here is the option name that Graph later switches on in
        /// HandleGraphHostInstance, so the two strings must stay identical.
        /// </summary>
        private static Item GetChartItem(string name, string hostInstanceName)
        {
            return MetricsUiBuilder.BuildHostInstanceChartItem(name, hostInstanceName);
        }

        private static Item GetThrottlingChart(string name)
        {
            return MetricsUiBuilder.BuildThrottlingChartItem(name);
        }

        private static Item GetSpoolChart(string name)
        {
            return MetricsUiBuilder.BuildSpoolChartItem(name);
        }

        private static Item GetTrackingDataChart(string name)
        {
            return MetricsUiBuilder.BuildTrackingDataChartItem(name);
        }

        private static Item GetSuspendedInstancesChart(string name)
        {
            return MetricsUiBuilder.BuildSuspendedInstancesChartItem(name);
        }

        /* EXAMPLE of POST DATA from Client for 30 seconds
        {
            "options": {
                "name": "Instance States",
                "title": "Instance States",
                "xaxis": "Time",
                "yaxis": "Instance States (Messages)",
                "timeScale": {
                    "fromTimestamp": 1511782011700,
                    "toTimestamp": 1511782041700
                }
            }
        }
        */
        /// <summary>
        /// Gets the History data and converts it to a JSON vizualization.
        /// </summary>
        /// <param name="graphActionJson">The graph action gson.</param>
        /// <returns>Json.</returns>
        public ApiCollection Graph(string graphActionJson)
        {
            // In the example body above, toTimestamp minus fromTimestamp is 1511782041700 -
            // 1511782011700 = 30000, so the timestamps are milliseconds and the window is 30
            // seconds.
            if (!IsAuthenticated())
                return Response_Unauthorized();

            // The deserialized action carries the chart options and the resources to plot;
            // GetTimeScale turns its options into the response options.
            var action = JsonConvert.DeserializeObject<GraphAction>(graphActionJson);
            var response = new GraphLineResponse { Options = GetTimeScale(action) };

            // The handlers append to Labels and Datasets without null checks, so both lists must
            // exist before the loop.
            if (response.Labels == null)
            {
                response.Labels = new List<double>();
            }

            if (response.Datasets == null)
            {
                response.Datasets = new List<IGraphDataSetLine>();
            }

            // The handlers read the source manager's metrics, so it must be initialized before the
            // first resource is handled.
            EnsureMetricsManagerInitialized();
            foreach (var resource in action.Resources)
            {
                // Each resource adds its data to the same response, so several host instances
                // produce several datasets that share one label axis.
                if (resource.CategoryName.Compare("Host Instance"))
                {
                    HandleGraphHostInstance(action, response, resource.Name);
                }
                else if (resource.CategoryName.Compare("Health Check"))
                {
                    // A non-null result from the Health Check handler ends the request at once,
                    // and later resources in the list are not processed.
                    var result = HandleGraphHealthCheck(action, response, resource.Name);
                    if (result != null)
                        return result;
                }
                else if (resource.CategoryName.Compare("Suspended instance(s) (resumable)", true))
                {
                    HandleGraphSuspendedResumable(action, response, resource.ApplicationName);
                }
            }

            // Resources in categories not tested above add nothing, and the response then holds
            // only the options and empty lists.
            return OkSingle(response);
        }

        /// <summary>
        /// Handles the graph host instance.
        /// </summary>
        /// <param name="graphAction">The graph action.</param>
        /// <param name="response">The response.</param>
        /// <param name="resourceName">Name of the resource.</param>
        private void HandleGraphHostInstance(GraphAction graphAction, GraphLineResponse response, string resourceName)
        {
            // The performance counter metrics belong to the shared source manager; if they are not
            // available yet, no dataset is added for this resource.
            var metrics = _sourceManager._performanceCountersMetrics;

            if (metrics == null)
                return;

            // Polls every 50 ms until the metrics stop updating, so the read below doesn't catch a
            // refresh halfway through.
            while (metrics.IsUpdating)
            {
                Thread.Sleep(50);
            }

            response.Name = "Throttling";

            List<IStatistic> metricsData = null;

            // The same lock guards the metrics while they are read, so the throttling dictionaries
            // can't change between the key check and the lookup.
            lock(_sourceManager.PerformanceCountersLock)
            {
                if (metrics.ThrottlingMetrics.ContainsKey(resourceName))
                {
                    // When GetMetricsData finds nothing for the requested range, the last stored
                    // history for the same host is used instead.
                    metricsData = GetMetricsData(graphAction, metrics.ThrottlingMetrics[resourceName]);

                    if (metricsData == null)
                    {
                        metricsData = metrics.ThrottlingLastHistory[resourceName].GetData();
                    }
                }
            }

            // No Metrics Data was available
            if (metricsData == null)
                return;

            // Labels are filled only while empty, so the first resource with data sets the time
            // axis and later resources reuse it.
            if ((response.Labels?.Count ?? 0) == 0)
            {
                foreach (var item in metricsData)
                {
                    // Each statistic becomes one x-axis point as a Unix time value, in the same
                    // order as the data points.
                    response.Labels.Add(GetUnixTime(item));
                }
            }

            LineDoubleDataSet dataSet = null;
            // The chart name chosen in Metrics_Graph arrives here as the option name and selects
            // which throttling state is plotted.
            switch (graphAction.Options.Name)
            {
                case "Message delivery throttling state":
                    dataSet = metricsData.ConvertMessageDeliveryThrottlingStateToLineIntDataSet(resourceName);
                    dataSet.SetColor(Gallerel.Libraries.Models.Generic.Metrics.Colors.GallerelColor.Turquoise);

                    break;
                case "Message publishing throttling state":
                    dataSet = metricsData.ConvertMessagePublishingThrottlingStateToLineIntDataSet(resourceName);
                    dataSet.SetColor(Gallerel.Libraries.Models.Generic.Metrics.Colors.GallerelColor.Turquoise);

                    break;
                default:
                    // Graph has no try/catch around this call, so an unhandled option name escapes
                    // the endpoint as an exception.
                    throw new NotImplementedException($"Option '{graphAction.Options.Name}' is not handled");
            }

            // Both handled cases set a dataset, so this check matters only if a converter returns
            // null.
            if (dataSet != null)
                response.Datasets.Add(dataSet);
        }
     #endregion

        #endregion
    }
}
