using System;
using Gallerel.Agent.Azure.Helpers;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.Azure.Models.ViewModels.DataFactory.Pipeline
{
    /// <summary>
    /// Class RunViewModel.
    /// Implements the <see cref="BaseViewModel" />
    /// </summary>
    /// <seealso cref="BaseViewModel" />
    public class RunViewModel : BaseViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RunViewModel"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="_settings">The settings.</param>
        /// <param name="resourceGroupName">Name of the resource group.</param>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="dataFactoryName">Name of the data factory.</param>
        public RunViewModel(PipelineRun item, ExtendedServiceSettings _settings, string resourceGroupName, string subscriptionId, string dataFactoryName)
        {
            // Only this constructor assigns the factory name, and the portal link in Link uses it
            // as the factory segment.
            this.DataFactoryName = dataFactoryName;
            // The pipeline name becomes DisplayName, which also forms the final "/pipelines/"
            // segment of Link.
            this.DisplayName = item.PipelineName;
            this.RunId = item.RunId;
            this.InvokedBy = item.InvokedBy;
            // The item is dereferenced without a check, so a null run throws here.
            this.RunStart = item.RunStart;
            this.RunEnd = item.RunEnd;
            this.DurationInMs = item.DurationInMs;
            this.Status = item.Status;
            this.Message = item.Message;
            this.LastUpdatedDateTime = item.LastUpdated;

            this.ExtendedServiceSettings = _settings;

            // Subscription and resource group are used only to build the portal link. Empty values
            // still yield a link, just one with empty path segments.
            this.SubscriptionId = subscriptionId;
            this.ResourceGroupName = resourceGroupName;

            // IsFirstInGroup treats a run as the group's original only when RunId equals this
            // GroupId. Any other run in the group counts as a rerun.
            this.GroupId = item.RunGroupId;
        }

        /// <summary>
        /// Gets or sets the duration in ms.
        /// </summary>
        public int? DurationInMs { get; set; }

        /// <summary>
        /// Group Id for corresponding Pipeline Run (Reruns where Id differs from Group)
        /// </summary>
        public string GroupId { get; private set; }

        /// <summary>
        /// Icon for the group
        /// </summary>
        public string GroupIcon
        {
            get
            {
                // The constructor never sets IsPartOfGroup, so it stays false until a caller sets
                // it. Until then every run gets the single-run icon, whatever its GroupId.
                if (!this.IsPartOfGroup)
                {
                    return "far fa-fw fa-repeat-1";
                }
                else if (this.IsPartOfGroup && !this.IsFirstInGroup)
                {
                    return "far fa-fw fa-square-dashed";
                }
                else
                {
                    return "far fa-fw fa-square-dashed-circle-plus";
                }
            }
        }

        /// <summary>
        /// Icon hoover title
        /// </summary>
        public string GroupIconTitle
        {
            get
            {
                // These branches must match the GroupIcon branches so that each icon's hover text
                // describes the same case.
                if (!this.IsPartOfGroup)
                {
                    return "Given the time internval; There are no reruns for this specific run entry";
                }
                else if (this.IsPartOfGroup && !this.IsFirstInGroup)
                {
                    return "Given the time internval; This rerun has a parent run with Group Id: '" + this.GroupId + "'";
                }
                else
                {
                    return "Given the time internval; This is the parent run for a Group with Group Id: '" + this.GroupId + "'";
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is first in group.
        /// </summary>
        /// <value><c>true</c> if this instance is first in group; otherwise, <c>false</c>.</value>
        public bool IsFirstInGroup { get { return this.RunId == this.GroupId; } }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is part of group.
        /// </summary>
        /// <value><c>true</c> if this instance is part of group; otherwise, <c>false</c>.</value>
        public bool IsPartOfGroup { get; set; }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public string Icon { get { return ActionHelper.GetIconByStatus(this.Status); } }

        /// <summary>
        /// Gets or sets the invoked by.
        /// </summary>
        public InvokedBy InvokedBy { get; set; }

        /// <summary>
        /// Gets the invoked by identifier.
        /// </summary>
        public string InvokedById
        {
            get
            {
                // A missing invoker becomes an empty string rather than null, so views can bind to
                // it directly.
                if (this.InvokedBy != null)
                    return this.InvokedBy.Id;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets the name of the invoked by.
        /// </summary>
        public string InvokedByName
        {
            get
            {
                if (this.InvokedBy != null)
                    return this.InvokedBy.Name;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets the last updated.
        /// </summary>
        public string LastUpdated { get { return this.LastUpdatedDateTime.ToString("u"); } }

        /// <summary>
        /// Gets or sets the last updated date time.
        /// </summary>
        public DateTime LastUpdatedDateTime { get; set; }

        /// <summary>
        /// Gets the last updated UTC.
        /// </summary>
        public string LastUpdatedUTC { get { return this.LastUpdatedDateTime.ToString("g"); } }

        /// <summary>
        /// Gets the link.
        /// </summary>
        /// <value>The link.</value>
        public string Link { get { return "https://adf.azure.com/monitoring/pipelineruns/" + this.RunId + "?factory=/subscriptions/" + this.SubscriptionId + "/resourceGroups/" + this.ResourceGroupName + "/providers/Microsoft.DataFactory/factories/" + this.DataFactoryName + "/pipelines/" + this.DisplayName; } }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; set; }

        /// <summary>
        /// Gets the readable duration.
        /// </summary>
        /// <value>The readable duration.</value>
        public string ReadableDuration
        {
            get
            {
                // A run without a duration shows "0" instead of an empty string.
                if (!this.DurationInMs.HasValue)
                {
                    return "0";
                }

                // The floor and format calls take 1 as an argument; with no duration the code
                // returns before reaching them.
                return TimeSpans.Floor(TimeSpan.FromMilliseconds(this.DurationInMs.Value), 1).ToReadableString(1);
            }
        }

        /// <summary>
        /// Gets the ended.
        /// </summary>
        /// <value>The ended.</value>
        public DateTime? RunEnd { get; set; }

        /// <summary>
        /// Gets the end formatted date time string.
        /// </summary>
        public string RunEndFormattedDateTime
        {
            get
            {
                // Without an end time this returns null, not an empty string.
                if (!this.RunEnd.HasValue)
                    return null;

                // The "u" format always appends "Z" but does not convert to UTC. The text is UTC
                // only if RunEnd already holds UTC.
                return this.RunEnd.Value.ToString("u");
            }
        }

        /// <summary>
        /// Gets the end formatted date time UTC string.
        /// </summary>
        public string RunEndFormattedDateTimeUTC
        {
            get
            {
                if (!this.RunEnd.HasValue)
                    return null;

                // The "g" format is culture-dependent and drops seconds, so this text is for
                // display only and not for sorting or parsing.
                return this.RunEnd.Value.ToString("g");
            }
        }

        /// <summary>
        /// Gets the run group text.
        /// </summary>
        public string RunGroupText
        {
            get
            {
                // This ignores IsPartOfGroup. A run without reruns whose RunId equals its GroupId
                // shows "Original", and one whose ids differ shows "Rerun".
                if (!this.IsFirstInGroup)
                {
                    return "Rerun";
                }

                return "Original";
            }
        }

        /// <summary>
        /// Gets or sets the run identifier.
        /// </summary>
        public string RunId { get; set; }

        /// <summary>
        /// Gets the started.
        /// </summary>
        /// <value>The started.</value>
        public DateTime RunStart { get; set; }

        /// <summary>
        /// Gets the start formatted date time string.
        /// </summary>
        public string RunStartFormattedDateTime
        {
            get
            {
                // The "u" format appends "Z" without converting the value, so RunStart must
                // already be UTC for the suffix to be correct.
                return this.RunStart.ToString("u");
            }
        }

        /// <summary>
        /// Gets the start formatted date time UTC string.
        /// </summary>
        public string RunStartFormattedDateTimeUTC
        {
            get
            {
                // Culture-dependent short date and time with no seconds. Two starts within the
                // same minute render identically.
                return this.RunStart.ToString("g");
            }
        }

        /// <summary>
        /// Gets or sets the icon run duration evaluation status.
        /// </summary>
        public string RunDurationEvaluationStatusIcon { get; set; }

        /// <summary>
        /// Gets the icon run duration evaluation status title.
        /// </summary>
        public string RunDurationEvaluationStatusIconTitle { get; internal set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public string Status { get; set; }

        /// <summary>
        /// Gets a value indicating whether [status failed].
        /// </summary>
        /// <value><c>true</c> if [status failed]; otherwise, <c>false</c>.</value>
        public bool StatusFailed { get { return Strings.Compare("Failed", this.Status); } }

        /// <summary>
        /// Gets the name of the data factory.
        /// </summary>
        /// <value>The name of the data factory.</value>
        public string DataFactoryName { get; private set; }
    }   
}
