using System.Text.Json.Serialization;

namespace Gallerel.Contracts.Agent.Source
{
    /// <summary>
    /// SourceDto Extensions
    /// </summary>
    [Flags]
    public enum SourceDtoExtensions
    {
        /// <summary>
        /// No extension available, this is the default value.
        /// </summary>
        None,

        /// <summary>
        /// Metrics enabled
        /// </summary>
        Metrics,

        /// <summary>
        /// Dynamic values enabled
        /// </summary>
        DynamicValues
    }

    /// <summary>
    /// Source information DTO.
    /// </summary>
    public class SourceDto
    {
        /// <summary>
        /// Represents a collection of applications.
        /// </summary>
        public List<ApplicationDto> Applications { get; set; } = new List<ApplicationDto>();

        /// <summary>
        /// Represents a collection of categories.
        /// </summary>
        public List<CategoryDto> Categories { get; set; } = new List<CategoryDto>();

        /// <summary>
        /// Represents a collection of resources.
        /// </summary>
        public List<ResourceDto> Resources { get; set; } = new List<ResourceDto>();

        /// <summary>
        /// Represents the environment name.
        /// </summary>
        public required string Environment { get; set; }

        /// <summary>
        /// Represents the server's name.
        /// </summary>
        public required string Server { get; set; }

        /// <summary>
        /// Represents the version number of the item.
        /// </summary>
        public required string Version { get; set; }

        /// <summary>
        /// Represents the agent's type.
        /// </summary>
        public string AgentType { get; set; }

        /// <summary>
        /// Represents any extensions that are supported.
        /// </summary>
        public SourceDtoExtensions Extensions { get; set; }

        /// <summary>
        /// Serializes the object to a string.
        /// </summary>
        /// <returns>The serialized string representation.</returns>
        public override string ToString()
        {
            string extensions = "Extensions=[";

            // None is 0, Metrics is 1 and DynamicValues is 2, so the two real flags are separate
            // bits and can be combined.
            if (this.Extensions.HasFlag(SourceDtoExtensions.Metrics))
            {
                // Every part ends with ", ", and the trailing separator is kept. Metrics alone
                // gives "Extensions=[Metrics=Yes, ]", and no flags give "Extensions=[]".
                extensions += "Metrics=Yes, ";
            }

            if (this.Extensions.HasFlag(SourceDtoExtensions.DynamicValues))
            {
                extensions += "DynamicValues=Yes, ";
            }

            extensions += "]";
            // Only the scalar fields and flags are printed, not the application, category or
            // resource lists.
            return $"Source information Agent Type='{this.AgentType}', Server='{this.Server}', Environment='{this.Environment}', Version='{this.Version}', {extensions}";
        }
    }
}
