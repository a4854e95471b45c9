/*
 * Returns a description of the running agent at GET Information. It reports the file and product
 * versions read from the entry assembly's file, the install directory, the machine name and the
 * account the process runs under. The result is the single item of a collection response.
 */
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Information;
using Gallerel.Libraries.Agent.Dtos.Mustache;
using System.Diagnostics;
using System.Reflection;

namespace Gallerel.Libraries.Agent.Controllers;

[ApiController]
[Route("Information")]
public class InformationController : ControllerBase
{
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(InformationDto))]
    public ActionResult<ApiCollectionDto> Get()
    {
        // Assembly Information
        var assembly = Assembly.GetEntryAssembly();
        // Location is the entry assembly's file path. GetDirectoryName takes its folder for
        // Runtime Path, and the same path feeds the version lookup.
        string directoryName = Path.GetDirectoryName(assembly.Location);
        FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);

        var dto = new InformationDto
        {
           Type = ArtifactType.WindowsService,
           Version = versionInfo.FileVersion,
           Properties = new Dictionary<string, string>
           {
               { "Agent Name", "Gallerel.Agent"},
               { "Build Information", versionInfo.ProductVersion },
               { "Host", Environment.MachineName },
               { "Runtime Path", directoryName },
               { "Service Account", string.IsNullOrEmpty(Environment.UserDomainName) ? Environment.UserName : Environment.UserDomainName + "\\" + Environment.UserName}
           },
        };

        string clientETag = string.Empty;

        if (HttpContext.Request.Headers.TryGetValue( "If-None-Match", out var eTags ))
        {
            clientETag = eTags.ToArray().FirstOrDefault() ?? string.Empty;
        }

        HttpContext.Response.ContentType = "application/json";

        var objItem = new ItemDto() { Data = dto };
        var apiCollectionDto = new ApiCollectionDto()
        {
            Collection = new CollectionDto()
            {
                Items = new List<ItemDto>() { objItem }
            }
        };

        return Ok(apiCollectionDto);
    }
}
