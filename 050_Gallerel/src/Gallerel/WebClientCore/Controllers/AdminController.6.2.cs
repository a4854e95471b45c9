/*
 * Serves the admin pages for maps, domains and BPM flows. Each action fetches an API collection
 * through the data service, turns an error the collection reports into an exception, and copies
 * fields of the first returned record into ViewBag for the view. Map and BPM show a 404 partial on
 * failure, Domain a 500 partial. For Map and BPM a null id picks the add view and any id the edit
 * view.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models.Error;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebClientCore.Extensions;
using System.Collections.Generic;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Authorization;
using Gallerel.WebClientCore.Helpers;
using Gallerel.Libraries.Model;
using Microsoft.AspNetCore.Http;
using Gallerel.WebClientCore.Services;
using Newtonsoft.Json;

namespace Gallerel.WebClientCore.Controllers
{
    // Map, Domain and BPM actions moved out of AdminController.SystemAndDiagrams.cs: they need types found nowhere (see the csproj).
    public partial class AdminController
    {
        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public async Task<ActionResult> Map(int? id)
        {
            // The fetch, the error check and the ViewBag fill share one try, so an exception from
            // any of them ends in the 404 partial rather than the editor.
            try
            {
                var collection = await _getDataService.GetDataInApiCollection<ApiItemEmbedded<UserSet>>(GetRestricted(urlTemplates.ArtifactSets.PostArtifactSetUsingGET, UrlParameter.Optional));

                if (collection?.Collection?.Error != null)
                {
                    // When the API sends no message, this fixed text reaches the error view
                    // through the exception.
                    throw new Exception(collection.Collection.Error.Message ?? "Failed to fetch User Sets");
                }

                // Only the first item's first record is used; an empty result leaves both defaults
                // null without raising an error.
                var set = collection?.Collection?.Items.FirstOrDefault()?.Data.FirstOrDefault();
                ViewBag.DefaultUserSetId = set?.UserSetId;
                ViewBag.DefaultUserSetName = set?.Name;
            }
            catch (Exception exception)
            {
                var errorViewModel = exception.CreatePartialViewError404FromException(true, "Map Not Found", new List<string>(), "");

                ViewBag.UseLayout = true;
                return PartialView("Error/404", errorViewModel);
            }

            ViewBag.Id = id;

            if (id == null) // Create
            {
                // A new map starts from this single empty root element; an edit gets no XmlData
                // from this action.
                ViewBag.XmlData = "<root/>";
            }

            // No id means add and any id means edit; the id is not checked against the fetched
            // user set.
            if (id == null)
            {
                return View("Map Add");
            }
            else
            {
                return View("Map Edit");
            }
        }
        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public async Task<ActionResult> Domain(int? id)
        {
            try
            {
                var domainCollection = await _getDataService.GetDataInApiCollection<ApiItemEmbedded<Domain>>(GetRestricted(urlTemplates.Domains.PostDomainUsingGET, UrlParameter.Optional));

                if (domainCollection?.Collection?.Error != null)
                {
                    throw new Exception(domainCollection.Collection.Error.Message ?? "Failed to fetch Domains.");
                }

                var domain = domainCollection?.Collection?.Items.FirstOrDefault()?.Data.FirstOrDefault();

                // With no domain the five entries are nulled explicitly; IsLocal is true only when
                // a domain came back.
                if (domain == null)
                {
                    ViewBag.Id = null;
                    ViewBag.Uri = null;
                    ViewBag.Name = null;
                    ViewBag.Users = null;
                    ViewBag.IsLocal = null;
                }
                else
                {
                    ViewBag.Id = domain.UserDomainId;
                    ViewBag.Uri = domain.Uri;
                    ViewBag.Name = domain.UserDomainName;
                    ViewBag.Users = domain.Users;
                    ViewBag.IsLocal = true;
                }

                // The nullable id is passed as the view model, and the view takes the action's
                // name because none is given.
                return View(id);
            }
            catch (Exception exception)
            {
                // Unlike Map and BPM, a failure here renders the 500 partial under Error/Error.
                ViewBag.UseLayout = true;

                var error = exception.CreatePartialViewError500FromException(true, "Failed to fetch Domains", new List<string>(), "");
                return PartialView("Error/Error", error);
            }
        }
        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public async Task<ActionResult> BPM(int? id)
        {
            try
            {
                var collection = await _getDataService.GetDataInApiCollection<ApiItemEmbedded<UserSet>>(GetRestricted(urlTemplates.ArtifactSets.PostArtifactSetUsingGET, UrlParameter.Optional));

                if (collection?.Collection?.Error != null)
                {
                    throw new Exception(collection.Collection.Error.Message ?? "Failed to fetch User Sets");
                }

                // Same lookup and fallback as Map, but no starting XmlData is set.
                var set = collection?.Collection?.Items.FirstOrDefault()?.Data.FirstOrDefault();
                ViewBag.DefaultUserSetId = set?.UserSetId;
                ViewBag.DefaultUserSetName = set?.Name;
            }
            catch (Exception exception)
            {
                var errorViewModel = exception.CreatePartialViewError404FromException(true, "BPM Flow Not Found", new List<string>(), "");

                ViewBag.UseLayout = true;
                return PartialView("Error/404", errorViewModel);
            }

            ViewBag.Id = id;

            if (id == null)
            {
                return View("BPM Add");
            }
            else
            {
                return View("BPM Edit");
            }
        }
    }
}
