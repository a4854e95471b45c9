using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.WebClientCore.Extensions;

namespace Gallerel.WebClientCore.ViewComponents
{
    /// <summary>
    /// A repository item as a pill (the integration page's overview): its type's icon (the sidebar's) and its name (its
    /// renaming where it has one), linked to the item's page.
    /// </summary>
    public class ArtifactPill : ViewComponent
    {
        public IViewComponentResult Invoke(IRepositoryItem resource)
        {
            var type = resource.GetConfigItemType();
            ViewBag.Icon = HtmlExtensions.GetIcon(resource.GetItemType());
            ViewBag.Href = Url.Content($"~/Repository/{type}/{resource.GetItemId()}");
            return View(resource);
        }
    }
}
