/*
 * Sets up MVC routing. Requests for .axd resources skip routing and go to their handlers. Other
 * paths map to controller/action/id, defaulting to Home/Index with an optional id. Controllers are
 * resolved in the Gallerel.UpdateClient namespace.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace Gallerel.UpdateClient
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new
                {
                    controller = "Home",
                    action = "Index",
                    id = UrlParameter.Optional
                },
                namespaces: new[]
                {
                    "Gallerel.UpdateClient"
                }
            );
        }
    }
}
