using ServiceBusEntityStatus = Azure.Messaging.ServiceBus.Administration.EntityStatus;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models
{
    /// <summary>
    /// Class EntityDescription.
    /// </summary>
    public class EntityDescription
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EntityDescription"/> class.
        /// </summary>
        public EntityDescription()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityDescription"/> class.
        /// </summary>
        /// <param name="status">The status.</param>
        public EntityDescription(ServiceBusEntityStatus status)
        {
            // Maps the SDK status onto the local enum; any value not listed below becomes Unknown
            // instead of failing.
            if (status.Equals(ServiceBusEntityStatus.Active))
            {
                this.EntityStatus = Models.EntityStatus.Active;
            }
            else if (status.Equals(ServiceBusEntityStatus.Disabled))
            {
                this.EntityStatus = Models.EntityStatus.Disabled;
            }
            else if (status.Equals(ServiceBusEntityStatus.SendDisabled))
            {
                this.EntityStatus = Models.EntityStatus.SendDisabled;
            }
            else if (status.Equals(ServiceBusEntityStatus.ReceiveDisabled))
            {
                this.EntityStatus = Models.EntityStatus.ReceiveDisabled;
            }
            else
            {
                // Keeps the model usable if the SDK adds a status this code does not know.
                this.EntityStatus = Models.EntityStatus.Unknown;
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }


        /// <summary>
        /// Gets or sets the entity status.
        /// </summary>
        /// <value>The entity status.</value>
        public EntityStatus EntityStatus { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>The status.</value>
        public string Status
        {
            get
            {
                // Display text; Send and Receive Disabled get spaces, which differ from the enum
                // names.
                switch (this.EntityStatus)
                {
                    case Models.EntityStatus.Active:
                        return "Active";
                    case Models.EntityStatus.Disabled:
                        return "Disabled";
                    case Models.EntityStatus.SendDisabled:
                        return "Send Disabled";
                    case Models.EntityStatus.ReceiveDisabled:
                        return "Receive Disabled";
                    default:
                        return "Unknown";
                }
            }
        }

        /// <summary>
        /// Gets the status icon.
        /// </summary>
        /// <value>The status icon.</value>
        public string StatusIcon
        {
            get
            {
                // Disabled is the only state shown as an error; every state that is neither Active
                // nor Disabled gets the warning icon.
                if (this.EntityStatus == Models.EntityStatus.Disabled)
                {
                    return "far fa-times-circle text-danger";
                }

                return this.EntityStatus == Models.EntityStatus.Active
                    ? "far fa-check-circle text-success"
                    : "far fa-exclamation-triangle text-warning";
            }
        }
    }
}
