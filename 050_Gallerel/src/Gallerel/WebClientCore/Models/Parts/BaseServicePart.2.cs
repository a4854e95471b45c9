/*
 * Holds a service part's display name, Angular model and the names of its edit manager, selector
 * and icon helper.
 */
namespace Gallerel.WebClientCore.Models.Parts;

public class BaseServicePart
{
   public string DisplayName { get; set; } = null!;
   public string NgModel { get; set; } = null!;
   public string EditServiceManager { get; set; } = null!;
   public string SelectDirectorServices { get; set; } = null!;
   public string IconHelper { get; set; } = null!;
}
