/*
 * Panel base with a JS manager, a remove action and an artifact renaming switch.
 */
using Microsoft.AspNetCore.Html;
using Gallerel.Libraries.Model;

namespace Gallerel.WebClientCore.Models.Panels.Contracts
{
    public abstract class EditWithArtifactRenaming : BasePanel
    {
        /// <summary>
        /// A valid JS manager or not.
        /// </summary>
        public string JSManager { get; set; }

        public string RemoveButtonAction { get; set; }

        public bool ArtifactRenaming { get; set; }

        /// <summary>
        /// A null, empty or whitespace manager makes the panel read-only.
        /// </summary>
        public bool IsReadOnly { get { return string.IsNullOrWhiteSpace(this.JSManager); } }
    }
}
