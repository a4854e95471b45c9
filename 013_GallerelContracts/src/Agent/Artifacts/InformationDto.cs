using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Contracts.Agent.Artifacts
{
    /// <summary>
    /// DTO that represents information about an artifact.
    /// </summary>
    [Serializable]
    public class InformationDto
    {
        /// <summary>
        /// The Artifact Type.
        /// </summary>
        public ArtifactType Type { get; set; }

        /// <summary>
        /// Represents the artifact version.
        /// </summary>
        public string? Version { get; set; }

        /// <summary>
        /// Dictionary for any optional properties that are needed to describe the artifact.
        /// Each Agent has its own set of properties that are relevant to the artifact and can be used to handle
        /// specific rules, calculations and actions accordingly.
        /// </summary>
        public Dictionary<string, string>? Properties { get; set; }

        /// <summary>
        /// Represents a collection of errors.
        /// </summary>
        public Dictionary<string, string>? Errors { get; set; }
    }
}
