/*
 * A repository item page model that adds a nullable Id to the breadcrumb title and permissions.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models;

public class RepositorySystemViewModel(string? breadcrumbPageTitle) : RepositoryItemViewModel(breadcrumbPageTitle)
{
    public int? Id { get; set; }
}
