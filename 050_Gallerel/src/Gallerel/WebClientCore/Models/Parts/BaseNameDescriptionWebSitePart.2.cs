/*
 * Holds a display name, Angular model, NInUse value and create/modify permissions for a part.
 */
namespace Gallerel.WebClientCore.Models.Parts;

public class BaseNameDescriptionWebSitePart
{
   public string DisplayName { get; set; } = null!;
   public string NgModel { get; set; } = null!;
   public string NInUse { get; set; } = null!;
   public PermittedCreateOrModify PermittedCreateOrModify { get; set; } = null!;
}
