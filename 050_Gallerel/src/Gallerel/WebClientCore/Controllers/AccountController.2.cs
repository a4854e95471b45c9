/*
 * Serves the anonymous login page with a 401 status, and redirects to Home/Index when a non-blank
 * username is given and Strings.Compare against the signed-in name returns false.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.Common.Generic;

namespace Gallerel.WebClientCore.Controllers;

public class AccountController : Controller
{
    [AllowAnonymous]
    public ActionResult Login(string username)
    {
        Response.StatusCode = StatusCodes.Status401Unauthorized;

        if (!string.IsNullOrWhiteSpace(username) && !Strings.Compare(username, User.Identity.Name, true))
        {
            return RedirectToAction("Index", "Home");
        }

        return View();
    }
}
