using System.Text.Json.Serialization;

namespace Gallerel.Contracts.Agent.Source
{
    /// <summary>
    /// Adapter/RabbitMQ Resource (Queue, Receive Location etc).
    /// </summary>
    public class ResourceDto
    {
        /// <summary>
        /// The name of the resource.
        /// </summary>
        public required string Name { get; set; }

        /// <summary>
        /// The description of the service.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The CategoryId value
        /// </summary>
        public int CategoryId { get; set; }

        /// <summary>
        /// The ApplicationId.
        /// </summary>
        public int ApplicationId { get; set; }

        /// <summary>
        /// The status of the service. 
        /// </summary>
        public required ResourceStatusCodeDto StatusCode { get; set; }

        /// <summary>
        /// Optional descriptive text of the service.
        /// </summary>
        public string LogText { get; set; }

        /// <summary>
        /// Optional application-specific error code for the service.
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// Serializes the object to a string.
        /// </summary>
        /// <returns>The serialized string representation.</returns>
        public override string ToString()
        {
            // Enum.GetName returns null for a numeric value with no named member, so StatusCode
            // then prints as ''.
            return $"Name='{Name}', Description=='{Description}', ApplicationId=='{ApplicationId}', CategoryId=='{CategoryId}', StatusCode=='{Enum.GetName(typeof(ResourceStatusCodeDto), StatusCode)}', LogText=='{LogText}', ErrorCode=='{ErrorCode}'";
        }
    }
}
