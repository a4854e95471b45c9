using System;

namespace Gallerel.Agent.MessageQueue.ViewModels
{
    public class ListQueueMessagesRowViewModel
    {
        /// <summary>
        /// Setters are internal, so rows are filled inside this assembly; only StatusCode can be
        /// set publicly.
        /// </summary>
        public string MessageId { get; internal set; }
        public string? CorrelationId { get; internal set; }
        public int Priority { get; internal set; }
        public bool Persistent { get; internal set; }
        public string Type { get; internal set; }
        public string ReplyTo { get; internal set; }
        public string Overtime { get; internal set; }
        /// <summary>
        /// Keeps its offset. Time prints it with that offset and TimeUTC converts it, so 10:00 at
        /// +02:00 gives a TimeUTC of 08:00:00.
        /// </summary>
        public DateTimeOffset DateTime { get; internal set; }
        public string Size { get; internal set; }

        public DataPipelines.ActiveMq.Monitoring.Models.JmsMessageType MessageType { get; internal set; }

        public object StatusCode { get; set; }

        public string LogText { get; internal set; }

        public string Icon
        {
            get
            {
                try
                {
                    // StatusCode is matched by its ToString text, case-sensitively. Null or any
                    // unlisted status falls through to the success icon.
                    if (StatusCode != null && StatusCode.ToString() == "WARNING")
                        return "far fa-exclamation-triangle text-warning";

                    if (StatusCode != null && StatusCode.ToString() == "ERROR")
                        return "far fa-times-circle text-danger";

                    if (StatusCode != null && StatusCode.ToString() == "UNAVAILABLE")
                        return "far fa-times-circle";
                }
                catch { }

                return "far fa-check-circle text-success";
            }
        }

        /// <summary>
        /// Date and time in local time zone. The local time zone is the time zone of the system running Gallerel
        /// </summary>
        public string Time { get { return this.DateTime.ToString("yyyy-MM-ddTHH:mm:sszzz"); } }

        /// <summary>
        /// Date and time in UTC
        /// </summary>
        public string TimeUTC { get { return this.DateTime.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss"); } }

        /// <summary>
        /// URL-encoded message ID for use in REST API paths.
        /// </summary>
        public string MessageIdEncoded => Uri.EscapeDataString(MessageId);
    }
}
