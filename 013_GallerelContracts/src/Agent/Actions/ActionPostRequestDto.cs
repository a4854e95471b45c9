using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Gallerel.Contracts.Agent.Actions
{
    /// <summary>
    /// A request dto to post action information to backend.
    /// </summary>
    public class ActionPostRequestDto
    {
        /// <summary>
        /// The name of the resource.
        /// </summary>
        public required string ResourceName { get; set; }

        /// <summary>
        /// The name of the application.
        /// </summary>
        public required string ApplicationName { get; set; }

        /// <summary>
        /// The name of the parent category.
        /// </summary>
        public required string CategoryName { get; set; }

        /// <summary>
        /// Any data that is needed for the action toPOST
        /// </summary>
        public string? Data { get; set; }

        /// <summary>
        /// The command of a Save post, for an action that Saves more than one way (e.g. "InactivateWorkflow").
        /// </summary>
        public string? ActionCommand { get; set; }

    }
}
