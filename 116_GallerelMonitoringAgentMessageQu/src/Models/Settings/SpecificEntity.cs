namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings
{
    using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
    using Newtonsoft.Json;

    /// <summary>
    /// Class SpecificEntity.
    /// Implements the <see cref="QuotaTimeLimit" />
    /// </summary>
    /// <seealso cref="QuotaTimeLimit" />
    public class SpecificEntity : QuotaTimeLimit
    {
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the name of the service bus.
        /// </summary>
        /// <value>The name of the service bus.</value>
        public string ServiceBusName { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SpecificEntity"/> exist.
        /// </summary>
        /// <value><c>true</c> if exist; otherwise, <c>false</c>.</value>
        [JsonIgnore]
        public bool Exists { get; set; }

        /// <summary>
        /// Gets or sets the application identifier.
        /// </summary>
        /// <value>The application identifier.</value>
        [JsonIgnore]
        public int ApplicationId { get; set; }
    }
}
