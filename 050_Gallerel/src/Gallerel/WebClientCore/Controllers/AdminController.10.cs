/*
 * Admin edit pages for an endpoint and a domain, each built by the repository service from an
 * optional id and rendered through a fixed view path.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.Core.Services.Http;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models.Admin;
using Gallerel.WebClientCore.Services;

namespace Gallerel.WebClientCore.Controllers;

public partial class AdminController : Controller
{
    public async Task<ActionResult> EndPoint(int? id)
    {
        // ViewBag is passed by reference, so any entries the service adds reach the view.
        var viewModel =
            await this._repositoryService.EditEndPoint(id, this.ViewBag);

        return View("~/Views/Admin/EndPoint.cshtml", viewModel);
    }

    public async Task<ActionResult> Domain(int? id)
    {
        var viewModel = await this._repositoryService.EditDomain(id, this.ViewBag);

        return View("~/Views/Admin/Domain.cshtml", viewModel);
    }
}
