/*
 * Edit modal for display fields, with a switch to turn off reordering.
 */
namespace Gallerel.WebClientCore.Models.Modals
{
    public class DisplayFieldsEditModal : StandardArtifactRenamingEditModal
    {
        public DisplayFieldsEditModal() : base()
        {
            // Sets the prefix to empty again after the base constructor has done so.
            this.NameIdPrefix = string.Empty;
        }

        public bool DisableReordering { get; set; }
    }
}
