/*
 * System page model that adds an optional numeric id to the repository item view model.
 */
namespace Gallerel.WebClientCore.Models;

public class RepositorySystemViewModel(string breadcrumbPageTitle) : RepositoryItemViewModel(breadcrumbPageTitle)
{
   public int? Id { get; set; }
}
