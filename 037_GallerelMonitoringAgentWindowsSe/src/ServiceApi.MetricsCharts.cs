/*
 * Serves the metrics side of the monitoring agent API. Metrics lists one chart action for a
 * category. Metrics_Graph turns the resource, category and application chosen from that action
 * into a line-chart descriptor with selectable time ranges. Graph takes a JSON graph action and
 * collects chart data for each resource whose server is configured. A separate dynamic-value path
 * reports the latest ping response time of each requested ping resource. Every public entry point
 * runs EnsureMetricsInitialized, then checks authentication, and looks servers up by ordinal
 * comparison of their configured Name with the application name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;

using log4net;

using Newtonsoft.Json;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.DynamicValues.Control;
using Gallerel.Libraries.Models.Generic.DynamicValues.Response;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.WindowsServer.Contracts;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Metrics;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

namespace Gallerel.MonitoringAgent.WindowsServer
{
    /// <summary>
    /// This is the Windows Server Monitor Agent API that is used by Windows Server Monitoring
    /// </summary>
    public partial class ServiceApi : MonitoringAgentServiceApiBase,
        IActionsWindowsServer,
        IActionsWindowsServices,
        IActionsWindowsScheduledTasks,
        IActionsEventLog,
        IActionsNetwork,
        IActionsPowerShell
    {
        #region Dynamic Value Providers

        /// <summary>
        /// Process Ping response time resources
        /// </summary>
        /// <param name="resources">The resources dictionary</param>
        /// <returns>Response resources list</returns>
        private List<ResourceResponse> ProcessPingResponseTimeResources(Dictionary<string, List<ControlResource>> resources)
        {
            // Starts empty and is returned unchanged when the request holds no "PingResponseTime"
            // entry, so callers always get a list and never null.
            List<ResourceResponse> resourceResponses = [];

            if (!resources.ContainsKey("PingResponseTime"))
                return resourceResponses;

            // Groups the requested resources by CategoryName and keeps only the "Ping" key,
            // compared with string.Equals, so a key such as "ping" is dropped. GroupBy yields one
            // group per distinct key, so the loop below runs at most once.
            IEnumerable<IGrouping<string, ControlResource>> query = resources["PingResponseTime"]
                .GroupBy(r => r.CategoryName)
                .Where(cn => cn.Key.Equals("Ping"));

            foreach (IGrouping<string, ControlResource> categoryGroup in query)
            {
                // Each resource in the group may append one response to the shared list. Resources
                // that resolve to no server or no data add nothing, so the result can hold fewer
                // entries than were requested.
                ProcessPingCategoryResources(categoryGroup, resourceResponses);
            }

            return resourceResponses;
        }

        /// <summary>
        /// Process Ping resources for a specific category
        /// </summary>
        /// <param name="categoryGroup">The category group of resources</param>
        /// <param name="resourceResponses">Output collection of resource responses</param>
        private void ProcessPingCategoryResources(IGrouping<string, ControlResource> categoryGroup, List<ResourceResponse> resourceResponses)
        {
            foreach (ControlResource item in categoryGroup)
            {
                (GroupConfiguration group, WindowsServerEntry windowsServer) = GetGroupAndServerFromApplicationName(item.Name);

                // A null server means the resource's Name matched no configured server. The
                // resource is skipped without any response, and no error is reported for it.
                if (windowsServer == null)
                    continue;

                ProcessSinglePingResource(item, group, windowsServer, resourceResponses);
            }
        }

        /// <summary>
        /// Process a single Ping resource and add response if valid data found
        /// </summary>
        /// <param name="item">The control resource item</param>
        /// <param name="group">The group configuration</param>
        /// <param name="windowsServer">The Windows Server entry</param>
        /// <param name="resourceResponses">Output collection of resource responses</param>
        private static void ProcessSinglePingResource(ControlResource item, GroupConfiguration group, WindowsServerEntry windowsServer, List<ResourceResponse> resourceResponses)
        {
            // The ping option is matched by comparing its Name with the resource Name through
            // Strings.Compare. The option's Address then serves as the key into the server's
            // response-time history.
            PingOptions pingOptions = group.PingOptions.FirstOrDefault(po => Strings.Compare(po.Name, item.Name));

            // Returns without adding anything when no option matches, or when no history has been
            // recorded yet for that address.
            if (pingOptions == null || !windowsServer.PingResponseTimesHistory.ContainsKey(pingOptions.Address))
                return;

            // Only the most recent statistic is reported. An empty history yields null, and the
            // resource is again skipped.
            IStatistic lastStatistic = windowsServer.PingResponseTimesHistory[pingOptions.Address].GetLastOrDefault();
            if (lastStatistic == null)
                return;

            // Requires every entry in PingResponseTimesHistory to be a PingResponseTimeStatistic.
            // Any other IStatistic type would make this cast throw InvalidCastException.
            PingResponseTimeStatistic pingStatistic = (PingResponseTimeStatistic)lastStatistic;
            double responseTime = pingStatistic.ResponseTime;
            // The status name is looked up even when a response time exists. The status code
            // returned through the out parameter is discarded.
            string statusCodeName = PingHelper.GetStatusCodeName(pingStatistic.StatusCode, out ResourceStatusCode _);

            // A response time of 12 becomes the value "12 ms". NaN marks a ping that produced no
            // time, and the status code name is shown in its place.
            resourceResponses.Add(new ResourceResponse
            {
                ResourceId = item.ResourceId,
                Value = double.IsNaN(responseTime) ? statusCodeName : $"{responseTime} ms"
            });
        }

        #endregion
        #region IServiceApi

        /// <summary>
        /// Get the Metrics actions for the given filter
        /// </summary>
        /// <param name="filter">Filter for Metrics</param>
        /// <returns>Collection of actions</returns>
        public ApiCollection Metrics(string filter = "")
        {
            // Initialisation runs before the authentication check. A failed check returns the
            // unauthorized response before any action is built.
            EnsureMetricsInitialized();

            if (!IsAuthenticated())
                return Response_Unauthorized();

            // An empty or unrecognised filter gives an empty list, which is still wrapped as a
            // successful collection with no actions.
            List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action> metricsActionsCollection = GetMetrics(filter);

            return Response_Ok_WithEtag(CreateCollection_MultipleOk(metricsActionsCollection));
        }

        /// <summary>
        /// Process Metrics call for category
        /// </summary>
        /// <param name="filter">Filter for Metrics</param>
        /// <returns>List of actions</returns>
        private static List<Libraries.Models.Generic.Mustache.Actions.Action> GetMetrics(string filter = "")
        {
            List<Libraries.Models.Generic.Mustache.Actions.Action> metricsActionsCollection = [];

            // These hidden fields carry resourceName, categoryName and applicationName, the same
            // names as Metrics_Graph's parameters. The three Field instances are reused by
            // whichever single action gets built.
            Field resourceNameField = new()
            {
                Name = "resourceName",
                FieldType = FieldType.Hidden,
                Description = "Name of the Resource"
            };


            Field categoryNameField = new()
            {
                Name = "categoryName",
                FieldType = FieldType.Hidden,
                Description = "Name of the Category"
            };

            Field applicationNameField = new()
            {
                Name = "applicationName",
                FieldType = FieldType.Hidden,
                Description = "Name of the Application"
            };

            // At most one branch matches, so the list holds zero or one action. Every action uses
            // MetricsGraphActionName and GET and differs only in its fixed ActionId and texts. The
            // chosen category therefore reaches Metrics_Graph through the categoryName field.
            if (Strings.Compare(filter, "Memory", true))
            {
                metricsActionsCollection.Add(new Libraries.Models.Generic.Mustache.Actions.Action
                {
                    ActionId = Guid.Parse("2B4E9D56-157F-487B-92D2-E25D2658CD58"),
                    Name = MetricsGraphActionName,
                    DisplayName = "Memory chart",
                    Description = "Show a chart that illustrates the current and historical Memory usage",
                    Method = "GET",
                    Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
                });
            }
            else if (Strings.Compare(filter, "Disk", true))
            {
                metricsActionsCollection.Add(new Libraries.Models.Generic.Mustache.Actions.Action
                {
                    ActionId = Guid.Parse("F18AC7AB-A424-473F-9C25-EB2ACEC21061"),
                    Name = MetricsGraphActionName,
                    DisplayName = "Disk chart",
                    Description = "Show a chart that illustrates the current and historical Disk usage",
                    Method = "GET",
                    Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
                });
            }
            else if (Strings.Compare(filter, "CPU", true) || Strings.Compare(filter, "CPU - Core", true))
            {
                // "CPU" and "CPU - Core" share this one action and ActionId.
                // BuildCategorySpecificChart maps both names to the same CPU chart.
                metricsActionsCollection.Add(new Libraries.Models.Generic.Mustache.Actions.Action
                {
                    ActionId = Guid.Parse("7F8E5532-4E78-4AE4-9118-7B3A14E776DA"),
                    Name = MetricsGraphActionName,
                    DisplayName = "CPU chart",
                    Description = "Show a chart that illustrates the current and historical CPU usage",
                    Method = "GET",
                    Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
                }

 );
            }
            else if (Strings.Compare(filter, "Network", true))
            {
                metricsActionsCollection.Add(new Libraries.Models.Generic.Mustache.Actions.Action
                {
                    ActionId = Guid.Parse("363C3295-0BCF-4327-9559-5E0DAA36B73A"),
                    Name = MetricsGraphActionName,
                    DisplayName = "Network chart",
                    Description = "Show a chart that illustrates the current and historical Network usage",
                    Method = "GET",
                    Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
                }

 );
            }
            else if (Strings.Compare(filter, "Ping", true))
            {
                metricsActionsCollection.Add(new Libraries.Models.Generic.Mustache.Actions.Action
                {
                    ActionId = Guid.Parse("2B393CC6-56A4-4E76-98CE-18A46DDA138B"),
                    Name = MetricsGraphActionName,
                    DisplayName = "Response time chart",
                    Description = "Show a chart that illustrates both the current and historical time taken to perform a ping operation",
                    Method = "GET",
                    Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
                });
            }
            // The filter branches here and the category branches in BuildCategorySpecificChart use
            // the same names. Every action offered here therefore has a matching chart builder.
            return metricsActionsCollection;
        }

        /// <summary>
        /// Get metrics data points based on time range options
        /// </summary>
        /// <param name="graphAction">Graph action containing options like time range</param>
        /// <param name="valueMetrics">Value metrics containing historical data</param>
        /// <returns>List of statistics data points</returns>
        private static List<IStatistic> GetMetrics(Libraries.Models.Generic.Metrics.Control.GraphAction graphAction, ValueMetrics valueMetrics)
        {
            // Stays null when Options is missing or the time range has no branch. Callers receive
            // null, not an empty list, in those cases.
            List<IStatistic> statisticList = null;

            // Time range names are compared with ==, so they must match exactly, including case.
            // "past 15 min" has no snapshot of its own and is cut from the past-hour snapshot.
            if (graphAction.Options != null && graphAction.Options.TimeRange == "past 15 min")
            {
                statisticList = valueMetrics.GetPastHourSnapshot();
                // A past-hour snapshot of 60 entries gives startIndex 45, and entries 45 through
                // 59 are copied, which is 15 entries. A snapshot of 15 or fewer entries is
                // returned whole.
                if (statisticList.Count > 15)
                {
                    // Calculate the index from where to start to capture the last 15 items
                    int startIndex = statisticList.Count - 15;

                    // Create a new list with the last 15 items
                    List<IStatistic> last15Items = new(15);
                    // Copies in the snapshot's order, so the kept entries are the final 15 of that
                    // list, in the same sequence.
                    for (int i = startIndex; i < statisticList.Count; i++)
                    {
                        last15Items.Add(statisticList[i]);
                    }

                    statisticList = last15Items;
                }
            }
            else if (graphAction.Options != null && graphAction.Options.TimeRange == "past hour")
            {
                // "past hour", "past day" and "past week" each return the matching ValueMetrics
                // snapshot without trimming.
                statisticList = valueMetrics.GetPastHourSnapshot();
            }
            else if (graphAction.Options != null && graphAction.Options.TimeRange == "past day")
            {
                statisticList = valueMetrics.GetPastDaySnapshot();
            }
            else if (graphAction.Options != null && graphAction.Options.TimeRange == "past week")
            {
                statisticList = valueMetrics.GetPastWeekSnapshot();
            }

            // "last" is offered in Metrics_Graph's time range list but has no branch here, so it
            // returns null like any other unmatched value.
            return statisticList;
        }

        /// <summary>
        /// Get graph chart
        /// </summary>
        /// <param name="resourceName">The resource name</param>
        /// <param name="categoryName">The category name</param>
        /// <param name="applicationName">The application name</param>
        /// <returns>Graph chart</returns>
        public ApiCollection Metrics_Graph(string resourceName, string categoryName, string applicationName)
        {
            EnsureMetricsInitialized();

            if (!IsAuthenticated())
                return Response_Unauthorized();

            // The three values are passed by reference, so the call can replace them before they
            // are used for the group lookup and the chart titles.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            try
            {
                // Settings are loaded anew for each chart request through LoadSettings. Graph, by
                // contrast, searches the _settings field.
                List<GroupConfiguration> groups = LoadSettings().Groups;
                // The group can be null when no server has this name. Only the Ping chart reads
                // the group, and it treats null the same as a missing ping option.
                GroupConfiguration group = FindGroupByApplicationName(groups, applicationName);

                // These are the ranges the client may switch between. DefaultTimeRange is also
                // each chart's initial timerange.
                List<string> timeRanges = ["past 15 min", DefaultTimeRange, "past day", "past week", "last"];

                // A null result means the category matched none of the chart builders. A non-null
                // result can still be an error, such as Ping's Bad Resource response.
                ApiCollection apiCollection = BuildCategorySpecificChart(categoryName, resourceName, applicationName, group, timeRanges);
                if (apiCollection != null)
                    return apiCollection;

                return Response_InternalServerError("400", "Bad Category", "The Category '" + categoryName + "'. Did not match any of the Categories that have implemented Edit");
            }
            catch (Exception ex)
            {
                // An exception from loading settings or building a chart is returned through
                // Response_Ok, as an Error item rendered with the "Exception" template. The client
                // receives the message in a successful response, not as an error status.
                Collection collectionExceptionMessage = new()
                {
                    Items = []
                };

                collectionExceptionMessage.Items.Add(new Item() { Data = new Error() { Title = "Error", Message = "Cannot show log files '" + resourceName + "'.\r\n" + ex.Message } });

                collectionExceptionMessage.Template = GetTemplate("Exception");

                return Response_Ok(collectionExceptionMessage);
            }
        }

        /// <summary>
        /// Find group containing server by application name
        /// </summary>
        /// <param name="groups">Groups list</param>
        /// <param name="applicationName">Application name</param>
        /// <returns>Matching group or null</returns>
        private static GroupConfiguration FindGroupByApplicationName(List<GroupConfiguration> groups, string applicationName)
        {
            // Returns the first group, in settings order, that lists a server whose Name equals
            // applicationName ordinally and case-sensitively. Later groups listing the same name
            // are never reached. Returns null when nothing matches or the list is empty.
            for (int i = 0; i < groups.Count; i++)
            {
                GroupConfiguration group = groups[i];
                for (int j = 0; j < group.Servers.Count; j++)
                {
                    if (string.Equals(group.Servers[j].Name, applicationName, StringComparison.Ordinal))
                    {
                        return group;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Build chart for specific category
        /// Branch complexity is acceptable for grouping category chart creation switch
        /// </summary>
        /// <param name="categoryName">Category name</param>
        /// <param name="resourceName">Resource name</param>
        /// <param name="applicationName">Application name</param>
        /// <param name="group">Group configuration</param>
        /// <param name="timeRanges">Time ranges list</param>
        /// <returns>API collection response or null</returns>
        private ApiCollection BuildCategorySpecificChart(string categoryName, string resourceName, string applicationName, GroupConfiguration group, List<string> timeRanges)
        {
            // The branch order and names mirror GetMetrics(filter). Memory and CPU charts ignore
            // resourceName, and only Ping uses the group.
            if (Strings.Compare(categoryName, "Memory", true))
            {
                return BuildMemoryChart(applicationName, timeRanges);
            }
            else if (Strings.Compare(categoryName, "Disk", true))
            {
                return BuildDiskChart(resourceName, applicationName, timeRanges);
            }
            else if (Strings.Compare(categoryName, "CPU", true) || Strings.Compare(categoryName, "CPU - Core", true))
            {
                return BuildCpuChart(applicationName, timeRanges);
            }
            else if (Strings.Compare(categoryName, "Network", true))
            {
                return BuildNetworkChart(resourceName, applicationName, timeRanges);
            }
            else if (Strings.Compare(categoryName, "Ping", true))
            {
                return BuildPingChart(resourceName, group, timeRanges);
            }
            return null;
        }

        /// <summary>
        /// Build Memory chart
        /// </summary>
        /// <param name="applicationName">Application name</param>
        /// <param name="timeRanges">Time ranges</param>
        /// <returns>API collection</returns>
        private ApiCollection BuildMemoryChart(string applicationName, List<string> timeRanges)
        {
            // The single item is a chart descriptor and holds no data points. It gives the chart's
            // name, icon and title, the initial time range, refresh interval and minimum height
            // from the shared constants, and the ranges the client may choose.
            Collection collectionExceptionMessage = new()
            {
                Items = []
            };

            List<dynamic> data = [];
            collectionExceptionMessage.Items.Add(new Item()
            {
                Data = new
                {
                    Name = "Free memory chart",
                    MetricType = MetricTypeChart,
                    DisplayMetadata = new { Icon = ChartTypeLineIcon, Title = "Memory on " + applicationName },
                    DisplayOptions = new { graphType = ChartTypeLine, timerange = DefaultTimeRange, refreshInterval = DefaultRefreshIntervalSeconds, Height = new { minHeight = DefaultChartHeight } },
                    GraphTypes = new List<string> { ChartTypeLine },
                    TimeRanges = timeRanges
                }
            });

            data.Add(null); // Can be used to modify template runtime
            // The template's data list holds one null entry, while all chart settings travel in
            // the item above.
            collectionExceptionMessage.Template = new Template { data = data };

            return Response_Ok_WithEtag(collectionExceptionMessage);
        }

        /// <summary>
        /// Build Disk chart
        /// </summary>
        /// <param name="resourceName">Resource name</param>
        /// <param name="applicationName">Application name</param>
        /// <param name="timeRanges">Time ranges</param>
        /// <returns>API collection</returns>
        private ApiCollection BuildDiskChart(string resourceName, string applicationName, List<string> timeRanges)
        {
            // Same descriptor shape as the Memory chart, but the title names both the resource and
            // the server.
            Collection collectionExceptionMessage = new()
            {
                Items = []
            };

            List<dynamic> data = [];
            collectionExceptionMessage.Items.Add(new Item()
            {
                Data = new
                {
                    Name = "Free disk chart",
                    MetricType = MetricTypeChart,
                    DisplayMetadata = new { Icon = ChartTypeLineIcon, Title = "Disk " + resourceName + " on " + applicationName },
                    DisplayOptions = new { graphType = ChartTypeLine, timerange = DefaultTimeRange, refreshInterval = DefaultRefreshIntervalSeconds, Height = new { minHeight = DefaultChartHeight } },
                    GraphTypes = new List<string> { ChartTypeLine },
                    TimeRanges = timeRanges
                }
            });

            data.Add(null); // Can be used to modify template runtime
            collectionExceptionMessage.Template = new Template { data = data };

            return Response_Ok_WithEtag(collectionExceptionMessage);
        }

        /// <summary>
        /// Build CPU chart
        /// </summary>
        /// <param name="applicationName">Application name</param>
        /// <param name="timeRanges">Time ranges</param>
        /// <returns>API collection</returns>
        private ApiCollection BuildCpuChart(string applicationName, List<string> timeRanges)
        {
            // Serves both the "CPU" and "CPU - Core" categories. The title names only the server,
            // so a core resource gets the same server-wide title.
            Collection collectionExceptionMessage = new()
            {
                Items = []
            };

            List<dynamic> data = [];
            collectionExceptionMessage.Items.Add(new Item()
            {
                Data = new
                {
                    Name = "CPU chart",
                    MetricType = MetricTypeChart,
                    DisplayMetadata = new { Icon = ChartTypeLineIcon, Title = "CPU on " + applicationName },
                    DisplayOptions = new { graphType = ChartTypeLine, timerange = DefaultTimeRange, refreshInterval = DefaultRefreshIntervalSeconds, Height = new { minHeight = DefaultChartHeight } },
                    GraphTypes = new List<string> { ChartTypeLine },
                    TimeRanges = timeRanges
                }
            });

            data.Add(null); // Can be used to modify template runtime
            collectionExceptionMessage.Template = new Template { data = data };

            return Response_Ok_WithEtag(collectionExceptionMessage);
        }

        /// <summary>
        /// Build Network chart
        /// </summary>
        /// <param name="resourceName">Resource name</param>
        /// <param name="applicationName">Application name</param>
        /// <param name="timeRanges">Time ranges</param>
        /// <returns>API collection</returns>
        private ApiCollection BuildNetworkChart(string resourceName, string applicationName, List<string> timeRanges)
        {
            // Same descriptor shape as the Disk chart, with the resource and the server in the
            // title.
            Collection collectionExceptionMessage = new()
            {
                Items = []
            };

            List<dynamic> data = [];
            collectionExceptionMessage.Items.Add(new Item()
            {
                Data = new
                {
                    Name = "Network chart",
                    MetricType = MetricTypeChart,
                    DisplayMetadata = new { Icon = ChartTypeLineIcon, Title = "Network " + resourceName + " on " + applicationName },
                    DisplayOptions = new { graphType = ChartTypeLine, timerange = DefaultTimeRange, refreshInterval = DefaultRefreshIntervalSeconds, Height = new { minHeight = DefaultChartHeight } },
                    GraphTypes = new List<string> { ChartTypeLine },
                    TimeRanges = timeRanges
                }
            });

            data.Add(null); // Can be used to modify template runtime
            collectionExceptionMessage.Template = new Template { data = data };

            return Response_Ok_WithEtag(collectionExceptionMessage);
        }

        /// <summary>
        /// Build Ping chart
        /// </summary>
        /// <param name="resourceName">Resource name</param>
        /// <param name="group">Group configuration</param>
        /// <param name="timeRanges">Time ranges</param>
        /// <returns>API collection</returns>
        private ApiCollection BuildPingChart(string resourceName, GroupConfiguration group, List<string> timeRanges)
        {
            // Matches the option with == on Name, which is exact and ordinal, unlike the
            // Strings.Compare match used for ping dynamic values. A null group also gives a null
            // option and so reaches the Bad Resource response.
            PingOptions pingOptions = group?.PingOptions.FirstOrDefault(p => p.Name == resourceName);
            if (pingOptions == null)
                return Response_InternalServerError("400", "Bad Resource", "The Resource '" + resourceName + "'. Did not match any of the configured Ping options");

            Collection collectionExceptionMessage = new()
            {
                Items = []
            };

            List<dynamic> data = [];
            // The title names the configured target Address, which is the same address that keys
            // the ping response-time history.
            collectionExceptionMessage.Items.Add(new Item()
            {
                Data = new
                {
                    Name = "Response time chart",
                    MetricType = MetricTypeChart,
                    DisplayMetadata = new { Icon = ChartTypeLineIcon, Title = "Ping response time from " + resourceName + " to " + pingOptions.Address },
                    DisplayOptions = new { graphType = ChartTypeLine, timerange = DefaultTimeRange, refreshInterval = DefaultRefreshIntervalSeconds, Height = new { minHeight = DefaultChartHeight } },
                    GraphTypes = new List<string> { ChartTypeLine },
                    TimeRanges = timeRanges
                }
            });

            data.Add(null); // Can be used to modify template runtime
            collectionExceptionMessage.Template = new Template { data = data };

            return Response_Ok_WithEtag(collectionExceptionMessage);
        }

        /// <summary>
        /// Get Graph content for service API
        /// </summary>
        /// <param name="graphActionJson">Graph action</param>
        /// <returns>Graph as JSON</returns>
        public ApiCollection Graph(string graphActionJson)
        {
            EnsureMetricsInitialized();

            if (!IsAuthenticated())
                return Response_Unauthorized();

            // The client sends the whole graph action as JSON. It lists the resources to plot and
            // carries the Options, including TimeRange, which is passed along with the action.
            Libraries.Models.Generic.Metrics.Control.GraphAction graphAction = JsonConvert.DeserializeObject<Libraries.Models.Generic.Metrics.Control.GraphAction>(graphActionJson);

            // Labels and Datasets start empty and are shared by every resource in the loop, so all
            // resources add to one response. If no resource matches a configured server, an empty
            // chart is returned.
            Libraries.Models.Generic.Metrics.Response.GraphLineResponse graphLineResponse = new()
            {
                Labels = [],
                Datasets = []
            };

            foreach (Libraries.Models.Generic.DynamicValues.Control.ControlResource resource in graphAction.Resources)
            {
                (GroupConfiguration group, WindowsServerEntry resourceWindowsServer) = GetGroupAndServerMetrics(resource.ApplicationName);

                // Resources whose application name matches no configured server are skipped
                // silently.
                if (group == null || resourceWindowsServer == null)
                    continue;

                // Blocks the request thread, checking every 50 ms, until the server entry's
                // IsUpdating flag is clear. The resource's data is therefore read only after the
                // update running at call time has finished.
                while (resourceWindowsServer.IsUpdating)
                {
                    Task.Delay(50).ConfigureAwait(false).GetAwaiter().GetResult();
                }

                // Receives the shared response together with the resolved group and server entry,
                // so per-resource data is added to the same Labels and Datasets.
                ProcessResourceGraph(resource, graphAction, graphLineResponse, group, resourceWindowsServer);
            }

            return Response_Ok_WithEtag(CreateCollection_SingleOk(graphLineResponse));
        }

        /// <summary>
        /// Find the group in the current settings that contains the server
        /// </summary>
        /// <param name="applicationName">Application name</param>
        /// <returns>Matching group or null</returns>
        private GroupConfiguration FindGroupByServerName(string applicationName)
        {
            // Uses the same first-match, ordinal rule as FindGroupByApplicationName, but searches
            // the _settings field instead of a freshly loaded list. The inner break and the outer
            // null check together stop at the first matching group.
            GroupConfiguration foundGroup = null;
            for (int i = 0; i < _settings.Groups.Count; i++)
            {
                GroupConfiguration group = _settings.Groups[i];
                for (int j = 0; j < group.Servers.Count; j++)
                {
                    if (string.Equals(group.Servers[j].Name, applicationName, StringComparison.Ordinal))
                    {
                        foundGroup = group;
                        break;
                    }
                }

                if (foundGroup != null)
                    break;
            }
            return foundGroup;
        }

        /// <summary>
        /// Get the group and the server entry for the application name
        /// </summary>
        /// <param name="applicationName">Application name</param>
        /// <returns>Group and server entry, either may be null</returns>
        private (GroupConfiguration, WindowsServerEntry) GetGroupAndServerMetrics(string applicationName)
        {
            GroupConfiguration group = FindGroupByServerName(applicationName);
            // Picks the first server in the found group with the same ordinal name equality used
            // by the group search. A null group yields null for both values.
            WindowsServerEntry windowsServer = group?.Servers.FirstOrDefault(s => s.Name.Equals(applicationName));
            return (group, windowsServer);
        }

        #endregion
    }
}
