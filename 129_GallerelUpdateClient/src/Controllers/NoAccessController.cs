/*
 * Renders the no-access page and hands the signed-in user's name to the view through
 * ViewBag.CurrentUser.
 */
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;

namespace Gallerel.UpdateClient.Controllers
{
    public class NoAccessController : Controller
    {
        public ActionResult Index()
        {
            try
            {
                var username = System.Web.HttpContext.Current.User.Identity.Name;
                ViewBag.CurrentUser = username;
            }
            catch
            {
                // Any failure while reading the identity is replaced by this configuration hint,
                // and the original exception and its details are dropped.
                throw new System.Exception("Verify the Windows Authentication in use for the IIS Application Pool, and that anonymous authentication is disabled on the Web Application");
            }

            return View();
        }
    }
}
