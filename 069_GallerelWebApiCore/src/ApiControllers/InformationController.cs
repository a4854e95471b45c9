/*
 * Returns a single-item collection that describes the running Web API: artifact type, assembly
 * version, machine name, installation and entry paths, build information and maintenance-mode
 * state. The Information object is built on a cache miss, stored under a key made from the
 * controller and action names, and reused while that entry lasts. A change to the maintenance-mode
 * parameter therefore shows up only after a rebuild. The logger and the system parameter manager
 * are injected per call. Failures are logged with the request URI and returned as a 500 error
 * collection.
 */
namespace Gallerel.WebAPICore.ApiControllers
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Logging;

    using Gallerel.Libraries.AspNetCore.Extensions;
    using Gallerel.Libraries.AspNetCore.Helpers;
    using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
    using Gallerel.Libraries.Models.Generic.Artifacts;

    using ApiCache = Gallerel.Libraries.AspNetCore.Api.Cache;
    using ArtifactType = Gallerel.Libraries.Models.Generic.Artifacts.ArtifactType;
    using CachePriority = Gallerel.Libraries.AspNetCore.Api.CachePriority;
    using Version = Gallerel.Libraries.AspNetCore.Helpers.Version;

    /// <summary>
    /// The supported actions for getting Information about the WebAPI
    /// </summary>
    /// <seealso cref="ControllerBase" />
    [Route("WebAPI/Information")]
    [ApiController]
    public class InformationController : ControllerBase
    {
        /// <summary>Gets information for selected context.</summary>
        /// <returns>Returns information about the WebAPI
        /// 200 - Everything is OK
        /// 500 - If an error occurs
        /// </returns>
        [HttpGet]
        [ProducesResponseType(typeof(Information), 200)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> Index(
            [FromServices] ILogger<InformationController> logger,
            [FromServices] Gallerel.Libraries.Core.SystemParameterManager systemParameterManager)
        {
            try
            {
                //**********************************************************************
                // Get ResourceInstance from Cache if possible
                //**********************************************************************
                var cacheKey = $"{typeof(InformationController).FullName}.{nameof(Index)}";
                ApiCache apiCache = new ApiCache();
                // The key works out to
                // "Gallerel.WebAPICore.ApiControllers.InformationController.Index"; a miss gives
                // null, which triggers the rebuild below.
                var information = (Information)apiCache.Get(cacheKey);

                if (information == null)
                {
                    //Create Information object
                    information = new Information
                    {
                        Type = ArtifactType.Webapi,
                        Version = Version.GetExecutingAssemblyVersion(),
                        Properties = new Dictionary<string, string>()
                    };

                    information.Properties.Add("MachineName", Environment.MachineName);

                    // The assembly location is turned into a Uri and read back through LocalPath
                    // to get a plain file-system path before its directory is taken.
                    var assemblyPath = new Uri(Assembly.GetExecutingAssembly().Location).LocalPath;
                    information.Properties.Add("InstallationPath", System.IO.Path.GetDirectoryName(assemblyPath));

                    // InstallationPath comes from the executing assembly and PathName from the
                    // entry assembly; the two differ when this assembly is loaded by another
                    // executable.
                    information.Properties.Add("PathName", System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
                    information.Properties.Add("BuildInformation", Version.GetExecutingAssemblyProductVersion());

                    //**********************************************************************
                    // Display a warning if in Maintenance mode
                    // - Assumes the globalValue is always set (done upon startup in Clients)
                    //**********************************************************************
                    var maintenanceModeString = systemParameterManager.GetByKey(Libraries.Core.SystemParameterKeys.MaintenanceMode).Value;
                    // bool.TryParse accepts "true" or "false" in any letter case, with surrounding
                    // whitespace allowed. A value such as "1" or "yes" goes to the else branch and
                    // reports Unknown.
                    if (bool.TryParse(maintenanceModeString, out var maintenanceMode))
                    {
                        // Bool OK
                        if (maintenanceMode)
                        {
                            // Errors is created only when a warning is needed, so a healthy
                            // response can leave it unset.
                            information.Errors ??= new Dictionary<string, string>();

                            // Error for basic warning about Maintenance mode
                            information.Errors.Add("Maintenance mode", $"Note: This service is in maintenance mode (should only be in this state during update of Gallerel)");

                            information.Properties.Add("InMaintenanceMode", "true");
                        }
                        else
                        {
                            information.Properties.Add("InMaintenanceMode", "false");
                        }
                    }
                    else
                    {
                        // Not a valid bool
                        logger.LogError("Failed to get the Maintenance mode from database. MaintenanceMode value is:{maintenanceMode}", maintenanceModeString);

                        // Error for basic warning about Maintenance mode
                        information.Errors ??= new Dictionary<string, string>();
                        information.Errors.Add("Maintenance mode", $"Note: Failed to get the Maintenance mode value from database");

                        // Whatever maintenance state is recorded here, including Unknown, is
                        // cached with the rest of the object and repeated until the entry expires.
                        information.Properties.Add("InMaintenanceMode", "Unknown");
                    }

                    //*********************************************************************
                    // Save Artifact to cache
                    //*********************************************************************
                    apiCache.Add(cacheKey, information, CachePriority.NeverRemove, 3600);
                }

                //**********************************************************************
                // Enrich the result
                //**********************************************************************
                var collection = new Collection()
                {
                    Items =
                    [
                        new()
                        {
                            // The Information object is the only item in the returned collection.
                            Data = information
                        }
                    ]
                };

                // No caller parameters are passed, so the helper builds the response from the
                // request context and the collection alone.
                var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(this.HttpContext, collection);
                return Ok(apiCollection);
            }
            catch (Exception exc)
            {
                // The exception is wrapped in a 500 error collection, used for both the log line
                // and the response body.
                var error = ApiCollectionHelper.GetApiCollection(500, $"Error while trying to get the information for the WebAPI", exc);

                logger.LogError(exc, "Uri: '{InformationController_Index_RequestUri}', {InformationController_Index_ErrorMessage}", this.HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

                return StatusCode(500, error);
            }
        }
    }
}
