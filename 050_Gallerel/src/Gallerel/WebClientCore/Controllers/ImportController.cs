/*
 * Serves the import screens. Index renders the main import page with the requested port id placed
 * in ViewBag. Template returns the partial view holding the template for one import port, chosen
 * by its integer ImportPort value. Both actions require the Authenticated policy.
 */
using Gallerel.WebClientCore.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Models.Error;
using Gallerel.WebClientCore.Models;
using System;

namespace Gallerel.WebClientCore.Controllers
{
    public class ImportController : Controller
    {
        /// <summary>
        /// Shows the main page for Import.
        /// </summary>
        /// <param name="portId">Type of Port</param>
        [ViewBagActionFilter(Order = int.MinValue)]
        [Authorize(Policy = "Authenticated")]
        public ActionResult Index(int portId)
        {
            // The view reads the port id from ViewBag. The value is passed through unchecked, so
            // any integer the caller sends reaches the page.
            ViewBag.PortId = portId;

            return View();
        }

        /// <summary>
        /// Returns the template partial for one import port by comparing id against the integer
        /// values of ImportPort. Twelve ports are mapped, each to its own partial under
        /// Import/Template.
        /// </summary>
        [Authorize(Policy = "Authenticated")]
        public ActionResult Template(int id)
        {
            switch (id)
            {
                case (int)ImportPort.Users:
                    return PartialView("Import/Template/UserPartial");
                case (int)ImportPort.Roles:
                    return PartialView("Import/Template/RolePartial");
                case (int)ImportPort.Integrations:
                    return PartialView("Import/Template/IntegrationPartial");
                case (int)ImportPort.Services:
                    return PartialView("Import/Template/ServicePartial");
                case (int)ImportPort.EndPoints:
                    return PartialView("Import/Template/EndPointPartial");
                case (int)ImportPort.MessageTypes:
                    return PartialView("Import/Template/MessageTypePartial");
                case (int)ImportPort.Systems:
                    return PartialView("Import/Template/SystemPartial");
                case (int)ImportPort.Contracts:
                    return PartialView("Import/Template/ContractPartial");
                case (int)ImportPort.CustomFields:
                    return PartialView("Import/Template/CustomFieldPartial");
                // CustomUIElement is served by the partial named CustomMetaDataPartial, not by one
                // named after the port.
                case (int)ImportPort.CustomUIElement:
                    return PartialView("Import/Template/CustomMetaDataPartial");
                case (int)ImportPort.LogAgents:
                    return PartialView("Import/Template/LogAgentPartial");
                case (int)ImportPort.WikiArticles:
                    return PartialView("Import/Template/ArticlePartial");
                // An id matching none of the cases above throws NotImplementedException instead of
                // returning a view, so the caller gets an unhandled exception rather than an empty
                // template.
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
