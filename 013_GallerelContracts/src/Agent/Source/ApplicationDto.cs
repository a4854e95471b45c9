using System.Text.Json.Serialization;

namespace Gallerel.Contracts.Agent.Source
{
    /// <summary>
    /// Adapter/RabbitMQ application.
    /// </summary>
    public class ApplicationDto
    {
        /// <summary>
        /// ApplicationId. If 0, create new else it will be overwritten.
        /// </summary>
        public required int ApplicationId { get; set; }

        /// <summary>
        /// Application Source Name.
        /// </summary>
        public required string Name { get; set; }

        /// <summary>
        /// Application Source Description.
        /// </summary>
        public string Description { get; set; }
    }
}
