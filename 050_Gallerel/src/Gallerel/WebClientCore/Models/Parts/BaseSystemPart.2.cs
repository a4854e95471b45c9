/*
 * Holds a system part's display name, Angular model, edit manager and selector names, plus its
 * create/modify permissions.
 */
namespace Gallerel.WebClientCore.Models.Parts;

public class BaseSystemPart
{
   public string DisplayName { get; set; } = null!;
   public string NgModel { get; set; } = null!;
   public string EditSystemManager { get; set; } = null!;
   public string SelectDirectorSystems { get; set; } = null!;
   public PermittedCreateOrModify PermittedCreateOrModify { get; set; } = null!;
}
