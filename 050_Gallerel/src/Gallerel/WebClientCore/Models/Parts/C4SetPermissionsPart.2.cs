/*
 * Carries the one flag that switches the C4 permissions view between display and edit.
 */
namespace Gallerel.WebClientCore.Models.Parts
{
    public class C4SetPermissionsPart
    {
        public bool ReadOnly { get; set; } = false;
    }
}
