using Gallerel.MonitoringAgent.Database.Models.SSISDB;

using System;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    /// <summary>
    /// This is one package execution log message, with its type text and icon.
    /// </summary>
    public class SSISMessageViewModel
    {
        /// <summary>
        /// Gets or sets the event message identifier.
        /// </summary>
        /// <value>The event message identifier.</value>
        public long? EventMessageId { get; set; }

        /// <summary>
        /// Gets or sets the operation identifier.
        /// </summary>
        /// <value>The operation identifier.</value>
        public long OperationId { get; set; }

        /// <summary>
        /// Gets or sets the type of the message.
        /// </summary>
        /// <value>The type of the message.</value>
        public short MessageType { get; set; }

        /// <summary>
        /// Gets the message type text.
        /// </summary>
        /// <value>The message type text.</value>
        public string MessageTypeText => ((SSISMessageTypes)MessageType).ToString();

        /// <summary>
        /// Gets the status icon.
        /// </summary>
        /// <value>The status icon.</value>
        public string StatusIcon
        {
            get
            {
                // Only warnings and errors get an icon. Other types, and values that are not
                // defined in the enum, give an empty string.
                switch ((SSISMessageTypes) MessageType)
                {
                    case SSISMessageTypes.OnWarning:
                        return "far fa-fw fa-exclamation-triangle text-warning";
                    case SSISMessageTypes.OnError:
                        return "far fa-fw fa-times-circle text-danger";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets or sets the message time.
        /// </summary>
        /// <value>The message time.</value>
        public DateTimeOffset MessageTime { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the name of the message source.
        /// </summary>
        /// <value>The name of the message source.</value>
        public string MessageSourceName { get; set; }

        /// <summary>
        /// Gets or sets the name of the subcomponent.
        /// </summary>
        /// <value>The name of the subcomponent.</value>
        public string SubcomponentName { get; set; }

        /// <summary>
        /// Gets or sets the execution path.
        /// </summary>
        /// <value>The execution path.</value>
        public string ExecutionPath { get; set; }

        /// <summary>
        /// Gets or sets the message code.
        /// </summary>
        /// <value>The message code.</value>
        public int? MessageCode { get; set; }

        public int MyProperty { get; set; }

    }
}
