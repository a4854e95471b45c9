/*
 * A resource plus a breadcrumb title, both null until assigned.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models;

public class ResourceViewModel
{
    public string BredcrumbPageTitle { get; set; }
    public Resource Resource { get; set; }
}
