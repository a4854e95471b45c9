using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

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
            ViewBag.Icon = type switch
            {
                ConfigItemTypes.Service => "fa-gear",
                ConfigItemTypes.Contract => "fa-handshake",
                ConfigItemTypes.MessageType => "fa-file",
                ConfigItemTypes.EndPoint => "fa-sign-in-alt",
                ConfigItemTypes.System => "fa-cube",
                _ => "fa-cube"
            };
            ViewBag.Href = Url.Content($"~/Repository/{type}/{resource.GetItemId()}");
            return View(resource);
        }
    }
}
