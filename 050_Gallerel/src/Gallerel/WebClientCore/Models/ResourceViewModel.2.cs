/*
 * Holds a resource and the breadcrumb title for its page.
 */
namespace Gallerel.WebClientCore.Models;

public class ResourceViewModel
{
   public string BredcrumbPageTitle { get; set; } = null!;

   public Libraries.Model.Config.Resource Resource { get; set; } = null!;
}
