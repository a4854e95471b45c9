/*
 * Serves the login page with status 401 unless a username is given that fails the comparison with
 * the current identity's name, in which case it redirects home.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.WebClientCore;

namespace Gallerel.WebClientCore.Controllers
{
    public class AccountController : Controller
    {
        [AllowAnonymous] // "Allow all, without Authorize attribute".
        public ActionResult Login(string? username)
        {
            Response.StatusCode = 401; // UNAUTHORIZED

            if (!string.IsNullOrWhiteSpace(username) && !Libraries.Common.Generic.Strings.Compare(username, this.User.Identity.Name, true))
            {
                // The redirect result replaces the 401 set above with its own status.
                return RedirectToAction("Index", "Home");
            }

            return View(); // Goto View /Account/Login.cshtml.
        }
    }
}
