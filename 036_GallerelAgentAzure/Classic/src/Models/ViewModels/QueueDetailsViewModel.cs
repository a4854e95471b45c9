/*
 * View model for a storage queue details page. The caller sets StatusCode, Sort and the message
 * rows, and getters turn the status into a label, threshold text and icon classes. StatusCode is a
 * public field rather than a property. The queue metadata members are dynamic, so their shape is
 * checked only at run time. Thresholds appear both as counts (WarningLimit, ErrorLimit) and as
 * time span strings for display.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
    public class QueueDetailsViewModel : BaseViewModel
    {
        public ResourceStatusCode StatusCode;

        public QueueDetailsViewModel()
        {
            // Messages starts empty so the page can render a queue that has no messages.
            Messages = new List<QueueMessageRowViewModel>();
        }

        public string ApplicationName { get; set; }
        public string QueueName { get; set; }
        public string MessageCountText { get; set; }

        public List<QueueMessageRowViewModel> Messages { get; set; }
        public Order Sort { get; set; }

        public string TimeEvaluationType { get; set; }

        public int WarningLimit { get; set; }
        public int ErrorLimit { get; set; }

        public string WarningTimeSpan { get; set; }
        public string ErrorTimeSpan { get; set; }

        /// <summary>
        /// Only Descending shows the up arrow. Ascending and any other value show the down arrow.
        /// </summary>
        public string OrderIcon
        {
            get
            {
                if (Sort == Order.Descending)
                {
                    return "fa-sort-up";
                }
                else
                {
                    return "fa-sort-down";
                }
            }
        }

        /// <summary>
        /// Each of the four known statuses maps to its own label, including "Ok". Any other status
        /// yields an empty string.
        /// </summary>
        public string State
        {
            get
            {
                if (StatusCode == ResourceStatusCode.Warning)
                {
                    return "Warning";
                }
                else
                if (StatusCode == ResourceStatusCode.Error)
                {
                    return "Error";
                }
                else
                if (StatusCode == ResourceStatusCode.Unavailable)
                {
                    return "Unavailable";
                }
                else
                if (StatusCode == ResourceStatusCode.Ok)
                {
                    return "Ok";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Ok and any unmatched status share the fallback text, which begins with a space. This
        /// text alone therefore cannot tell Ok apart from an unknown status.
        /// </summary>
        public string ThresholdText
        {
            get
            {
                if (StatusCode == ResourceStatusCode.Warning)
                {
                    return "Warning count threshold has been breached";
                }
                else
                if (StatusCode == ResourceStatusCode.Error)
                {
                    return "Error count threshold has been breached";
                }
                else
                if (StatusCode == ResourceStatusCode.Unavailable)
                {
                    return "Unavailable";
                }

                return " Within count thresholds";
            }
        }

        /// <summary>
        /// Unavailable gets the cross icon without a colour class, unlike the red Error icon. An
        /// unknown status gets an empty string.
        /// </summary>
        public string Icon
        {
            get
            {
                if (StatusCode == ResourceStatusCode.Ok)
                {
                    return "fa-check text-success";
                }
                else
                if (StatusCode == ResourceStatusCode.Warning)
                {
                    return "fa-exclamation-triangle text-warning";
                }
                else
                if (StatusCode == ResourceStatusCode.Error)
                {
                    return "fa-times-circle text-danger";
                }
                else
                if (StatusCode == ResourceStatusCode.Unavailable)
                {
                    return "fa-times-circle";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string StorageName { get; set; }

        /// <summary>
        /// Members read from these dynamic values are resolved only at run time, so a wrong member
        /// name surfaces as a runtime binder error rather than a compile error.
        /// </summary>
        public dynamic Uri { get; set; }
        public dynamic EncodeMessage { get; set; }
        public dynamic QueueLength { get; set; }
        public dynamic FirstMessageInsertionTime { get; set; }
        public dynamic FirstMessageExpirationTime { get; set; }
        public string LinkToAzurePortalMessages { get; set; }

    }
}
