/*
 * Serves the BizTalk monitoring agent's dynamic-value and metrics-chart endpoints as part of the
 * partial ServiceApi class. Most public entry points first check IsAuthenticated, then return
 * their result through small helpers that wrap data in an ETag-tagged ApiCollection. On the
 * dynamic-value side, AllDynamicValues and DynamicValues describe the SuspendedInstancesCount
 * action through GetDynamicValues. LoadDynamicValues deserializes a request, gathers its resources
 * by action name and fills per-application counts read through SuspendedInstancesDataAccess. On
 * the metrics side, Metrics lists chart actions for a category filter, Metrics_Graph builds chart
 * layout items through MetricsUiBuilder, and Graph fills a GraphLineResponse with datasets for
 * each requested resource. HandleGraphHostInstance reads performance counters that _sourceManager
 * shares, under its PerformanceCountersLock.
 */
using Microsoft.BizTalk.Operations;

using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.DynamicValues.Control;
using Gallerel.Libraries.Models.Generic.DynamicValues.Response;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using Gallerel.Libraries.Models.Generic.Metrics.Response;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Helpers;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.BizTalk.Contracts;
using Gallerel.MonitoringAgent.BizTalk.DAL.Metrics;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;

using ControlResource = Gallerel.Libraries.Models.Generic.DynamicValues.Control.ControlResource;

namespace Gallerel.MonitoringAgent.BizTalk;

/// <summary>
/// Class ServiceApi.
/// </summary>
/// <seealso cref="ServiceApiBase" />
/// <seealso cref="IBizTalkContract" />
public partial class ServiceApi : ServiceApiBase, IBizTalkContract
{
    #region Init

    /// <summary>
    ///
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="items"></param>
    /// <returns></returns>
    protected ApiCollection OkItems<T>(IEnumerable<T> items)
    {
        // Turns the items into a list before handing them to CreateCollection_MultipleOk, so any
        // deferred query runs at this point; the resulting collection then goes out through
        // Response_Ok_WithEtag.
        return Response_Ok_WithEtag(CreateCollection_MultipleOk(items.ToList()));
    }
    
    /// <summary>
    ///
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="item"></param>
    /// <returns></returns>
    protected ApiCollection OkSingle<T>(T item)
    {
        // Wraps one object as a single-item collection and returns it through the same ETag-tagged
        // OK path that OkItems uses.
        return Response_Ok_WithEtag(CreateCollection_SingleOk(item));
    }
    
    /// <summary>
    ///
    /// </summary>
    /// <param name="collection"></param>
    /// <returns></returns>
    protected ApiCollection OkCollection(Collection collection)
    {
        // Sends an already built Collection, such as the chart layouts from Metrics_Graph,
        // straight to the ETag-tagged OK response without wrapping it again.
        return Response_Ok_WithEtag(collection);
    }

    /// <summary>
    /// Builds a 500 response with code "500", title "Exception" and the given text; Metrics_Graph
    /// uses it for exceptions it catches.
    /// </summary>
    protected ApiCollection Error500(string message)
    {
        return Response_InternalServerError("500", "Exception", message);
    }

    /// <summary>
    /// Returns a 400 response, not an OK one, with code "400" and title "Bad Category";
    /// Metrics_Graph uses it for category names it does not handle.
    /// </summary>
    protected ApiCollection OkBadRequest(string message)
    {
        return Response_BadRequest("400", "Bad Category", message);
    }

    /// <summary>
    /// Plain text goes out as a single-item collection through OkSingle.
    /// </summary>
    protected ApiCollection OkText(string text)
    {
        return OkSingle(text);
    }
    #endregion Init

    #region Get Template
    private static Template GetTemplate(string name)
    {
        // Builds the manifest resource name from a fixed namespace prefix and the given name and
        // looks it up in the assembly that contains ServiceApi; for example, "Chart" becomes
        // "Gallerel.MonitoringAgent.BizTalk.Templates.Chart.html".
        return EmbeddedResources.GetTemplate($"Gallerel.MonitoringAgent.BizTalk.Templates.{name}.html", Assembly.GetAssembly(typeof(ServiceApi)));
    }

    /// <summary>
    /// Gets the template.
    /// </summary>
    /// <param name="names">List of names.</param>
    /// <returns>Template.</returns>
    private static Template GetTemplates(List<string> names)
    {
        // Maps each name to the same manifest resource pattern as GetTemplate and passes the
        // array, in input order, to EmbeddedResources.GetTemplates, which returns one Template for
        // the whole set.
        return EmbeddedResources.GetTemplates([.. names.Select(n => $"Gallerel.MonitoringAgent.BizTalk.Templates.{n}.html")], Assembly.GetAssembly(typeof(ServiceApi)));
    }
    #endregion Get Template
    #region Dynamic Values
    /// <summary>
    /// Returns dynamic values for resources.
    /// </summary>
    /// <returns>ApiCollection.</returns>
    public ApiCollection AllDynamicValues()
    {
        // Unauthenticated callers get the Unauthorized response before any setting is read.
        if (!IsAuthenticated())
        {
            return Response_Unauthorized();
        }

        // The category list depends on InstancesByService: per-service mode uses four names split
        // into Send Port and Receive Port, while the other mode uses two aggregate names. These
        // strings must match the names GetDynamicValues compares against, character for character.
        List<string> categories = new();

        if (_settings.InstancesByService)
        {
            categories.Add("Suspended instance(s) (not resumable) - Send Port");
            categories.Add("Suspended instance(s) (not resumable) - Receive Port");

            categories.Add("Suspended instance(s) (resumable) - Send Port");
            categories.Add("Suspended instance(s) (resumable) - Receive Port");
        }
        else
        {
            categories.Add("Suspended instance(s) (not resumable)");
            categories.Add("Suspended instance(s) (resumable)");
        }

        List<Libraries.Models.Generic.Mustache.Actions.Action> actions = [];

        foreach (string category in categories)
        {
            // Passes null for the resource and application names because GetDynamicValues selects
            // actions by category alone; each matching category adds a newly built
            // SuspendedInstancesCount action.
            actions.AddRange(GetDynamicValues(null, category, null, _settings));
        }

        // Distinct keeps only entries that differ under Action's equality; with four categories in
        // per-service mode, up to four entries reach this step.
        actions = actions.Distinct().ToList();

        return OkItems(actions);
    }

    /// <summary>
    /// Returns dynamic values for resources.
    /// </summary>
    /// <param name="resourceName">Name of the resource.</param>
    /// <param name="categoryName">Name of the category.</param>
    /// <param name="applicationName">Name of the application.</param>
    /// <returns>ApiCollection.</returns>
    public ApiCollection DynamicValues(string resourceName, string categoryName, string applicationName)
    {
        if (!IsAuthenticated())
        {
            return Response_Unauthorized();
        }

        // The three names are passed by ref, so StandardUrlEncoded replaces them in place and
        // GetDynamicValues sees the processed values.
        StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

        List<Libraries.Models.Generic.Mustache.Actions.Action> actions = GetDynamicValues(resourceName, categoryName, applicationName, _settings);

        return OkItems(actions);
    }

    /// <summary>
    /// Returns the list of actions the ServiceApi supports.
    /// </summary>
    /// <param name="resourceName">Name of the resource.</param>
    /// <param name="categoryName">Name of the category.</param>
    /// <param name="applicationName">Name of the application.</param>
    /// <param name="_settings">@c ExtendedServiceSettings with values from the configuration file</param>
    /// <returns>List&lt;Action&gt;.</returns>
    public static List<Libraries.Models.Generic.Mustache.Actions.Action> GetDynamicValues(string resourceName, string categoryName, string applicationName, ExtendedServiceSettings _settings)
    {
        // Resource parameter
        var resourceParameter = new Libraries.Models.Generic.Mustache.Fields.Field
        {
            Name = "resourceName",
            FieldType = Libraries.Models.Generic.Mustache.Fields.FieldType.String,
            Description = "Name of the resource"
        };

        // Category parameter
        var categoryParameter = new Libraries.Models.Generic.Mustache.Fields.Field
        {
            Name = "categoryName",
            FieldType = Libraries.Models.Generic.Mustache.Fields.FieldType.String,
            Description = "Name of the category"
        };

        // Application parameter
        var applicationParameter = new Libraries.Models.Generic.Mustache.Fields.Field
        {
            Name = "applicationName",
            FieldType = Libraries.Models.Generic.Mustache.Fields.FieldType.String,
            Description = "Name of the application"
        };

        // The list starts empty, so when the database is off or the category is not a
        // suspended-instance category, the caller gets an empty list rather than null.
        List<Libraries.Models.Generic.Mustache.Actions.Action> dynamicValueActions = [];

        // The count action needs the monitor-agent database, so it is offered only when
        // UseMonitorAgentDatabase is set; resourceName and applicationName play no part in the
        // choice.
        if (_settings.UseMonitorAgentDatabase)
        {
            // Number of suspended instances
            if (categoryName == "Suspended instance(s) (not resumable) - Send Port" ||
                categoryName == "Suspended instance(s) (not resumable) - Receive Port" ||
                categoryName == "Suspended instance(s) (not resumable)" ||
                categoryName == "Suspended instance(s) (resumable) - Send Port" ||
                categoryName == "Suspended instance(s) (resumable) - Receive Port" ||
                categoryName == "Suspended instance(s) (resumable)")
            {
                // ActionId is a fixed GUID, so each call produces an action with the same id; the
                // Name "SuspendedInstancesCount" is the key that LoadDynamicValues later looks up.
                dynamicValueActions.Add(new Libraries.Models.Generic.Mustache.Actions.Action
                {
                    ActionId = Guid.Parse("2A4923CD-36D3-4AB1-9D30-7D8BFDE8D7CA"),
                    DisplayName = "Number of Suspended instances",
                    Name = "SuspendedInstancesCount",
                    Description = "Get the count of list of suspended messages for selected Resource",
                    Method = "GET",
                    Fields = [resourceParameter, categoryParameter, applicationParameter]
                });
            }
        }

        return dynamicValueActions;
    }

    /// <summary>
    /// Loads dynamic values for resources.
    /// </summary>
    /// <param name="dynamicValueActionJson">The dynamic value action json.</param>
    /// <returns>ApiCollection.</returns>
    public ApiCollection LoadDynamicValues(string dynamicValueActionJson)
    {
        if (!IsAuthenticated())
        {
            return Response_Unauthorized();
        }

        // Deserialization runs before the database check, so malformed JSON throws here even when
        // the database is switched off.
        DynamicValueAction dynamicValueActionData = JsonConvert.DeserializeObject<DynamicValueAction>(dynamicValueActionJson);

        if (!_settings.UseMonitorAgentDatabase)
        {
            return Response_MonitorAgentDatabase_NotActivated();
        }

        // The data access object is built from the configured connection string; whether the
        // database is reachable is checked only later, through CanConnect.
        SuspendedInstancesDataAccess sqlAccess = new(_settings.MonitorAgentConnectionString);

        // Maps each action name to the resources to evaluate for it. Entries from the three
        // request sections (resources, categories and applications) are merged here, so one action
        // name can collect resources from all of them.
        var resourcesByAction = new Dictionary<string, List<ControlResource>>();

        if (dynamicValueActionData.Resources != null)
        {
            // Resources listed directly are stored as given, keeping their own category and
            // application names.
            foreach (ControlResource resource in dynamicValueActionData.Resources)
            {
                if (!resourcesByAction.ContainsKey(resource.Action))
                {
                    resourcesByAction.Add(resource.Action, []);
                }

                resourcesByAction[resource.Action].Add(resource);
            }
        }

        if (dynamicValueActionData.Categories != null)
        {
            foreach (ControlCategory category in dynamicValueActionData.Categories)
            {
                if (!resourcesByAction.ContainsKey(category.Action))
                {
                    resourcesByAction.Add(category.Action, []);
                }

                // Each nested resource of a category is copied into a new ControlResource whose
                // CategoryName is the enclosing category's name, so the grouping by category below
                // can place it; the category's Action decides the key.
                resourcesByAction[category.Action].AddRange(category.Resources.Select(r => new ControlResource
                {
                    ResourceId = r.ResourceId,
                    ApplicationName = r.ApplicationName,
                    Name = r.Name,
                    CategoryName = category.Name,
                }));
            }
        }

        if (dynamicValueActionData.Applications != null)
        {
            foreach (var application in dynamicValueActionData.Applications)
            {
                if (!resourcesByAction.ContainsKey(application.Action))
                {
                    resourcesByAction.Add(application.Action, []);
                }

                // Application entries copy the enclosing application's name onto each resource but
                // keep that resource's own CategoryName; for example, application "Orders" with a
                // resource in "Suspended instance(s) (resumable)" yields an entry with
                // ApplicationName "Orders" in that category's group.
                resourcesByAction[application.Action].AddRange(application.Resources.Select(r => new ControlResource
                {
                    ResourceId = r.ResourceId,
                    ApplicationName = application.Name,
                    Name = r.Name,
                    CategoryName = r.CategoryName,
                }));
            }
        }

        List<ResourceResponse> resourceResponses = [];

        // Only the SuspendedInstancesCount key is evaluated; resources gathered under any other
        // action name get no response entry.
        if (resourcesByAction.ContainsKey("SuspendedInstancesCount"))
        {
            // Grouping by CategoryName lets each category's group be answered from one database
            // query.
            var resourcesByCategory = resourcesByAction["SuspendedInstancesCount"].GroupBy(r => r.CategoryName);

            // When CanConnect is false, no counts are produced and the caller receives an OK
            // response with an empty resource list rather than an error.
            if (sqlAccess.CanConnect)
            {
                foreach (var group in resourcesByCategory)
                {
                    // The accepted names depend on the mode: the aggregate name when
                    // InstancesByService is off, the per-service names when it is on. Because &&
                    // binds tighter than ||, each side is a complete mode-plus-name test. A group
                    // that fits neither branch adds nothing.
                    if (!_settings.InstancesByService && group.Key.Equals("Suspended instance(s) (resumable)")
                        || _settings.InstancesByService && (group.Key.Equals("Suspended instance(s) (resumable) - Send Port")
                        || group.Key.Equals("Suspended instance(s) (resumable) - Receive Port")
                        || group.Key.Equals("Suspended instance(s) (resumable) - Orchestration")))
                    {
                        // The resumable branch queries with the argument 4 and passes the current
                        // InstancesByService flag; the result holds one count per application row.
                        List<Models.Database.GroupCountByApplication> counts = sqlAccess.GroupCountByApplication(4, _settings.InstancesByService);

                        // Each requested resource is checked against every returned row by exact
                        // application name. A resource with no matching row gets no entry, and
                        // each further matching row adds another entry with the same ResourceId.
                        foreach (ControlResource resource in group)
                        {
                            foreach (Models.Database.GroupCountByApplication count in counts)
                            {
                                if (resource.ApplicationName == count.Application)
                                {
                                    // The count is sent as text; for example, a count of 7 becomes
                                    // "7".
                                    resourceResponses.Add(new ResourceResponse
                                    {
                                        ResourceId = resource.ResourceId,
                                        Value = string.Format("{0}", count.Count)
                                    });
                                }
                            }
                        }
                    }
                    else if (!_settings.InstancesByService && group.Key.Equals("Suspended instance(s) (not resumable)")
                        || _settings.InstancesByService && (group.Key.Equals("Suspended instance(s) (not resumable) - Send Port")
                        || group.Key.Equals("Suspended instance(s) (not resumable) - Receive Port")))
                    {
                        // Same matching as the resumable branch, but the query argument is 32.
                        List<Models.Database.GroupCountByApplication> counts = sqlAccess.GroupCountByApplication(32, _settings.InstancesByService);

                        foreach (ControlResource resource in group)
                        {
                            foreach (Models.Database.GroupCountByApplication count in counts)
                            {
                                if (resource.ApplicationName == count.Application)
                                {
                                    resourceResponses.Add(new ResourceResponse
                                    {
                                        ResourceId = resource.ResourceId,
                                        Value = string.Format("{0}", count.Count)
                                    });
                                }
                            }
                        }
                    }
                }
            }
        }

        // All matches from every group are returned together as one DynamicValueResponse in a
        // single-item collection.
        var dynamicValueResponse = new DynamicValueResponse
        {
            Resources = resourceResponses
        };

        return OkSingle(dynamicValueResponse);
    }

    /// <summary>
    /// Builds a ResourceResponse that carries only the given resource id; its Value stays unset.
    /// </summary>
    private ResourceResponse GetSuspendedInstancesCountResponse(int resourceId, string resourceName, string categoryName, string applicationName)
    {
        var response = new ResourceResponse
        {
            ResourceId = resourceId
        };

        return response;
    }
    #endregion Dynamic Values
    #region Metrics
    /// <summary>
    /// Returns the list of metrics and actions the ServiceApi supports.
    /// </summary>
    /// <param name="filter">A string containing the filter would be used, "Host Instance", "Health Check" or "Suspended instance(s) (resumable)".</param>
    /// <returns>ApiCollection.</returns>
    public ApiCollection Metrics(string filter = "")
    {
        if (!IsAuthenticated())
        {
            return Response_Unauthorized();
        }

        // Sets up the metrics manager before the action list is built, as Metrics_Graph and Graph
        // also do before their work.
        EnsureMetricsManagerInitialized();

        List<Libraries.Models.Generic.Mustache.Actions.Action> apiActions = GetMetrics(filter);

        return OkItems(apiActions);
    }

    /// <summary>
    /// Each recognised filter adds one action named Metrics_Graph with its own fixed ActionId, so
    /// the client is sent to Metrics_Graph in every case and the category tells the cases apart. A
    /// filter that matches none of the three names yields an empty list.
    /// </summary>
    private static List<Libraries.Models.Generic.Mustache.Actions.Action> GetMetrics(string filter = "")
    {
        List<Libraries.Models.Generic.Mustache.Actions.Action> actions = [];

        // The three fields are shared by every action built here and describe the query parameters
        // Metrics_Graph accepts.
        var resourceNameParameter = new Libraries.Models.Generic.Mustache.Fields.Field
        {
            Name = "resourceName",
            FieldType = Libraries.Models.Generic.Mustache.Fields.FieldType.String,
            Description = "Name of the resource"
        };

        var categoryNameParameter = new Libraries.Models.Generic.Mustache.Fields.Field
        {
            Name = "categoryName",
            FieldType = Libraries.Models.Generic.Mustache.Fields.FieldType.String,
            Description = "Name of the category"
        };

        var applicationNameParameter = new Libraries.Models.Generic.Mustache.Fields.Field
        {
            Name = "applicationName",
            FieldType = Libraries.Models.Generic.Mustache.Fields.FieldType.String,
            Description = "Name of the application"
        };

        // The three checks are independent if statements, so each comparison that Strings.Compare
        // reports as a match adds its own action.
        if (Libraries.Common.Generic.Strings.Compare(filter, "Host Instance", true))
        {
            actions.Add(new Libraries.Models.Generic.Mustache.Actions.Action
            {
                ActionId = Guid.Parse("2B4E9D56-1973-487B-92D2-E25D2658CD58"),
                Name = "Metrics_Graph",
                DisplayName = "Throttling chart",
                Description = "Shows a chart of throttling info",
                Method = "GET",
                Fields = [resourceNameParameter, categoryNameParameter, applicationNameParameter]
            });
        }

        if (Libraries.Common.Generic.Strings.Compare(filter, "Health Check", true))
        {
            actions.Add(new Libraries.Models.Generic.Mustache.Actions.Action
            {
                ActionId = Guid.Parse("2B4E9D56-0920-487B-92D2-E25D2658CD58"),
                Name = "Metrics_Graph",
                DisplayName = "Metrics chart",
                Description = "Shows a chart of metrics info",
                Method = "GET",
                Fields = [resourceNameParameter, categoryNameParameter, applicationNameParameter]
            });
        }

        if (Libraries.Common.Generic.Strings.Compare(filter, "Suspended instance(s) (resumable)", true))
        {
            actions.Add(new Libraries.Models.Generic.Mustache.Actions.Action
            {
                ActionId = Guid.Parse("358F787F-4F79-4960-BA53-C1E3D994574A"),
                Name = "Metrics_Graph",
                DisplayName = "Metrics chart",
                Description = "Shows a chart of metrics info",
                Method = "GET",
                Fields = [resourceNameParameter, categoryNameParameter, applicationNameParameter]
            });
        }

        return actions;
    }
    #endregion Metrics

    #region Graph
    /// <summary>
    /// Gets the chart layout for the specified resource.
    /// </summary>
    /// <param name="resourceName">Name of the HostInstance.</param>
    /// <param name="categoryName">Name of the category.</param>
    /// <param name="applicationName">Name of the application.</param>
    /// <returns>ApiCollection.</returns>
    public ApiCollection Metrics_Graph(string resourceName, string categoryName, string applicationName)
    {
        StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

        try
        {
            EnsureMetricsManagerInitialized();

            // Host Instance charts are keyed by the host instance name that is taken out of the
            // resource name.
            if (Libraries.Common.Generic.Strings.Compare(categoryName, "Host Instance", true))
            {
                Collection hostInstanceCollection = new()
                {
                    Items = []
                };

                var hostInstanceName = string.Empty;

                if (resourceName != null)
                {
                    // Only the part before the first '@' is used; for example,
                    // "BizTalkServerApplication@SERVER01" gives "BizTalkServerApplication". A name
                    // without '@' leaves hostInstanceName empty.
                    var array = resourceName.Split('@');

                    if (array != null && array.Length > 1)
                    {
                        hostInstanceName = array[0];
                    }
                }

                // The template data holds a single null entry, while the chart layouts themselves
                // travel as the collection's items.
                var data = new List<object>();

                // One chart per throttling state; these two names are the option names that
                // HandleGraphHostInstance later switches on to choose the dataset.
                hostInstanceCollection.Items.Add(GetChartItem("Message delivery throttling state", hostInstanceName));
                hostInstanceCollection.Items.Add(GetChartItem("Message publishing throttling state", hostInstanceName));

                data.Add(null);

                hostInstanceCollection.Template = new Template
                {
                    data = data
                };

                return OkCollection(hostInstanceCollection);
            }

            if (Libraries.Common.Generic.Strings.Compare(categoryName, "Health Check", true))
            {
                Collection collection = new()
                {
                    Items = []
                };

                // Resource names are compared exactly and case-sensitively; a name that matches
                // none of the four returns an OK collection with no items and no template.
                if (resourceName.Equals("Throttling"))
                {
                    PopulateHealthCheckCollection(collection, "Throttling");
                }

                if (resourceName.Equals("Suspended instances"))
                {
                    PopulateHealthCheckCollection(collection, "Suspended instances");
                }

                if (resourceName.Equals("Spool count"))
                {
                    PopulateHealthCheckCollection(collection, "Spool count");
                }

                if (resourceName.Equals("Tracking Data count"))
                {
                    PopulateHealthCheckCollection(collection, "Tracking Data count");
                }

                return OkCollection(collection);
            }

            // The resumable category gets an aggregate chart and a per-service chart, both
            // filtered by applicationName.
            if (Libraries.Common.Generic.Strings.Compare(categoryName, "Suspended instance(s) (resumable)", true))
            {
                Collection suspendedResumableCollection = new()
                {
                    Items = []
                };

                var data = new List<object>();

                suspendedResumableCollection.Items.Add(GetInstancesChartItem("Suspended instance(s) (resumable)", applicationName));
                suspendedResumableCollection.Items.Add(GetInstancesChartItem("Suspended instance(s) (resumable) - per service", applicationName));

                data.Add(null);

                suspendedResumableCollection.Template = new Template
                {
                    data = data
                };

                return OkCollection(suspendedResumableCollection);
            }

            // Any other category ends in a 400 response; ExecutedActionMessage only carries the
            // message text.
            var executedActionMessage = new ExecutedActionMessage
            {
                Message = $"The category '{categoryName}' is not supported.",
                StatusOk = false
            };

            return OkBadRequest(executedActionMessage.Message);
        }
        catch (Exception exception)
        {
            // Any exception raised in the try block, including one from
            // EnsureMetricsManagerInitialized, becomes a 500 response whose message starts with
            // the resource name and adds the exception text.
            var executedActionMessage = new ExecutedActionMessage
            {
                Message = $"Failed to show metrics for '{resourceName}'.\r\n" + exception.Message,
                StatusOk = false
            };

            return Error500(executedActionMessage.Message);
        }
    }

    /// <summary>
    /// Populates the collection for health check resources.
    /// </summary>
    /// <param name="collection">The collection.</param>
    /// <param name="resourceName">Name of the resource.</param>
    private static void PopulateHealthCheckCollection(Collection collection, string resourceName)
    {
        var data = new List<object>();

        // Throttling, spool and tracking each add one chart, suspended instances adds two (Active
        // and Aggregated), and an unknown name adds none, although the template below is still
        // set.
        switch (resourceName)
        {
            case "Throttling":
                collection.Items.Add(GetThrottlingChart("Throttling"));

                break;

            case "Suspended instances":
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

        // As in Metrics_Graph, the template data is a single null entry.
        data.Add(null);

        collection.Template = new Template
        {
            data = data
        };
    }

    /// <summary>
    /// Gets the instances chart item.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="applicationName">Name of the application.</param>
    /// <returns>Item.</returns>
    private static Item GetInstancesChartItem(string name, string applicationName)
    {
        // These private helpers are thin wrappers that pass their arguments unchanged to the
        // matching MetricsUiBuilder method.
        return MetricsUiBuilder.BuildInstancesChartItem(name, applicationName);
    }

    /// <summary>
    /// Gets the chart item.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="hostInstanceName">Name of the hostInstance.</param>
    /// <returns>Item.</returns>
    private static Item GetChartItem(string name, string hostInstanceName)
    {
        return MetricsUiBuilder.BuildHostInstanceChartItem(name, hostInstanceName);
    }

    /// <summary>
    /// Gets the throttling chart.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>Item.</returns>
    private static Item GetThrottlingChart(string name)
    {
        return MetricsUiBuilder.BuildThrottlingChartItem(name);
    }

    /// <summary>
    /// Gets the spool chart.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>Item.</returns>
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

    /// <summary>
    /// Gets the metrics_ and actions metric_ for web.
    /// </summary>
    /// <param name="graphActionJson">The graph action json.</param>
    /// <returns>ApiCollection.</returns>
    public ApiCollection Graph(string graphActionJson)
    {
        if (!IsAuthenticated())
        {
            return Response_Unauthorized();
        }

        // The time-scale options are derived from the request before any data is added.
        GraphAction graphAction = JsonConvert.DeserializeObject<GraphAction>(graphActionJson);

        GraphLineResponse response = new()
        {
            Options = GetTimeScale(graphAction),
        };

        // Labels and Datasets are set only when null, so the handlers below can always add to
        // them; every resource writes into this one shared response.
        if (response.Labels == null)
        {
            response.Labels = [];
        }

        if (response.Datasets == null)
        {
            response.Datasets = [];
        }

        EnsureMetricsManagerInitialized();

        // Each resource is dispatched by category, and resources in any other category are
        // skipped. The resumable check passes true to Strings.Compare, as Metrics_Graph does for
        // its category names.
        foreach (var resource in graphAction.Resources)
        {
            if (Libraries.Common.Generic.Strings.Compare(resource.CategoryName, "Host Instance"))
            {
                HandleGraphHostInstance(graphAction, response, resource.Name);
            }
            else if (Libraries.Common.Generic.Strings.Compare(resource.CategoryName, "Health Check"))
            {
                // The Health Check handler returns an ApiCollection only to signal an error; a
                // non-null result ends the whole request and drops the datasets already built.
                ApiCollection errorResult = HandleGraphHealthCheck(graphAction, response, resource.Name);

                if(errorResult != null)
                {
                    return errorResult;
                }
            }
            else if (Libraries.Common.Generic.Strings.Compare(resource.CategoryName, "Suspended instance(s) (resumable)", true))
            {
                HandleGraphSuspendedResumable(graphAction, response, resource.ApplicationName);
            }
        }

        return OkSingle(response);
    }

    /// <summary>
    /// Handles the graph Host Instance resources.
    /// </summary>
    /// <param name="graphAction">The graph action.</param>
    /// <param name="response">The response.</param>
    /// <param name="resourceName">Name of the resource.</param>
    private void HandleGraphHostInstance(GraphAction graphAction, GraphLineResponse response, string resourceName)
    {
        // These counters belong to the shared source manager; a null value means they are not yet
        // available, and the resource then adds nothing.
        BizTalkPerformanceCounters performanceCounters = _sourceManager._performanceCountersMetrics;

        if (performanceCounters == null)
        {
            return;
        }

        // Polls every 50 ms until the counters stop updating, so reading does not start during an
        // update; there is no timeout.
        while (performanceCounters.IsUpdating)
        {
            Thread.Sleep(50);
        }

        // The name is set before the records are checked, so it is "Throttling" even when this
        // resource adds no data.
        response.Name = "Throttling";

        List<IStatistic> records = null;

        // Reads under the manager's lock, so the dictionaries are not read while a holder of the
        // same lock changes them. When GetMetricsData returns null, the code falls back to the
        // last history for the same resource. That lookup has no key check, so it relies on both
        // dictionaries holding the same resource names.
        lock (_sourceManager.PerformanceCountersLock)
        {
            if (performanceCounters.ThrottlingMetrics.ContainsKey(resourceName))
            {
                records = GetMetricsData(graphAction, performanceCounters.ThrottlingMetrics[resourceName]);

                if (records == null)
                {
                    records = performanceCounters.ThrottlingLastHistory[resourceName].GetData();
                }
            }
        }

        if (records == null)
        {
            return;
        }

        // Labels are filled only while empty, so the first resource with data sets the shared
        // x-axis; for example, with two host instances of 60 records each, the response keeps the
        // 60 timestamps of the first.
        if ((response.Labels?.Count ?? 0) == 0)
        {
            foreach (IStatistic record in records)
            {
                response.Labels.Add(GetUnixTime(record));
            }
        }

        LineDoubleDataSet set = null;

        // The option name picks which throttling state to plot and must equal a chart name that
        // Metrics_Graph created; any other name throws NotImplementedException.
        switch (graphAction.Options.Name)
        {
            case "Message delivery throttling state":
                set = ThrottlingHelper.ConvertMessageDeliveryThrottlingStateToLineIntDataSet(records, resourceName);

                // Both throttling datasets get the same blue colour.
                set.SetColor(Libraries.Models.Generic.Metrics.Colors.GallerelColor.Blue);

                break;

            case "Message publishing throttling state":

                set = ThrottlingHelper.ConvertMessagePublishingThrottlingStateToLineIntDataSet(records, resourceName);

                set.SetColor(Libraries.Models.Generic.Metrics.Colors.GallerelColor.Blue);

                break;

            default:

                throw new NotImplementedException($"Option '{graphAction.Options.Name}' is not handled");
        }

        // A dataset is added only when one was built, so each resource adds at most one dataset to
        // the shared response.
        if (set != null)
        {
            response.Datasets.Add(set);
        }
    }
    #endregion Graph
}
