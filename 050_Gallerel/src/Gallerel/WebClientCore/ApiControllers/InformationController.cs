/*
 * Reports host details for the web client, such as machine name, install paths and build version,
 * together with any problems found when calling the backend API. Index builds an Information
 * object, runs TestWebApiAsync to collect reachability and product-key errors, and caches the
 * result under the request URI. The result goes back wrapped in a one-item Collection+JSON
 * response. Any exception becomes a logged 500 error collection.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts;
using System.Net.Http;
using System.Reflection;

namespace Gallerel.WebClientCore.ApiControllers
{
  /// <summary>
  /// The controller requires the Authenticated policy, but Index overrides this with
  /// AllowAnonymous.
  /// </summary>
  [Route("WebClient/Information")]
  [ApiController]
  [Authorize(Policy = "Authenticated")]
  public class InformationController : ControllerBase
  {

    /// <summary>
    /// Supplies the named HttpClient that TestWebApiAsync uses to call the backend.
    /// </summary>
    IHttpClientFactory ctl;

    public InformationController(IHttpClientFactory httpClientFactory)
    {
      ctl = httpClientFactory;
    }

    /// <summary>
    /// Return basic information about CORE
    /// </summary>
    /// <responseheaders ELMA-ApiVersion="API version for this Endpoint">{"Version", "Header value", "Description" : "Version of the API/EndPoint" }</responseheaders>
    /// <responseheaders ELMA-EndPointUri="URI for this EndPoint">{"Uri", "Header value", "Description" : "URI for this EndPoint" }</responseheaders>
    /// <responseheaders ELMA-RequestReceived="Datetime when Endpoint received the request">{"Datetime", "Header value", "Description" : "Datetime when EndPoint received the request" }</responseheaders>
    /// <responseheaders ELMA-ResponseSent="Datetime when Endpoint sent the response">{"Datetime", "Header value", "Description" : "Datetime when Endpoint sent the response" }</responseheaders>    

    [HttpGet]
    [ProducesResponseType(200, Type = typeof(Information))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [AllowAnonymous]
    public async Task<ActionResult<ApiCollection>> Index([FromServices] ILogger<InformationController> logger)
    {
      try
      {
				// The request URI string is the cache key, so the cached entry belongs to the
				// address the caller used.
				string cacheKey = HttpContext.GetRequestUriString().ToString();

				Cache local_cache = new Cache();
        var information = (Information)local_cache.Get(cacheKey);
				
        if (information == null)
        {
          // Runs only on a cache miss, when Get returns null.
          information = new Information()
          {
            Type = ArtifactType.ParticipatingIntegrationEndPoint,
            Version = Gallerel.Libraries.AspNetCore.Helpers.Version.GetExecutingAssemblyVersion(),
            Properties = new Dictionary<string, string>()
          };

          information.Properties.Add("MachineName", Environment.MachineName);

          // The Location path goes through Uri so that the local file-system form is taken before
          // the directory is extracted.
          var path = new Uri(Assembly.GetExecutingAssembly().Location).LocalPath;
          information.Properties.Add("InstallationPath", Path.GetDirectoryName(path));

          // Uses the entry assembly here, where InstallationPath uses the executing assembly, so
          // the two paths can differ.
          information.Properties.Add("PathName", Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));

          information.Properties.Add("BuildInformation", Gallerel.Libraries.AspNetCore.Helpers.Version.GetExecutingAssemblyProductVersion());

          Dictionary<string, string> errors = new Dictionary<string, string>();

          // Invoke the Core.API to see if it is alive and configured properly
          var result = await TestWebApiAsync();
          if (result != null)
          {
            foreach (var e in result)
              errors.Add(e.Key, e.Value);
          }

          // Errors is assigned only when a check failed; otherwise it keeps the Information
          // default.
          if (errors.Count > 0)
            information.Errors = errors;

					
					// Error results are cached along with the rest, so a failed check keeps being
					// reported for as long as the entry lives.
					local_cache.Add(cacheKey, information, CachePriority.Default, 3600);
				}

        var collection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Collection
        {
          Items = new List<Item>(1) {
            new Item()
            {
                Data = information
            }
          }
        });

        return Ok(collection);
      }
      catch (Exception ex)
      {
        // The error collection carries status 500 and the exception, and its message is also
        // written to the log.
        var error = ApiCollectionHelper.GetApiCollection(500, "Error while trying to get the information for the WebAPI", ex);
        logger.LogError(ex, "Uri: '{InformationController_Index_RequestUri}', {InformationController_Index_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
        return StatusCode(500, error);
			}
    }

    private async Task<Dictionary<string, string>> TestWebApiAsync()
    {
      // The relative paths below resolve against this named client's configuration.
      HttpClient client = ctl.CreateClient(HttpClientNames.ProductKeyValidationClient);

      Dictionary<string, string> errors = new Dictionary<string, string>();

      try
      {
        // A failed request, or a body that does not parse as a boolean, lands in the catch.
        var v = bool.Parse(await client.GetStringAsync("WebAPI/IsAlive"));
      }
      catch (Exception ex)
      {
        errors.Add("Can not query the WebAPI", "Error: " + ex.Message);
      }

      // This check is in its own try so it still runs when the IsAlive call failed.
      try
      {
        using HttpResponseMessage response = await client.GetAsync("api/Settings/IsValidProductKey");
        
         // No license
        if (response.StatusCode == System.Net.HttpStatusCode.UpgradeRequired)
        {
          errors.Add("Bad product key", "The product key is not valid");
        }
        else
        {
          // Any other non-success status throws here and is recorded under the same key by the
          // catch below.
          response.EnsureSuccessStatusCode();
        }
        
      }
      catch (Exception ex)
      {
        errors.Add("Bad product key", ex.Message);
      }

      // Report the errors, or null when there are none
      return (errors.Count > 0) ? errors : null;
    }
  }
}
