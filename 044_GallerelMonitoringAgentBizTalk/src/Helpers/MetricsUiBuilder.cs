/*
 * Builds chart definitions for the monitoring web interface, each returned as an Item whose Data
 * is an anonymous object. Every method makes a fresh Item on each call, so there is no shared
 * state and no call order to keep. All charts share one shape: a Name, MetricType "chart", a Title
 * with icon and text, DefaultSettings (chart type, time range, refresh interval, CSS height) and
 * the lists of chart types and time ranges offered. In every method the default ChartType and
 * TimeRange are also members of the offered lists; keep that true when adding or changing an
 * option.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    /// <summary>
    /// Pure factory methods; the only inputs are the name strings, which are copied into Name and,
    /// for some charts, into the title text.
    /// </summary>
    internal static class MetricsUiBuilder
    {
        /// <summary>
        /// Line chart whose title joins both arguments, so name "Active" and applicationName
        /// "Orders" give the title "Active for Orders"; it defaults to "this month" and offers only
        /// "last month" and "this month".
        /// </summary>
        public static Item BuildInstancesChartItem(string name, string applicationName)
        {
            // The Data object is anonymous, so its shape is fixed here alone; Style uses the
            // lower-case key height, unlike the other properties.
            return new Item
            {
                Data = new
                {
                    Name = name,
                    MetricType = "chart",
                    Title = new
                    {
                        Icon = "fa-heart-pulse",
                        Text = $"{name} for {applicationName}"
                    },
                    DefaultSettings = new
                    {
                        ChartType = "line",
                        TimeRange = "this month",
                        RefreshInterval = 10,
                        Style = new
                        {
                            height = "200px"
                        }
                    },
                    ChartTypes = new List<string>
                    {
                        "line"
                    },
                    TimeRanges = new List<string>
                    {
                        "last month",
                        "this month",
                    }
                }
            };
        }

        /// <summary>
        /// Per-host-instance throttling chart: name only becomes the Name, while the title is built
        /// from hostInstanceName, for example "Throttling on host instance
        /// BizTalkServerApplication" for that host instance name.
        /// </summary>
        public static Item BuildHostInstanceChartItem(string name, string hostInstanceName)
        {
            // Differs from the all-hosts throttling chart only in title text and a 200px height;
            // the time ranges run from "past 15 min" to "past week" plus "last".
            return new Item
            {
                Data = new
                {
                    Name = name,
                    MetricType = "chart",
                    Title = new
                    {
                        Icon = "fa-heart-pulse",
                        Text = $"Throttling on host instance {hostInstanceName}"
                    },
                    DefaultSettings = new
                    {
                        ChartType = "line",
                        TimeRange = "past hour",
                        RefreshInterval = 10,
                        Style = new
                        {
                            height = "200px"
                        }
                    },
                    ChartTypes = new List<string>
                    {
                        "line"
                    },
                    TimeRanges = new List<string>
                    {
                        "past 15 min",
                        "past hour",
                        "past day",
                        "past week",
                        "last",
                    }
                }
            };
        }

        /// <summary>
        /// Throttling across all host instances, with a fixed title; the name argument is used only
        /// as the chart's Name.
        /// </summary>
        public static Item BuildThrottlingChartItem(string name)
        {
            // Same defaults as the per-host-instance chart, past hour and a refresh value of 10,
            // but twice the height at 400px.
            return new Item
            {
                Data = new
                {
                    Name = name,
                    MetricType = "chart",
                    Title = new
                    {
                        Icon = "fa-heart-pulse",
                        Text = "Throttling on all host instances"
                    },
                    DefaultSettings = new
                    {
                        ChartType = "line",
                        TimeRange = "past hour",
                        RefreshInterval = 10,
                        Style = new
                        {
                            height = "400px"
                        }
                    },
                    ChartTypes = new List<string>
                    {
                        "line"
                    },
                    TimeRanges = new List<string>
                    {
                        "past 15 min",
                        "past hour",
                        "past day",
                        "past week",
                        "last",
                    }
                }
            };
        }

        /// <summary>
        /// Message Box spool count chart with a fixed title and the hashtag icon instead of the
        /// heart-pulse icon.
        /// </summary>
        public static Item BuildSpoolChartItem(string name)
        {
            // Refreshes at 30 rather than 10 and defaults to the shortest range, "past 15 min";
            // unlike the throttling charts it offers no "last" range.
            return new Item
            {
                Data = new
                {
                    Name = name,
                    MetricType = "chart",
                    Title = new
                    {
                        Icon = "fa-hashtag",
                        Text = "BizTalk Message Box Spool Count"
                    },
                    DefaultSettings = new
                    {
                        ChartType = "line",
                        TimeRange = "past 15 min",
                        RefreshInterval = 30,
                        Style = new
                        {
                            height = "400px"
                        }
                    },
                    ChartTypes = new List<string>
                    {
                        "line"
                    },
                    TimeRanges = new List<string>
                    {
                        "past 15 min",
                        "past hour",
                        "past day",
                        "past week",
                    }
                }
            };
        }

        /// <summary>
        /// Tracking data count chart; its settings match the spool chart and only the title text
        /// differs.
        /// </summary>
        public static Item BuildTrackingDataChartItem(string name)
        {
            // Keep the ranges in step with the spool chart if both are meant to look alike;
            // nothing here ties them together.
            return new Item
            {
                Data = new
                {
                    Name = name,
                    MetricType = "chart",
                    Title = new
                    {
                        Icon = "fa-hashtag",
                        Text = "BizTalk Message Box Tracking Data Count"
                    },
                    DefaultSettings = new
                    {
                        ChartType = "line",
                        TimeRange = "past 15 min",
                        RefreshInterval = 30,
                        Style = new
                        {
                            height = "400px"
                        }
                    },
                    ChartTypes = new List<string>
                    {
                        "line"
                    },
                    TimeRanges = new List<string>
                    {
                        "past 15 min",
                        "past hour",
                        "past day",
                        "past week",
                    }
                }
            };
        }

        /// <summary>
        /// The only bar chart here: suspended instances, shown for "today" and offering no other
        /// range or chart type.
        /// </summary>
        public static Item BuildSuspendedInstancesChartItem(string name)
        {
            // With a single entry in each list, the default settings are the only choice the
            // interface can offer for this chart.
            return new Item
            {
                Data = new
                {
                    Name = name,
                    MetricType = "chart",
                    Title = new
                    {
                        Icon = "fa-heart-pulse",
                        Text = "Suspended Instances"
                    },
                    DefaultSettings = new
                    {
                        ChartType = "bar",
                        TimeRange = "today",
                        RefreshInterval = 10,
                        Style = new
                        {
                            height = "200px"
                        }
                    },
                    ChartTypes = new List<string>
                    {
                        "bar"
                    },
                    TimeRanges = new List<string>
                    {
                        "today"
                    }
                }
            };
        }
    }
}
