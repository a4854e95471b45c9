/*
 * Wraps one Data Factory pipeline run for display. The constructor copies the run's fields and
 * stores the settings, subscription and resource group it is given; the remaining properties
 * derive text from those values on each read: formatted times, a status icon, a readable duration
 * and a monitoring link.
 */
using System;
using Gallerel.Agent.Azure.Helpers;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
    public class PipelineRunsViewModel : BaseViewModel
    {
        public PipelineRunsViewModel(PipelineRun item, ExtendedServiceSettings _settings, string resourceGroupName, string subscriptionId)
        {
            this.RunId = item.RunId;
            this.InvokedBy = item.InvokedBy;
            this.RunStart = item.RunStart;
            this.RunEnd = item.RunEnd;
            this.DurationInMs = item.DurationInMs;
            this.Status = item.Status;
            this.Message = item.Message;
            this.LastUpdatedDateTime = item.LastUpdated;
            this.ExtendedServiceSettings = _settings;
            this.SubscriptionId = subscriptionId;
            this.ResourceGroupName = resourceGroupName;
        }

        public string RunId { get; set; }
        public InvokedBy InvokedBy { get; set; }
        public DateTime RunStart { get; set; }
        public DateTime? RunEnd { get; set; }
        public int? DurationInMs { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }
        public DateTime LastUpdatedDateTime { get; set; }

        /// <summary>
        /// The "u" pattern writes the stored value as-is with a trailing Z; it does not convert to
        /// UTC.
        /// </summary>
        public string LastUpdated => LastUpdatedDateTime.ToString("u");

        /// <summary>
        /// "g" is the current culture's short date and short time pattern.
        /// </summary>
        public string LastUpdatedUTC => LastUpdatedDateTime.ToString("g");
        public string Icon => ActionHelper.GetIconByStatus(this.Status);

        public string RunDurationEvaluationStatusIcon { get; set; }
        public string RunStartFormattedDateTime => RunStart.ToString("u");

        public string RunStartFormattedDateTimeUTC => RunStart.ToString("g");

        /// <summary>
        /// A run that has not ended shows a single space instead of a time.
        /// </summary>
        public string RunEndFormattedDateTime => RunEnd.HasValue ? RunEnd.Value.ToString("u") : " ";
        public string RunEndFormattedDateTimeUTC => RunEnd.HasValue ? RunEnd.Value.ToString("g") : " ";

        public string InvokedByName => InvokedBy != null ? InvokedBy.Name : String.Empty;

        public string InvokedById => InvokedBy != null ? InvokedBy.Id : String.Empty;

        public string ReadableDuration
        {
            get
            {
                // A missing duration shows "0"; otherwise the milliseconds become a TimeSpan
                // passed to the TimeSpans helpers with 1 and the short display format.
                if (DurationInMs != null)
                    return TimeSpans.ToReadableString(TimeSpans.Floor(TimeSpan.FromMilliseconds(DurationInMs.Value), 1), 1, TimeSpans.DisplayFormat.Short);

                return "0";
            }
        }

        public string RunDurationEvaluationStatusIconTitle { get; internal set; }

        /// <summary>
        /// Built by plain concatenation of the run id, subscription and resource group; the factory
        /// segment is a fixed literal.
        /// </summary>
        public string Link => "https://adf.azure.com/monitoring/pipelineruns/" + RunId + "?factory=/subscriptions/" + SubscriptionId + "/resourceGroups/" + ResourceGroupName +  "/providers/Microsoft.DataFactory/factories/gallereldatafactory";
    }
}
