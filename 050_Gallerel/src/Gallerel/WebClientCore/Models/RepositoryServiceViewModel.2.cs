/*
 * Service page model that adds nothing to the repository item view model.
 */
namespace Gallerel.WebClientCore.Models
{
   public class RepositoryServiceViewModel(string breadcrumbPageTitle) : RepositoryItemViewModel(breadcrumbPageTitle)
   {
   }
}
