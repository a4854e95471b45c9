using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Gallerel.WebClientCore.Models;

namespace Gallerel.WebClientCore.ViewComponents
{
    /// <summary>A page's header (the integration page's overview): its title, as markup, in the heading size given.</summary>
    public class NewPageHeader : ViewComponent
    {
        public IViewComponentResult Invoke(string pageTitle, TitleSize titleSize = TitleSize.H2)
        {
            ViewBag.Level = (int)titleSize;
            return View(new HtmlString(pageTitle));
        }
    }
}
