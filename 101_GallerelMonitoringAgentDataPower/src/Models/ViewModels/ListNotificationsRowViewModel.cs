/*
 * One row of the notification list view. It holds the stored notification fields plus Icon and
 * State, which are worked out from StatusCode each time they are read. Warning, Error and
 * Unavailable map to an icon class and a label; any other status gives an empty string for both.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using System;

namespace Gallerel.MonitoringAgent.DataPower.Models.ViewModels
{
    public class ListNotificationsRowViewModel
    {
        public string Type { get; set; }
        public string Icon
        {
            get
            {
                // Error and Unavailable share the fa-times-circle icon; only Error adds
                // ico-danger.
                if (StatusCode == ResourceStatusCode.Warning)
                {
                    return "fa-exclamation-triangle ico-warning";
                }
                else if (StatusCode == ResourceStatusCode.Error)
                {
                    return "fa-times-circle ico-danger";

                }
                else if (StatusCode == ResourceStatusCode.Unavailable)
                {
                    return "fa-times-circle";
                }
                else
                    return string.Empty;
            }
        }
        public string Severity { get; set; }


        /// <summary>
        /// StatusCode, LogNotificationId and LogText are public fields, not properties like the
        /// rest of the row.
        /// </summary>
        public ResourceStatusCode StatusCode;
        public Guid LogNotificationId;
        public string State
        {
            get
            {
                if (StatusCode == ResourceStatusCode.Warning)
                {
                    return "Warning";
                }
                else if (StatusCode == ResourceStatusCode.Error)
                {
                    return "Error";

                }
                else if (StatusCode == ResourceStatusCode.Unavailable)
                {
                    return "Unavailable";
                }
                else
                    return "";
            }
        }
        public string Text { get; set; }
        public DateTime LogDateTime { get; set; }
        /// <summary>
        /// A separate display string kept beside LogDateTime; nothing in this class keeps the two
        /// in step.
        /// </summary>
        public string DateTime { get; set; }
        public string ObjectName { get; set; }

        public long TransId { get; set; }
        public string Domain { get; set; }
        public string EventCode { get; set; }

        public string LogText;

    }
}
