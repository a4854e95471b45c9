/*
 * Standard edit modal with an artifact renaming switch and an id prefix for that block.
 */
namespace Gallerel.WebClientCore.Models.Modals
{
    public class StandardArtifactRenamingEditModal : StandardEditModal
    {
        public StandardArtifactRenamingEditModal() : base()
        {
            // Starts the prefix as empty, so it is not null unless a caller sets it so.
            this.NameIdPrefix = string.Empty;
        }

        /// <summary>
        /// Will ArtifactRenaming visibility be active...
        /// </summary>
        public bool ArtifactRenaming { get; set; }

        /// <summary>
        /// Enter a prefix to be given to all ids displayed in the ArtifactRenaming-block. Useful when displaying multiple ArtifactRenaming.
        /// </summary>
        public string NameIdPrefix { get; set; }
    }
}
