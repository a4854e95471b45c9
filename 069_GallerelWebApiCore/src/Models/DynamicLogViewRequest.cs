namespace Gallerel.WebAPICore.Models
{
    /// <summary>
    /// Request parameters for getting a dynamic diagram from a LogView search.
    /// </summary>
    public class DynamicLogViewRequest
    {
        /// <summary>
        /// The id of the LogView to search.
        /// </summary>
        public int LogViewId { get; set; }

        /// <summary>
        /// Json object of search criterias.
        /// </summary>
        public string SearchJson { get; set; } = string.Empty;

        /// <summary>
        /// Diagram mode: "Participants" or "Direction".
        /// </summary>
        public string DiagramMode { get; set; } = "Participants";
    }
}
