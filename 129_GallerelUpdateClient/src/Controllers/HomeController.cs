using System.Web.Mvc;
using Gallerel.UpdateClient.Helpers;

namespace Gallerel.UpdateClient.Controllers
{
    /// <summary>
    /// The start page (RouteConfig's default route): the customers and their installations from the settings file.
    /// </summary>
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return View(new AppJsonHelper(DataFolder.Root).GetCustomers());
        }
    }
}
