/*
 * Administrator-only endpoints for working with exported parcel sets and stored ports. Affected
 * visits the posted parcels in a comparer-defined order and sends each one to a change finder for
 * its type. Article groups are held back for one batch call, and the combined results are sorted.
 * Complement runs parcels through the export helper and wraps them in one collection item, while
 * Upload stores a pallet's parcels as JSON under a generated name. Delete and Restore pass an id
 * to the port manager, and each action turns any exception into a logged 500 error collection.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Parcels;
using Gallerel.Libraries.Model.Parcels.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helper;
using Gallerel.WebApiCore.Helper;

using Newtonsoft.Json;

using Item = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// Web Api Controller Class that handles Gallerel Export functions, Affected and Complement
    /// </summary>
    public partial class PortController : ControllerBase
    {
        /// <summary>
        /// Affected Calculation for Gallerel Exports
        /// </summary>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(IEnumerable<AffectedParcel>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [HttpPost]
        [ActionName("Affected")]
        [Route("{id:int}/Affected")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Affected(int id, List<Parcel> parcels)
        {
            try
            {
                // affected gathers the results of every per-type finder, while articles only
                // collects ArticleGroup parcels so that they can be handled together after the
                // loop.
                var affected = new List<AffectedParcel>();
                var articles = new List<Parcel>();

                // Parcels are visited in the order set by the ParcelHelper comparer, which decides
                // the sequence of finder calls and debug logs. A null parcels list throws here and
                // ends as a 500 response.
                foreach (var par in parcels.OrderBy(p => p, ParcelHelper.GetCompareParcelTypes()))
                {
                    _logger.LogDebug("affected ParcelType: {parcelParcelTypeName}", par.ParcelTypeName);

                    // A parcel whose type matches none of these branches is skipped and adds
                    // nothing to the result.
                    if (par.ParcelTypeId == ParcelType.LogicalIntegration)
                        affected.AddRange(GetIntegrationChanges(par));
                    else if (par.ParcelTypeId == ParcelType.LogicalService)
                        affected.AddRange(GetServiceChanges(par));
                    else if (par.ParcelTypeId == ParcelType.MessageType)
                        affected.AddRange(GetMessageTypeChanges(par));
                    else if (par.ParcelTypeId == ParcelType.LogicalEndpoint)
                        affected.AddRange(GetEndPointChanges(par));
                    else if (par.ParcelTypeId == ParcelType.System)
                        affected.AddRange(GetSystemChanges(par));
                    else if (par.ParcelTypeId == ParcelType.Contract)
                        affected.AddRange(GetContractChanges(par));
                    else if (par.ParcelTypeId == ParcelType.CustomField)
                        affected.AddRange(GetCustomFieldChanges(par));
                    else if (par.ParcelTypeId == ParcelType.CustomMetaData)
                        affected.AddRange(GetCustomMetaDataChanges(par));
                    else if (par.ParcelTypeId == ParcelType.ArticleGroup)
                        articles.Add(par);
                    else if (par.ParcelTypeId == ParcelType.Agent)
                        affected.AddRange(GetLogAgentChanges(par));
                    else if (par.ParcelTypeId == ParcelType.Person)
                        affected.AddRange(GetUserChanges(par));
                    else if (par.ParcelTypeId == ParcelType.Role)
                        affected.AddRange(GetRoleChanges(par));
                }

                // All collected article groups go to one call after the loop, and it runs even
                // when the list is empty because no ArticleGroup parcel was posted.
                affected.AddRange(GetArticleChanges(articles));

                // The final order is by Type, then by parcel type id using the helper's comparer,
                // then by DisplayName. For example, two entries that share both Type and parcel
                // type come out alphabetically by display name.
                affected = affected
                    .OrderBy(c => c.Type)
                    .ThenBy(c => c.ParcelTypeId, ParcelHelper.GetCompareParcelTypesId())
                    .ThenBy(c => c.DisplayName)
                    .ToList();

                // The sorted list becomes the payload of a success collection, so the order built
                // above is the order clients see.
                var apiCollection = HttpContext.GetOkApiCollection<AffectedParcel>(affected);

                return Ok(apiCollection);
            }
            catch (Exception e)
            {
                var error = HttpContext.GetApiCollection(500, "Affected", e);


                // The request URI and the formatted error message are logged with the exception,
                // so a failing request can be traced back to its route.
                _logger.LogError(
                    e,
                    "Uri: '{Port_Affected_RequestUri}', {Port_Affected_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    error.GetErrorMessageForLog());

                return StatusCode(500, error);
            }
        }

        /// <summary>
        /// Complement functions for Export to Gallerel.
        /// Removes duplicates, updates parcels so they complement each other. 
        /// </summary>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(IEnumerable<Parcel>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [HttpPost]
        [Route("Complement")]
        [ActionName("Complement")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Complement([FromServices] ExportHelper exportHelper, List<Parcel> parcels)
        {
            try
            {
                // The duplicate removal and cross-parcel updates happen inside
                // ComplemetDataToItems; this action only packages its output.
                var items = ComplemetDataToItems(exportHelper, parcels);

                var collection = new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Collection();

                var coll = new List<Item>();

                // The whole complemented set travels inside a single Item whose data is a Pallet,
                // so clients find every parcel under the first item.
                var item = new Item { Data = new Pallet() { Data = items } };

                coll.Add(item);

                collection.Items = coll;

                // Href is set to this request's URI before the collection is converted into an API
                // collection.
                collection.Href = HttpContext.GetRequestUri();

                var apiCollection = HttpContext.GetApiCollectionFromCollection(collection);

                return Ok(apiCollection);
            }
            catch (Exception e)
            {
                var error = HttpContext.GetApiCollection(500, "Affected", e);

                _logger.LogError(
                    e,
                    "Uri: '{Port_Complement_RequestUri}', {Port_Complement_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    error.GetErrorMessageForLog());

                return StatusCode(500, error);
            }
        }

        /// <summary>
        /// Upload functions for Export / Import 
        /// </summary>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(Libraries.Model.Config.Port))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [HttpPost]
        [ActionName("Upload")]
        [Route("Upload")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Upload(Pallet pallet)
        {
            ApiCollection apiCollection;

            try
            {
                // A body that fails to bind as a pallet is rejected with 400 before any
                // serialization or saving takes place.
                if (pallet == null)
                {
                    apiCollection = HttpContext.GetApiCollection(400, "Upload, The uploaded file is not valid Gallerel Export file");

                    return BadRequest(apiCollection);
                }

                DateTime start = DateTime.Now;

                // Only pallet.Data is stored, as compact UTF-8 JSON. The pallet's descriptive
                // fields are copied into separate port properties below.
                Libraries.Model.Config.Port newPort = new Libraries.Model.Config.Port
                {
                    Data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(pallet.Data, Newtonsoft.Json.Formatting.None))
                };

                // PascalCase type names are split into words by putting a space before each
                // uppercase letter and trimming the leading one. For example, "CustomMetaData"
                // becomes "Custom Meta Data".
                var parcelNames = pallet.Data.Select(p => string.Join(string.Empty, p.ParcelTypeName.Select(x => char.IsUpper(x) ? " " + x : x.ToString())).TrimStart(' '));
                // Aggregate without a seed throws on an empty sequence, so a pallet with no
                // parcels ends in a 500 response. Duplicates are not removed, so two System
                // parcels give "System, System".
                var ninitoeParcelName = parcelNames.Aggregate((n1, n2) => n1 + ", " + n2);

                // The name joins the type list, the pallet's creation time converted to the
                // server's local time, and the creator.
                newPort.Name = $"{ninitoeParcelName}, Exported: {pallet.Created.ToLocalTime():yyyy-MM-dd HH:mm:ss}, By: {pallet.CreatedBy}";
                newPort.Description = pallet.Description;
                newPort.Version = pallet.SourceVersion;
                newPort.SourceCustomer = pallet.SourceCustomer;
                newPort.SourceEnvironment = pallet.SourceEnvironment;

                // The port returned by Save replaces the local instance, and that returned port is
                // what the response carries.
                newPort = _portManager.Save(newPort);

                apiCollection = HttpContext.GetOkApiCollection(newPort);

                return Ok(apiCollection);
            }
            catch (Exception e)
            {
                var error = HttpContext.GetApiCollection(500, "Upload Import", e);

                _logger.LogError(
                    e,
                    "Uri: '{Port_Upload_RequestUri}', {Port_Upload_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    error.GetErrorMessageForLog());

                return StatusCode(500, error);
            }
        }

        /// <summary>
        /// Delete Port
        /// </summary>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpDelete]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Delete(int id)
        {
            try
            {
                // If the port manager throws for an id, for example one it cannot delete, the
                // catch below reports it as a 500 that includes the id.
                _portManager.Delete(id);

                // On success the payload is the name of the Deleted action status, not the port
                // itself.
                var apiCollection = HttpContext.GetOkApiCollection(Libraries.Model.Api.v1_0.ActionStatus.Deleted.ToString());

                return Ok(apiCollection);
            }
            catch (Exception e)
            {
                var error = HttpContext.GetApiCollection(500, $"Failed to delete port: {id}", e);

                _logger.LogError(
                    e,
                    "Uri: '{Port_Delete_RequestUri}', {Port_Delete_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    error.GetErrorMessageForLog());

                return StatusCode(500, error);
            }
        }

        /// <summary>
        /// Restore the port.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/Restore")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Restore(int id)
        {
            try
            {
                // Restore reverses Delete through the port manager, and any exception it throws
                // becomes a 500 that includes the id.
                _portManager.Restore(id);

                // As with Delete, the success payload is only the status name, here Restored.
                var apiCollection = HttpContext.GetOkApiCollection(Libraries.Model.Api.v1_0.ActionStatus.Restored.ToString());

                return Ok(apiCollection);
            }
            catch (Exception e)
            {
                var error = HttpContext.GetApiCollection(500, $"Failed to restore Port {id}", e);

                _logger.LogError(
                    e,
                    "Uri: '{Port_Restore_RequestUri}', {Port_Restore_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    error.GetErrorMessageForLog());

                return StatusCode(500, error);
            }
        }
    }
}
