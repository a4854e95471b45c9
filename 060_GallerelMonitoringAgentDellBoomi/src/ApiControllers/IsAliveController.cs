using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.DellBoomi.App.Controllers;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration;

namespace Gallerel.MonitoringAgent.DellBoomi.App.ApiControllers;

/// <summary>
/// The is-alive controller.
/// </summary>
[Route("api/[controller]")]
[ApiController]
[Authorize]
public class IsAliveController : BaseController
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="IsAliveController" /> class.
    /// </summary>
    /// <param name="settingsService">The settings service.</param>
    /// <param name="viewRenderService">The view render service.</param>
    public IsAliveController(ISettingsService<SettingsModel> settingsService,
        IViewRenderService viewRenderService) : base(settingsService, viewRenderService)
    {
    }

    /// <summary>
    /// Reports that the agent is alive.
    /// </summary>
    /// <returns>Always true.</returns>
    [HttpGet]
    public bool Get()
    {
        // Reaching this line already proves the agent is serving requests and the caller passed
        // the [Authorize] check, since unauthenticated requests are rejected before the action
        // runs. No further state is checked, so the response body is always JSON true.
        return true;
    }
}
