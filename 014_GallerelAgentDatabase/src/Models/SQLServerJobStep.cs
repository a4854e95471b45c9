/*
 * Identifies one job step for System.Text.Json: owning job id, step number and technical id. The
 * id's JSON name is a capital "Id", unlike the camel-case "jobId" and "number".
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Database.Models
{
    public class SQLServerJobStep
    {
        /// <summary>
        /// Gets or sets the job id reference for this step.
        /// </summary>
        [JsonPropertyName("jobId")]
        public string? JobId { get; set; }

        /// <summary>
        /// Gets or sets the number reference for this step.
        /// </summary>
        [JsonPropertyName("number")]
        public int Number { get; set; }

        /// <summary>
        /// Gets or sets the technical id this step.
        /// </summary>
        [JsonPropertyName("Id")]
        public string? Id { get; set; }
    }
}
