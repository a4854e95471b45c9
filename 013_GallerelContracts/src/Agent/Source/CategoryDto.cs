using System.Text.Json.Serialization;

namespace Gallerel.Contracts.Agent.Source
{
    /// <summary>
    /// Adapter/RabbitMQ category.
    /// </summary>
    public class CategoryDto
    {
        /// <summary>
        /// CategoryId. If 0, create new else it will be overwritten.
        /// </summary>
        public required int CategoryId { get; set; }

        /// <summary>
        /// Category Name.
        /// </summary>
        public required string Name { get; set; }

        /// <summary>
        /// Category Description.
        /// </summary>
        public string Description { get; set; }
    }
}
