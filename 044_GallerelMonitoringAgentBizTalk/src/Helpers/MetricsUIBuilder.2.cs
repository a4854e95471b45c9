/*
 * Builds chart descriptors as Item objects whose Data is an anonymous object holding the chart
 * name, prompt "chart", a label with icon and text, default options and the lists of allowed chart
 * types and ranges. The anonymous types' member names define the shape of Data, so renaming any of
 * them changes what a consumer of the Item receives. Every builder pairs a default range in
 * options with a ranges list that contains it, and a default type with a types list holding only
 * that type. The builders differ only in label text, default range, range choices, interval,
 * height and whether the chart is line or bar.
 */
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.Collections.Generic;
using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    internal static class MetricsUiBuilder
    {
        /// <summary>
        /// The name argument lands in Data.name through a projection initializer. The label
        /// combines both arguments, so name "Active" and application "Orders" give the text "Active
        /// for Orders". The default "this month" is one of only two choices, the other being "last
        /// month".
        /// </summary>
        public static Item BuildInstancesChartItem(string name, string applicationName)
        {
            return new Item
            {
                Data = new
                {
                    name,
                    prompt = "chart",
                    label = new
                    {
                        icon = "fa-heart-pulse",
                        text = name + " for " + applicationName
                    },
                    options = new
                    {
                        type = "line",
                        range = "this month",
                        interval = 10,
                        height = new { value = "200px" }
                    },
                    types = new List<string>
                    {
                        "line"
                    },
                    ranges = new List<string>
                    {
                        "last month",
                        "this month"
                    },
                }
            };
        }


        /// <summary>
        /// Here name is used only as Data.name, while hostInstanceName appears only in the label,
        /// for example "Throttling on host instance Host1". The default range "past hour" is one of
        /// five choices, ending with "last".
        /// </summary>
        public static Item BuildHostInstanceChartItem(string name, string hostInstanceName)
        {
            return new Item
            {
                Data = new
                {
                    name,
                    prompt = "chart",
                    label = new
                    {
                        icon = "fa-heart-pulse",
                        text = "Throttling on host instance " + hostInstanceName
                    },
                    options = new
                    {
                        type = "line",
                        range = "past hour",
                        interval = 10,
                        height = new { value = "200px" }
                    },
                    types = new List<string>
                    {
                        "line"
                    },
                    ranges = new List<string>
                    {
                        "past 15 min",
                        "past hour",
                        "past day",
                        "past week",
                        "last"
                    },
                }
            };
        }

        /// <summary>
        /// Same range choices and default as the host instance chart, but the label is fixed rather
        /// than built from an argument, and the height is 400px instead of 200px.
        /// </summary>
        public static Item BuildThrottlingChartItem(string name)
        {
            return new Item
            {
                Data = new
                {
                    name,
                    prompt = "chart",
                    label = new
                    {

                        icon = "fa-heart-pulse",
                        text = "Throttling on all host instances",
                    },
                    options = new
                    {
                        type = "line",
                        range = "past hour",
                        interval = 10,
                        height = new { value = "400px" }
                    },
                    types = new List<string>
                    {
                        "line"
                    },
                    ranges = new List<string>
                    {
                        "past 15 min",
                        "past hour",
                        "past day",
                        "past week",
                        "last"
                    },
                }
            };
        }

        /// <summary>
        /// Uses an interval of 30 where the instance, throttling and suspended charts use 10. The
        /// default is the shortest range, "past 15 min", and unlike the throttling charts the list
        /// has no "last" choice.
        /// </summary>
        public static Item BuildSpoolChartItem(string name)
        {
            return new Item
            {
                Data = new
                {
                    name,
                    prompt = "chart",
                    label = new
                    {
                        icon = "fa-hashtag",
                        text = "BizTalk Message Box Spool Count",
                    },
                    options = new
                    {
                        type = "line",
                        range = "past 15 min",
                        interval = 30,
                        height = new { value = "400px" }
                    },
                    types = new List<string>
                    {
                        "line"
                    },
                    ranges = new List<string>
                    {
                        "past 15 min",
                        "past hour",
                        "past day",
                        "past week",
                    },
                }
            };
        }

        /// <summary>
        /// Options, types and ranges match the spool chart exactly; only the label text differs, so
        /// any change to one chart's settings has to be copied to the other by hand.
        /// </summary>
        public static Item BuildTrackingDataChartItem(string name)
        {
            return new Item
            {
                Data = new
                {
                    name,
                    prompt = "chart",
                    label = new
                    {
                        icon = "fa-hashtag",
                        text = "BizTalk Message Box Tracking Data Count",
                    },
                    options = new
                    {
                        type = "line",
                        range = "past 15 min",
                        interval = 30,
                        height = new { value = "400px" }
                    },
                    types = new List<string>
                    {
                        "line"
                    },
                    ranges = new List<string>
                    {
                        "past 15 min",
                        "past hour",
                        "past day",
                        "past week",
                    },
                }
            };
        }

        /// <summary>
        /// The only builder with a "bar" type. Its ranges list holds just "today", the same as the
        /// default, so the range cannot be switched.
        /// </summary>
        public static Item BuildSuspendedInstancesChartItem(string name)
        {
            return new Item
            {
                Data = new
                {
                    name,
                    prompt = "chart",
                    label = new
                    {
                        icon = "fa-heart-pulse",
                        text = "Suspended Instances",
                    },
                    options = new
                    {
                        type = "bar",
                        range = "today",
                        interval = 10,
                        height = new { value = "200px" }
                    },
                    types = new List<string>
                    {
                        "bar"
                    },
                    ranges = new List<string>
                    {
                        "today"
                    },
                }
            };
        }
    }
}
