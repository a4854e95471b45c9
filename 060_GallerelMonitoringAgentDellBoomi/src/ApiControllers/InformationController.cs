using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;

namespace Gallerel.MonitoringAgent.DellBoomi.App.ApiControllers;

[Route("api/Information")]
[Authorize]
public class InformationController : ControllerBase
{
    // GET /api/Information
    [HttpGet]
    public IActionResult Get() {
        // Build product version from .NET assembly
        var assembly = Assembly.GetEntryAssembly();
        // Location is empty for single-file published apps, which would make both the runtime path
        // and version lookup fail.
        var assemblyFileLocation = assembly.Location;
        var path = Path.GetDirectoryName(assemblyFileLocation);

        var fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
        var information = new Information {
            // Components shall have type property with value "ArtifactType.MonitoringAgent"
            Type = ArtifactType.MonitoringAgent,
            Version = fileVersionInfo.FileVersion,
            // Properties shall be a collection of agent properties
            Properties = new Dictionary<string, string> {
                {
                    "Agent Name", "GallerelAgent - Boomi"
                },
                {
                    "Build Information", fileVersionInfo.ProductVersion
                },
                {
                    "Host", System.Environment.MachineName
                },
                {
                    "Runtime Path", path
                },
                {
                    "Service Account", WindowsIdentity.GetCurrent().Name
                }
            }
        };

        // Set ETag

        // Check if the request contains the If-None-Match header
        var etag = string.Empty;
        // Only the first If-None-Match value is compared, and the comparison is exact string
        // equality. A list of tags or a weak tag will never match.
        if (HttpContext.Request.Headers.TryGetValue("If-None-Match", out var headerNoneMatch))
            etag = headerNoneMatch.ToArray().FirstOrDefault() ?? string.Empty;

        // Create hash of the instance
        var hashValue = ETagCreator.CreateETag(information);

        // Compare ETag
        if (!string.IsNullOrEmpty(etag))
            // If it matches, return 304 Not Modified
            if (hashValue == etag) {
                // A 304 must repeat the ETag so clients keep their cached copy tied to the same
                // tag.
                HttpContext.Response.Headers["ETag"] = hashValue;

                return StatusCode(304); // Not Modified
            }

        // Set response and content type
        HttpContext.Response.ContentType = "application/json";
        // The tag is a hash of the information object, so it changes whenever version, host, path
        // or service account changes.
        HttpContext.Response.Headers["ETag"] = hashValue;

        // Wrap it in the ApiCollection object
        var apiCollection = new ApiCollection {
            Collection = new Collection {
                Items = new List<Item> {
                    new() {
                        // Adding the information object to the collection
                        Data = information
                    }
                }
            }
        };
        return Ok(apiCollection);
    }
}
