/*
 * Row model for a function statistics table that turns flags, counts and durations into ready-made
 * icon markup, CSS class names and tooltip text. The caller sets the Is* flags after comparing
 * rows. Each *Icon property returns an HTML icon with a trailing space when its flag is set, or an
 * empty string otherwise. The duration thresholds DurationWarning and DurationError are inherited
 * from ExecutionAndDurationSettings and are compared with MaxDurationMilliseconds in Icon, which
 * also writes LogText and RowColor. The trigger type string selects both a description and an icon
 * class.
 */
using Gallerel.Agent.Azure.Models.Settings.Abstracts;
using System;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
    public class FunctionStatisticsRowViewModel : ExecutionAndDurationSettings
    {
        public bool IsOldestFirstRun { get; set; }
        public bool IsNewestLastRun { get; set; }

        /// <summary>
        /// Returns raw HTML rather than a class name, so the view must render it unencoded. The
        /// trailing space separates the icon from the text that follows.
        /// </summary>
        public string OldestFirstRunIcon
        {
            get
            {
                if (IsOldestFirstRun)
                {
                    return "<i class=\"far fa-fw fa-temperature-frigid text-info\"></i> ";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string NewestLastRunIcon
        {
            get
            {
                if (IsNewestLastRun)
                {
                    return "<i class=\"far fa-fw fa-heat text-warning\"></i> ";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public bool IsSlowest { get; set; }
        public bool IsFastest { get; set; }

        public string SlowestIcon
        {
            get
            {
                if (IsSlowest)
                {
                    return "<i class=\"far fa-fw fa-turtle text-info\"></i> ";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string FastestIcon
        {
            get
            {
                if (IsFastest)
                {
                    return "<i class=\"far fa-fw fa-rabbit-fast text-warning\"></i> ";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public int FailedExecutionCount { get; set; }
        public bool IsHighestFailedExecutionCount { get; set; }

        /// <summary>
        /// Both conditions must hold. A row flagged as highest with a FailedExecutionCount of 0
        /// shows no icon, so a table where nothing failed gets no marker.
        /// </summary>
        public string HighestFailedExecutionCountIcon
        {
            get
            {
                if (IsHighestFailedExecutionCount  && FailedExecutionCount > 0)
                {
                    return "<i class=\"far fa-fw fa-fire-alt fa-bug text-danger\"></i> ";
                }
                else
                {
                    return string.Empty;
                }
            }
        }


        public int ExecutionCount { get; set; }

        public string HighestExecutionCountIcon
        {
            get
            {
                if (IsHighestExecutionCount)
                {
                    return "<i class=\"far fa-fw fa-fire-alt fa-burn text-warning\"></i> ";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string Id { get; set; }
        public bool IsHighestExecutionCount { get; set; }

        /// <summary>
        /// Id is appended unchanged after the blade anchor, with no encoding and no separator
        /// added.
        /// </summary>
        public string LinkToAzurePortal
        {
            get
            {
                return string.Format("https://portal.azure.com/#blade{0}", Id);
            }
        }

        public string Name { get; set; }

        public string LastRun { get; set; }
        public DateTime LastRunDateTime { get; set; }

        public string FirstRun { get; set; }


        public string MaxDuration { get; set; }
        /// <summary>
        /// Numeric counterpart of MaxDuration. Icon compares this value, not the display string,
        /// with the thresholds.
        /// </summary>
        public double MaxDurationMilliseconds { get; set; }

        public string MinDuration { get; set; }
        public double MinDurationMilliseconds { get; set; }

        public string AvgDuration { get; set; }

        public string RowColor { get; set; }

        public string LogText { get; set; }

        /// <summary>
        /// Reading this property has side effects. LogText and RowColor are set only when a
        /// threshold is exceeded, so a view must read Icon before reading them; within range they
        /// keep whatever was assigned earlier. The error check runs first so the larger breach
        /// wins. Example with DurationWarning 1000 and DurationError 2000: a maximum of 1500 gives
        /// the warning triangle and bg-warning, and 2500 gives the error icon and bg-danger.
        /// Exactly 2000 still counts only as a warning, because the comparison is strictly greater.
        /// </summary>
        public string Icon
        {
            get
            {
                string icon = "far fa-fw fa-circle-check text-success";

                if (MaxDurationMilliseconds > DurationError)
                {
                    icon = "far fa-fw fa-times-circle text-danger";
                    LogText = string.Format("Error threshold '{0}' has been breached", DurationError);
                    RowColor = "bg-danger";
                }
                else if (MaxDurationMilliseconds > DurationWarning)
                {
                    icon = "far fa-fw fa-exclamation-triangle text-warning";
                    LogText = string.Format("Warning threshold '{0}' has been breached", DurationWarning);
                    RowColor = "bg-warning";
                }

                return icon;
            }
        }

        /// <summary>
        /// Matching is case-sensitive on the exact trigger name. Null or unknown types fall to the
        /// empty default, and so does serviceBusTopicTrigger, which does have an icon below. Only
        /// the timer case inserts a value, by appending CronExpression; the other texts are
        /// returned as written, braces included.
        /// </summary>
        public string TriggerTypeTitle
        {
            get
            {
                switch (TriggerType)
                {
                    case "timerTrigger":
                        return "This functions is timely triggered using the following cron Expression: " + CronExpression;

                    case "serviceBusTrigger":
                        return "This function is triggered by a service bus queue {QueueName}";

                    case "httpTrigger":
                        return "This function is triggered by a HTTP endpoint {endPointName}";

                    case "queueTrigger":
                        return "This function is triggered by a Storage Queue {QueueName}";

                    case "blobTrigger":
                        return "This function is triggered by a Storage Blob {BlobName}";

                    case "cosmosDBTrigger":
                        return "This function is triggered by a CosmosDB {DatabaseName}";

                    case "eventHubTrigger":
                        return "This function is triggered by an Event Hub {EventHubName}";

                    default:
                        return string.Empty;
                }
            }
        }

        public string CronExpression { get; set; }
        public string TriggerType { get; set; }
        /// <summary>
        /// Uses the same names as TriggerTypeTitle plus serviceBusTopicTrigger, which shares the
        /// service bus icon. Any other value yields an empty class string.
        /// </summary>
        public string TriggerTypeIcon
        {
            get
            {
                switch (TriggerType)
                {
                    case "timerTrigger":
                        return "far fa-fw fa-lock";

                    case "serviceBusTrigger":
                        return "far fa-fw fa-bars";

                    case "httpTrigger":
                        return "far fa-fw fa-globe";

                    case "queueTrigger":
                        return "far fa-fw fa-list";

                    case "serviceBusTopicTrigger":
                        return "far fa-fw fa-bars";

                    case "blobTrigger":
                        return "far fa-fw fa-boxes";

                    case "cosmosDBTrigger":
                        return "far fa-fw fa-database";

                    case "eventHubTrigger":
                        return "far fa-fw fa-gear";

                    default:
                        return string.Empty;
                }
            }
        }

        public int TotalExecutionCount { get; internal set; }
    }
}
