using Microsoft.AspNetCore.Mvc.Rendering;
using Gallerel.WebClientCore.Helpers;

namespace Gallerel.WebClientCore.Extensions;

/// <summary>
/// Which of the layout's modals a page has: the repository items' Mermaid and Full Details modals on the repository,
/// administration and log pages (those that link the repository bundle), the Mapify modal there too where Mapify is
/// active. The layout renders them by these, and the Mapify and Mermaid buttons show only where their modal is.
/// </summary>
public static class PageModalExtensions
{
    public static bool IsRepositoryPage(this IHtmlHelper helper) =>
        helper.ViewContext.RouteData.Values["controller"]?.ToString() is "Repository" or "Admin" or "Log";

    public static bool HasMapifyModal(this IHtmlHelper helper) =>
        helper.IsRepositoryPage() && helper.IsPartActive(GallerelFeatures.Mapify);
}
