/*
 * Registers MVC's HandleErrorAttribute as a global filter, applying it to every controller action.
 */
using System.Web.Mvc;

namespace Gallerel.UpdateClient
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
