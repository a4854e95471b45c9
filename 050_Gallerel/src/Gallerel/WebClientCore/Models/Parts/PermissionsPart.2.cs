using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Options for the permissions partial.
    /// </summary>
    public class PermissionsPart
    {

        /// <summary>
        /// Selects which message view the permissions apply to.
        /// </summary>
        public MessageViewType ViewType { get; set; }
        /// <summary>Set to true to disable all actions and controls inside the partial page.</summary>
        public bool ReadOnly { get; set; }
    }
}
