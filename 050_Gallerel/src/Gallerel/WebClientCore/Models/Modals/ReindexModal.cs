/*
 * Settings for the reindex modal and which indexes it targets.
 */
using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals
{
    /// <summary>
    /// ViewModel to Reindex all indexed Log Events
    /// </summary>
    public class ReindexModal : EditModal
    {
        public bool ForSearchFields { get; set; }

        /// <summary>
        /// Message types are on by default, while search fields must be turned on.
        /// </summary>
        public bool ForMessageTypes { get; set; } = true;
    }
}
