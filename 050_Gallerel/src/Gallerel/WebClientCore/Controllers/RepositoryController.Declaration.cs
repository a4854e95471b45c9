using Microsoft.AspNetCore.Mvc;

namespace Gallerel.WebClientCore.Controllers;

public partial class RepositoryController : Controller
{
}
