using Gallerel.Contracts.Agent.Mustache.Interfaces;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Contracts.Agent.Mustache
{
    /// <summary>
    /// A DTO that represents an Agent Action.
    /// </summary>
    [Serializable]
    public class ActionDto
    {
        /// <summary>
        /// The unique identifier for the action.
        /// </summary>
        public Guid ActionId { get; set; }

        /// <summary>
        /// The technical name of the action.
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// The display name of the action.
        /// </summary>
        public string? DisplayName { get; set; }

        /// <summary>
        /// The description of the action.
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// The method to use to execute the action.
        /// </summary>
        public string? Method { get; set; }

        /// <summary>
        /// The input fields required to execute the action.
        /// </summary>
        public List<FieldDto>? Fields { get; set; }
    }
}
