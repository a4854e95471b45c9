/*
 * Base for repository item pages. It holds a breadcrumb title set by the constructor and a
 * permission helper that stays null until assigned.
 */
namespace Gallerel.WebClientCore.Models;

public class RepositoryItemViewModel : IRepositoryItemViewModel
{
    public string? BreadcrumbPageTitle { get; set; }

    public RepositoryItemViewModel(string? breadcrumbPageTitle)
    {
        BreadcrumbPageTitle = breadcrumbPageTitle;
    }
    public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
}
