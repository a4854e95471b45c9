/*
 * Builds admin edit pages: each private helper awaits a model from _repositoryService for the
 * nullable id, handing over ViewBag, then renders a view named by full path.
 */
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Gallerel.WebClientCore.Controllers;

public partial class AdminController : Controller
{
    private async Task<ActionResult> EditBPM(int? id)
    {
        dynamic model = await _repositoryService.EditBPM(id, ViewBag);

        // A full path selects this view whichever public action calls the helper.
        return View("~/Views/Admin/BPM.cshtml", model);
    }

    private async Task<ActionResult> EditContract(int? id)
    {
        dynamic model = await _repositoryService.EditContract(id, ViewBag);

        return View("~/Views/Admin/Contract.cshtml", model);
    }

    private async Task<ActionResult> EditCustomField(int? id)
    {
        dynamic model = await _repositoryService.EditCustomField(id, ViewBag);

        // The model is dynamic, so the view's expected shape is not checked at compile time.
        return View("~/Views/Admin/CustomField.cshtml", model);
    }
}
