/*
 * An ASP.NET Core API controller that lets administrators list, read, edit and delete stored
 * monitoring agent configuration backups, refresh a backup's version from its stored
 * configuration, and download a backup as a zip. Every action reads or writes through the injected
 * backup manager, and each write passes it a fresh sequential GUID. Each action wraps its work in
 * a try/catch: an exception is logged with the request URI and becomes a 500 response carrying an
 * ApiCollection error. List also calls the private count helper to fill an extra response header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Mime;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Newtonsoft.Json;
using Microsoft.Net.Http.Headers;
using Gallerel.Libraries.Models.Generic;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models;
using Gallerel.Libraries.Model.Api.v1_0;
using System.Text;
using Microsoft.AspNetCore.Authorization;

namespace Gallerel.WebApiCore.ApiControllers
{
   /// <summary>
   /// Contains methods for handling Monitoring Agent Configuration Backups.
   /// </summary>
   [ApiController]
   [Route("api/MonitorAgentConfigurationBackups")]
   public class MonitorAgentConfigurationBackupsController : ControllerBase
   {
      /// <summary>
      /// Holds the same segment as the Route attribute, but the two are not linked, so changing one
      /// does not change the other.
      /// </summary>
      internal static string RoutePrefix = "MonitorAgentConfigurationBackups";

      /// <summary>
      /// The _logger
      /// </summary>
      private readonly ILogger<MonitorAgentConfigurationBackupsController> _logger;

      /// <summary>
      /// The only data access used by this controller; the GET actions use it to look up and count
      /// backups, and the write actions use it to save and delete them.
      /// </summary>
      private readonly MonitorAgentConfigurationBackupManager _monitorAgentConfigurationBackupManager;

      /// <summary>
      /// Initializes a new instance of the <see cref="MonitorAgentConfigurationBackupsController"/> class.
      /// </summary>
      public MonitorAgentConfigurationBackupsController(
         ILogger<MonitorAgentConfigurationBackupsController> logger,
         MonitorAgentConfigurationBackupManager monitorAgentConfigurationBackupManager)
      {
         // Both dependencies come from dependency injection and are only stored here.
         _logger = logger;
         _monitorAgentConfigurationBackupManager = monitorAgentConfigurationBackupManager;
      }

      /// <summary>
      /// Get all Monitoring Agent Configuration Backups.
      /// </summary>
      /// <param name="numberOfItems">Optional number of items to return. Default is 25 items.</param>
      /// <param name="page">Optional page default is 1.</param>
      /// <param name="monitorAgents">JSON string array of Monitoring Agent IDs to filter the result.</param>
      /// <param name="orderBy">JSON string with array of field name. Example: [ { \"Name\" : \"Desc\" } ]</param>
      /// <returns>ActionResult with ApiCollection</returns>
      [HttpGet("")]
      [ProducesResponseType(200, Type = typeof(IEnumerable<MonitorAgentConfigurationBackup>))]
      [ProducesResponseType(401, Type = typeof(Error))]
      [ProducesResponseType(500, Type = typeof(Error))]
      [Authorize(Policy = "Administrator")]
      public ActionResult<ApiCollection> List(int numberOfItems = 25, int page = 1, string monitorAgents = null, string orderBy = null)
      {
         // Any failure in this block, including malformed JSON in monitorAgents, ends in the catch
         // and becomes a 500 rather than a 400.
         try
         {
            var monitorAgentConfigurations = new List<MonitorAgentConfigurationBackup>();

            // Default values
            var numberOfItemsTotal = 0;
            var unfilteredNumberOfItemsTotal = 0;
            // A null filter means all agents are included; the manager and the count helper both
            // receive it unchanged.
            List<int> monitorAgentsFilter = null;

            if (!String.IsNullOrWhiteSpace(monitorAgents))
            {
               // Parses a JSON array of agent ids, for example "[3,7]" gives a list holding 3 and
               // 7; "[]" gives an empty list, which the count helper treats as no filter.
               monitorAgentsFilter = JsonConvert.DeserializeObject<List<int>>(monitorAgents);
            }

            // The filtered total excludes deleted backups and feeds both the pagination check and
            // the Pagination object in the response.
            numberOfItemsTotal = _monitorAgentConfigurationBackupManager.CountAll(
               includeDeleted: false, monitorAgentIds: monitorAgentsFilter);
            // When a filter is present this costs a second count query; without one the filtered
            // total is reused.
            unfilteredNumberOfItemsTotal = this.UnfilteredMonitorAgentConfigurationBackupCount(monitorAgentsFilter, numberOfItemsTotal);

            // If the helper rejects this combination of total, page size and page, the list stays
            // empty and the response is still 200 with the totals.
            if (ValidationHelper.ValidPaginationGetAll(numberOfItemsTotal, numberOfItems, page))
            {

               // orderBy is handed to the manager as the raw JSON string from the query.
               monitorAgentConfigurations = _monitorAgentConfigurationBackupManager.GetAll(
                  includeDeleted: false,
                  numberOfItems: numberOfItems,
                  page: page,
                  monitorAgentIds: monitorAgentsFilter,
                  orderBy: orderBy);

            }

            // For example, if the filter matches 10 of 40 non-deleted backups, the pagination
            // total is 10 and the X-Unfiltered-Number-Of-Items header is "40".
            var ret = ApiCollectionHelper.GetOkApiCollection(
               HttpContext, monitorAgentConfigurations,
               new Pagination(numberOfItemsTotal, page, numberOfItems),
               new Dictionary<string, string>
               {
                  ["X-Unfiltered-Number-Of-Items"] = unfilteredNumberOfItemsTotal.ToString()
               });
            return Ok(ret);
         }
         catch (Exception ex)
         {
            // The same error collection is both logged and returned, so the log message and the
            // response body carry the same error text.
            var ret = ApiCollectionHelper.GetApiCollection(500, "Could not load Monitoring Agent Configuration Backups", ex);
            this._logger.LogError(ex, "Uri: '{MonitorAgentConfigurationBackupsController_List_RequestUri}', {MonitorAgentConfigurationBackupsController_List_ErrorMessage}", this.HttpContext.GetRequestUriString(), ret.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, ret);
         }
      }

      /// <summary>
      /// Updates the version of the Monitoring Agent Configuration Backup, based on version in the settings backup file.
      /// </summary>
      /// <param name="id">Uniqe identifier for the Monitoring Agent Configuration Backup</param>
      /// <returns>Monitoring Agent Configuration Backup </returns>
      [HttpPost("UpdateVersion")]
      [ProducesResponseType(200, Type = typeof(MonitorAgentConfigurationBackup))]
      [ProducesResponseType(401, Type = typeof(Error))]
      [ProducesResponseType(500, Type = typeof(Error))]
      [Authorize(Policy = "Administrator")]
      public ActionResult<ApiCollection> UpdateVersion(int id)
      {
         try
         {
            // A missing backup yields 404 here, whereas Edit and Delete answer a missing backup
            // with 400.
            var data = _monitorAgentConfigurationBackupManager.GetByMonitorAgentConfigurationBackupId(id);
            if (data == null)
            {
               var notFound = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Monitoring Agent Configuration Backup id '{id}' does not match with any of the existing Monitoring Agent Configuration Backup.");
               return NotFound(notFound);
            }

            // The stored configuration bytes are decoded with Encoding.Default, which is UTF-8 on
            // .NET Core, and parsed as JSON; only Version is taken. Bytes that are not JSON, or a
            // null configuration, throw and end in a 500.
            var settingsVersionObject = JsonConvert.DeserializeObject<ConfigVersion>(Encoding.Default.GetString(data.Configuration));
            data.Version = settingsVersionObject.Version;

            // The entity returned by Save replaces the loaded one, so the response reflects what
            // the manager stored.
            data = _monitorAgentConfigurationBackupManager.Save(data, SequentialGuid.NewSequentialGuid());
            // Cleared only after saving, so the configuration is left out of the response without
            // this assignment being part of what was saved.
            data.Configuration = null;

            var ret = ApiCollectionHelper.GetOkApiCollection(HttpContext, data);
            return Ok(ret);
         }
         catch (Exception ex)
         {
            // Failures in parsing and in saving share this one message.
            var ret = ApiCollectionHelper.GetApiCollection(500, "Could not load Monitoring Agent Configuration Backup version", ex);
            this._logger.LogError(ex, "Uri: '{MonitorAgentConfigurationBackupsController_UpdateVersion_RequestUri}', {MonitorAgentConfigurationBackupsController_UpdateVersion_ErrorMessage}", this.HttpContext.GetRequestUriString(), ret.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, ret);
         }
      }

      /// <summary>
      /// Updates a Monitoring Agent Configuration Backup.
      /// </summary>
      /// <param name="id">Uniqe identifier for the Monitoring Agent Configuration Backup</param>
      /// <param name="data">Monitoring Agent Configuration Backup with updated values</param>
      /// <returns>Specified Monitoring Agent Configuration Backup </returns>
      [HttpPut("")]
      [ProducesResponseType(200, Type = typeof(MonitorAgentConfigurationBackup))]
      [ProducesResponseType(401, Type = typeof(Error))]
      [ProducesResponseType(500, Type = typeof(Error))]
      [ProducesResponseType(400, Type = typeof(Error))]
      [ProducesResponseType(404, Type = typeof(Error))]
      [Authorize(Policy = "Administrator")]
      public ActionResult<ApiCollection> Edit(int id, MonitorAgentConfigurationBackup data)
      {
         try
         {
            // Only checks that the backup exists; the values that get saved come from the request
            // body, not from this loaded model.
            var model = _monitorAgentConfigurationBackupManager.GetByMonitorAgentConfigurationBackupId(id);

            if (model == null)
            {
               // A missing backup gives a 400 with a "not found" message here, not the 404 that
               // Get returns.
               var notFound = ApiCollectionHelper.GetApiCollection(400, "Bad Request.Specified Monitoring Agent Configuration Backup not found");
               return BadRequest(notFound);
            }

            // The id argument overrides any id in the body, so the save targets the record whose
            // existence was just checked.
            data.MonitorAgentConfigurationBackupId = id;
            var ret = _monitorAgentConfigurationBackupManager.Save(data, SequentialGuid.NewSequentialGuid());
            // Same as in UpdateVersion: the configuration bytes are dropped from the returned
            // entity after saving.
            ret.Configuration = null;

            var coll = ApiCollectionHelper.GetOkApiCollection(HttpContext, ret);
            return Ok(coll);
         }
         catch (Exception ex)
         {
            // Logs under Edit-specific template names so failures can be told apart from the other
            // actions in the log.
            var ret = ApiCollectionHelper.GetApiCollection(500, "Could not load Monitoring Agent Configuration Backup version", ex);
            this._logger.LogError(ex, "Uri: '{MonitorAgentConfigurationBackupsController_Edit_RequestUri}', {MonitorAgentConfigurationBackupsController_Edit_ErrorMessage}", this.HttpContext.GetRequestUriString(), ret.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, ret);
         }
      }

      /// <summary>
      /// Delete a Monitoring Agent Configuration Backup
      /// </summary>
      /// <param name="id">Uniqe identifier for the Monitoring Agent Configuration Backup</param>
      /// <returns>Status</returns>
      [HttpDelete("")]
      [ProducesResponseType(401, Type = typeof(Error))]
      [ProducesResponseType(500, Type = typeof(Error))]
      [ProducesResponseType(400, Type = typeof(Error))]
      [ProducesResponseType(404, Type = typeof(Error))]
      [Authorize(Policy = "Administrator")]
      public ActionResult<ApiCollection> Delete(int id)
      {
         try
         {
            // Existence is checked first so that an unknown id is answered with 400 instead of
            // reaching the manager's Delete.
            var data = _monitorAgentConfigurationBackupManager.GetByMonitorAgentConfigurationBackupId(id);

            if (data == null)
            {
               var notFound = ApiCollectionHelper.GetApiCollection(400, "Bad Request.Specified Monitoring Agent Configuration Backup not found");
               return BadRequest(notFound);
            }

            // The manager receives the whole loaded entity rather than just the id, together with
            // a new sequential GUID.
            _monitorAgentConfigurationBackupManager.Delete(data, SequentialGuid.NewSequentialGuid());

            // The body holds the enum name as text, "Success", not a numeric value.
            var ret = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Success.ToString());
            return Ok(ret);
         }
         catch (Exception ex)
         {
            var ret = ApiCollectionHelper.GetApiCollection(500, "Could not load Monitoring Agent Configuration Backup version", ex);
            this._logger.LogError(ex, "Uri: '{MonitorAgentConfigurationBackupsController_Delete_RequestUri}', {MonitorAgentConfigurationBackupsController_Delete_ErrorMessage}", this.HttpContext.GetRequestUriString(), ret.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, ret);
         }
      }

      /// <summary>
      /// Get Monitoring Agent Configuration Backup
      /// </summary>
      /// <param name="id">Must be a positive integer that uniquely identifies a Monitoring Agent Configuration Backup.</param>
      /// <returns>Monitoring Agent Configuration Backup</returns>
      [HttpGet("{id:int}")]
      [ProducesResponseType(200, Type = typeof(MonitorAgentConfigurationBackup))]
      [ProducesResponseType(401, Type = typeof(Error))]
      [ProducesResponseType(404, Type = typeof(Error))]
      [ProducesResponseType(500, Type = typeof(Error))]
      [Authorize(Policy = "Administrator")]
      public ActionResult<ApiCollection> Get(int id)
      {
         try
         {
            // Unlike Edit and UpdateVersion, the entity is returned with its Configuration bytes
            // still set.
            var data = _monitorAgentConfigurationBackupManager.GetByMonitorAgentConfigurationBackupId(id);
            if (data == null)
            {
               // The {id:int} route constraint means a non-integer id never reaches this action,
               // so only an unmatched integer lands here.
               var notFound = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Monitoring Agent Configuration Backup id '{id}' does not match with any of the existing Monitoring Agent Configuration Backup.");

               return NotFound(notFound);
            }

            var ret = ApiCollectionHelper.GetOkApiCollection(HttpContext, data);
            return Ok(ret);
         }
         catch (Exception ex)
         {
            var ret = ApiCollectionHelper.GetApiCollection(500, "Could not load Monitoring Agent Configuration Backup", ex);
            this._logger.LogError(ex, "Uri: '{MonitorAgentConfigurationBackupsController_Get_RequestUri}', {MonitorAgentConfigurationBackupsController_Get_ErrorMessage}", this.HttpContext.GetRequestUriString(), ret.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, ret);
         }
      }

      /// <summary>
      /// Returns the stored configuration packed as a single entry inside a zip download, or a 404
      /// or 500 error collection.
      /// </summary>
      [HttpGet("{id:int}/File")]
      [ProducesResponseType(200)]
      [ProducesResponseType(401, Type = typeof(Error))]
      [ProducesResponseType(404, Type = typeof(Error))]
      [ProducesResponseType(500, Type = typeof(Error))]
      [Authorize(Policy = "Administrator")]
      public IActionResult GetFile(int id)
      {
         try
         {
            var data = _monitorAgentConfigurationBackupManager.GetByMonitorAgentConfigurationBackupId(id);
            if (data == null)
            {
               var notFound = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Monitoring Agent Configuration Backup id '{id}' does not match with any of the existing Monitoring Agent Configuration Backup.");

               return NotFound(notFound);
            }

            string fileName;
            // The agent's name is added to the download name only when the backup's MonitorAgent
            // is populated.
            if (data.MonitorAgent != null)
            {
               // The timestamp format uses no colons or slashes; for example an agent named
               // "Web/01" yields "SettingsBackup_Web_01_" followed by the timestamp, after the
               // loop below.
               fileName = $"SettingsBackup_{data.MonitorAgent.Name}_{data.Created:yyyy-MM-dd_HHmmss}.zip";
               foreach (char c in Path.GetInvalidFileNameChars())
               {
                  // Which characters are replaced depends on the server's operating system, since
                  // Path.GetInvalidFileNameChars differs between platforms.
                  fileName = fileName.Replace(c, '_');
               }
            }
            else
            {
               // This branch has no agent name and so needs no character replacement.
               fileName = $"SettingsBackup_{data.Created:yyyy-MM-dd_HHmmss}.zip";
            }
            // Not wrapped in using because the returned FileStreamResult disposes the stream once
            // the response has been written.
            var zipMemoryStream = new MemoryStream();
            // The entry name inside the zip is worked out from the configuration content itself,
            // so it differs from the outer download name.
            var fileNameFromConfigurationContent = MonitorAgentSettingsFileNameDetector.Detect(data.Configuration);
            // leaveOpen is true so that disposing the archive, which finishes writing the zip,
            // leaves the memory stream open for the response.
            using (var archive = new ZipArchive(zipMemoryStream, ZipArchiveMode.Create, true))
            {
               // The archive holds one entry, compressed at the Optimal level.
               var settingsFileEntry = archive.CreateEntry(fileNameFromConfigurationContent, CompressionLevel.Optimal);

               // The entry stream must be closed before the archive is disposed so that the
               // entry's data is complete when the zip is finished.
               using (var entryStream = settingsFileEntry.Open())
               {
                  // Write the byte array directly to the settings file entry inside the zip archive.
                  entryStream.Write(data.Configuration, 0, data.Configuration.Length);
               }
            }
            // System.Net.Mime.ContentDisposition formats the header value, including the quoting
            // of the file name.
            var contentDisposition = new ContentDisposition
            {
               FileName = fileName,
               DispositionType = "attachment"
            };

            // Sets the header directly on the response as an attachment, before the file result is
            // built.
            Response.Headers[HeaderNames.ContentDisposition] = contentDisposition.ToString();

            // After writing, the position sits at the end of the stream; without this rewind the
            // response body would be empty.
            zipMemoryStream.Position = 0;

            return File(zipMemoryStream, "application/zip", fileName);
         }
         catch (Exception ex)
         {
            // Failures while building the zip are logged and answered with a JSON error instead of
            // a file.
            var ret = ApiCollectionHelper.GetApiCollection(500, "Could not get the Monitoring Agent Configuration Backup", ex);
            this._logger.LogError(ex, "Uri: '{MonitorAgentConfigurationBackupsController_GetFile_RequestUri}', {MonitorAgentConfigurationBackupsController_GetFile_ErrorMessage}", this.HttpContext.GetRequestUriString(), ret.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, ret);
         }
      }

      /// <summary>
      /// Gets the unfiltered Monitoring Agent Configuration Backup count for the Filter by category.
      /// </summary>
      /// <param name="monitorAgentsFilter">The monitor agents filter.</param>
      /// <param name="totalNumberOfItems">The total number of items.</param>
      /// <returns>System.Int32.</returns>
      private int UnfilteredMonitorAgentConfigurationBackupCount(List<int> monitorAgentsFilter, int totalNumberOfItems)
      {
         // Unfiltered count
         if (monitorAgentsFilter == null || monitorAgentsFilter.Count() == 0)
         {
            // With no filter, or an empty one, the filtered total already equals the unfiltered
            // total, so no second query is made.
            return totalNumberOfItems;
         }
         else
         {
            // Counts all non-deleted backups with no agent filter, giving the figure sent in the
            // X-Unfiltered-Number-Of-Items header.
            return _monitorAgentConfigurationBackupManager.CountAll(
               includeDeleted: false);
         }
      }
   }
}
