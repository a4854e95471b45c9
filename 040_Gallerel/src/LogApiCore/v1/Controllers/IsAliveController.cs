using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Gallerel.LogApiCore.v1.Controllers;

/// <summary>
/// The agents call this before each batch and send only when the body reads true.
/// </summary>
[Route("api/[controller]")]
[AllowAnonymous]
public class IsAliveController : ControllerBase
{
    [HttpGet]
    public bool Get() => true;
}
