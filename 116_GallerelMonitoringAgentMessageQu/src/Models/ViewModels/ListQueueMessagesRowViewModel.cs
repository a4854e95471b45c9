using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels;
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Extensions;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.ViewModels
{
    /// <summary>
    /// Class ListQueueMessagesRowViewModel.
    /// Implements the <see cref="Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels.ListMessagesRowViewModel" />
    /// </summary>
    /// <seealso cref="Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels.ListMessagesRowViewModel" />
    public class ListQueueMessagesRowViewModel : ListMessagesRowViewModel
    {
        /// <summary>
        /// Gets or sets the service bus queue type.
        /// </summary>
        /// <value>The type of the service bus queue.</value>
        [JsonIgnore]
        public ServiceBusResourceMessageType? ServiceBusQueueType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [action cancel].
        /// </summary>
        /// <value><c>true</c> if [action cancel]; otherwise, <c>false</c>.</value>
        public bool ActionCancel { get; set; }

        /// <summary>
        /// Gets the action send to dead letter.
        /// </summary>
        /// <value>The action send to dead letter.</value>
        public bool ActionSendToDeadLetter => this.ServiceBusQueueType == ServiceBusResourceMessageType.Active;

        /// <summary>
        /// Gets or sets the dead letter source.
        /// </summary>
        /// <value>The dead letter source.</value>
        public string DeadLetterSource { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [dead letter source is available].
        /// </summary>
        /// <value><c>true</c> if [dead letter source is available]; otherwise, <c>false</c>.</value>
        public bool DeadLetterSourceIsAvailable { get; set; }

        /// <summary>
        /// Gets the reason.
        /// </summary>
        /// <value>The reason.</value>
        public object DeadLetterReason
        {
            // Looks up a property key that matches case-insensitively; returns an empty string
            // when Properties is null or no key matches.
            get
            {
                var matching = string.Empty;

                if (this.Properties == null)
                {
                    return matching;
                }

                // Only the first matching key is used if duplicates differ only by case.
                var findSomething = this.Properties.FirstOrDefault(p => Strings.Compare(p.Key, "DeadLetterReason", true));

                if (findSomething != null)
                {
                    matching = findSomething.Value.ToString();
                }

                return matching;
            }
        }

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>The properties.</value>
        public List<QueueMessageProperty> Properties { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [requires session].
        /// </summary>
        /// <value><c>true</c> if [requires session]; otherwise, <c>false</c>.</value>
        public bool RequiresSession { get; set; }

        /// <summary>
        /// Gets the error description.
        /// </summary>
        /// <value>The error description.</value>
        public string DeadLetterErrorDescription
        {
            get
            {
                var matching = string.Empty;

                if (this.Properties == null)
                {
                    return matching;
                }

                // Same lookup as DeadLetterReason, using a different key.
                var findSomething = this.Properties.FirstOrDefault(p => Strings.Compare(p.Key, "DeadLetterErrorDescription", true));

                if (findSomething != null)
                {
                    matching = findSomething.Value.ToString();
                }

                return matching;
            }
        }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public string Icon
        {
            // Message type takes priority: dead-letter and scheduled icons win over any status
            // code.
            get
            {
                if (this.ServiceBusQueueType.HasValue)
                {
                    if (this.ServiceBusQueueType == ServiceBusResourceMessageType.DeadLetter)
                    {
                        return "fad fa-book-dead text-danger";
                    }

                    if (this.ServiceBusQueueType == ServiceBusResourceMessageType.Scheduled)
                    {
                        return "fas fa-clock";
                    }
                }

                // Only status codes other than Warning, Error and Unknown produce the success
                // icon.
                if (this.StatusCode == ResourceStatusCode.Warning)
                {
                    return "far fa-exclamation-triangle text-warning";
                }

                if (this.StatusCode == ResourceStatusCode.Error)
                {
                    return "far fa-times-circle text-danger";
                }

                return this.StatusCode == ResourceStatusCode.Unknown ? "far fa-times-circle" : "far fa-check-circle text-success";
            }
        }

        /// <summary>
        /// Gets or sets the overtime title.
        /// </summary>
        /// <value>The overtime title.</value>
        public string OvertimeTitle { get; internal set; }

        /// <summary>
        /// Gets or sets the time to live.
        /// </summary>
        /// <value>The time to live.</value>
        public TimeSpan TimeToLiveTimeSpan { get; internal set; }

        /// <summary>
        /// Gets the formatted time to live.
        /// </summary>
        /// <value>The time to live.</value>
        public string TimeToLive => Extensions.Extensions.FormatTimeSpan(this.TimeToLiveTimeSpan);

        /// <summary>
        /// Gets the time span title.
        /// </summary>
        /// <value>The title.</value>
        public string TimeToLiveTitle => TimeSpans.ToReadableString(this.TimeToLiveTimeSpan, fractionsDecimals: 1);

        /// <summary>
        /// Gets or sets the session id.
        /// </summary>
        /// <value>The session id.</value>
        public string SessionId { get; internal set; }

        /// <summary>
        /// Gets the delivery count.
        /// </summary>
        /// <value>The delivery count.</value>
        public int DeliveryCount { get; internal set; }

        /// <summary>
        /// Escapes the specified text so it can be embedded safely.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>System.String.</returns>
        private static string JsonSafe(string text)
        {
            // Backslash is escaped first so later escapes are not doubled; line breaks collapse to
            // spaces, quotes and angle brackets become entities for embedding in markup or script.
            return text.Replace(@"\", @"\\")
                .Replace("\r\n", " ")
                .Replace("\r", " ")
                .Replace("\n", " ")
                .Replace("'", @"\'")
                .Replace("\"", "&quot;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;");
        }
    }
}
