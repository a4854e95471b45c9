namespace Gallerel.Agent.Core.Models
{
    /// <summary>
    /// The body of an agent's POST action: the resource it acts on and the action's own data.
    /// </summary>
    public class ActionPostRequest
    {
        public string ResourceName { get; set; }

        public string CategoryName { get; set; }

        public string ApplicationName { get; set; }

        /// <summary>
        /// The action's data, as text (JSON for the edit forms).
        /// </summary>
        public string? Data { get; set; }
    }
}
