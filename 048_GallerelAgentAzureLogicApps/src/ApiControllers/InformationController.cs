using System.Diagnostics;
using System.Security.Principal;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Contracts.Agent.ApiCollection;

namespace Gallerel.Agent.AzureLogicApps.ApiControllers
{
    [Route("Information")]
    [Authorize]
    public class InformationController : ControllerBase
    {
        [HttpGet]
        public IActionResult Get()
        {
            // The version, build information and runtime path all come from the entry assembly's
            // file on disk.
            var assemblyLocation = System.Reflection.Assembly.GetEntryAssembly()!;

            var currentLocation = Path.GetDirectoryName(assemblyLocation.Location);
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(assemblyLocation.Location);

            var information = new Information
            {
                Type = ArtifactType.AgentIdentity,
                Version = fileVersionInfo.FileVersion!,
                Properties = new Dictionary<string, string>
                {
                    {"Agent Name", "Logic Apps"},
                    {"Build Information", fileVersionInfo.ProductVersion!},
                    {"Host", Environment.MachineName},
                    {"Runtime Path", currentLocation!},
                    {"Service Account", WindowsIdentity.GetCurrent().Name}
                }
            };

            // Check if If-None-Match header exists
            var eTag = string.Empty;

            if (HttpContext.Request.Headers.TryGetValue("If-None-Match", out var headerValues))
            {
                // Only the first If-None-Match value is compared, and it is compared as an exact
                // string. A list of several ETags, or a weak "W/" form, will not match unless it
                // equals the generated value exactly.
                eTag = headerValues.ToArray().FirstOrDefault() ?? string.Empty; // Return the first value
            }

            // Create the etag for the object to get based on the object ("entity") itself
            var createETag = information.CreateETag();

            // An empty or missing header never produces 304. The ETag is computed from the
            // Information content, so a change of version, host, path or account gives a new tag.
            if (!string.IsNullOrEmpty(eTag) && createETag == eTag)
            {
                // The If-None-Match header exists and the eTag has not changed, tell the caller that everything is well ...
                // We dont pass back any content here, just an HTTP 304 status code
                HttpContext.Response.Headers.Add("ETag", createETag); // Pass back the generated eTag for the client to use next time ...

                // A 304 carries no body, but the ETag is still returned so the client keeps a
                // current validator.
                return StatusCode(304);
            }

            HttpContext.Response.ContentType = "application/json";
            // The ETag is set on every full response so that the next request can send it back in
            // If-None-Match.
            HttpContext.Response.Headers.Add("ETag", createETag); // Pass back the generated eTag for the client to use next time ...

            var result = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto>
                    {
                        new ItemDto
                        {
                            Data = information
                        }
                    }
                }
            };

            return Ok(result);
        }
    }
}
