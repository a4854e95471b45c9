/*
 * Gives element ids the prefix "Modal-" inside a composite modal, and no prefix otherwise.
 */
namespace Gallerel.WebClientCore.Models.Parts
{
    public class ProfileCompositeWorkspacePart
    {
        public bool IsCompositeModal { get; set; }

        public string IdPrefix => IsCompositeModal ? "Modal-" : string.Empty;
    }
}
