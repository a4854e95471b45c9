/*
 * Maps attribute-routed Web API actions first, then a convention route of
 * api/{controller}/{action}/{id} with an optional id.
 */
using System.Web.Http;

namespace Gallerel.UpdateClient
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API configuration and services
            config.MapHttpAttributeRoutes();

            // The URL names the action, so several actions on one controller can share an HTTP
            // verb.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
                );
        }
    }
}
