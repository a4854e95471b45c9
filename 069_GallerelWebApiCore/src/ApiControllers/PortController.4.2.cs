// Cut from PortController.Actions.cs: the older ExportToExternalInstance (PortController.Export.cs holds the built one).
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
        /// Exports the to external host
        /// </summary>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(Libraries.Model.Config.Port))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [HttpPost]
        [ActionName("ExportToExternalInstance")]
        [Route("ExportToExternalInstance")]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> ExportToExternalInstance([FromServices] ExportHelper exportHelper, int externalInstanceId, List<Parcel> parcels, [FromServices] System.Net.Http.IHttpClientFactory httpClientFactory)
        {
            // Every failure inside the try, including one from the outgoing post, ends in the
            // catch below as a 500 carrying an ApiCollection error body.
            try
            {
                // The posted parcels are first turned into items by ComplemetDataToItems, and
                // those items become the pallet's Data.
                var items = ComplemetDataToItems(exportHelper, parcels);

                var pallet = new Pallet() { Data = items };
                pallet.CreatedBy = HttpContext.GetCurrentUserId();
                // The description is the pallet's Created value converted to local time and
                // written as text.
                pallet.Description = pallet.Created.ToLocalTime().ToString();

                // Each parcel type name gets a space before every capital letter and loses the
                // leading space, so "ComponentType" gives "Component Type"; with no items, the
                // Aggregate below throws InvalidOperationException and the request ends as a 500.
                var ninitoeParcelNames = pallet.Data.Select(p => string.Join(string.Empty, p.ParcelTypeName.Select(x => char.IsUpper(x) ? " " + x : x.ToString())).TrimStart(' '));
                // The spaced names are joined with ", ", for example "Component Type, Diagram
                // Set".
                var gallerelParcelName = ninitoeParcelNames.Aggregate((n1, n2) => n1 + ", " + n2);

                var exportUri = "api/Port/ImportFromExternalInstance";

                // The query parameter is added only for ids above 1: an id of 3 gives
                // "api/Port/ImportFromExternalInstance?externalInstanceId=3", while 1, 0 or a
                // negative id posts to the bare path.
                if (externalInstanceId > 1)
                    exportUri += $"?externalInstanceId={externalInstanceId}";

                // The response from the remote import is disposed when the method returns.
                using var br = await new Gallerel.Libraries.Core.BaseClient(httpClientFactory).HttpClientPost(exportUri, pallet);
                // Any non-success status from the remote instance is logged and answered as a 500,
                // so a remote 401 or 404 also reaches the caller as 500.
                if (!br.IsSuccessStatusCode)
                {
                    var msg = $"Failed to export to Gallerel External instance {br.Uri} - Status Code: {br.StatusCode}";
                    _logger.LogError(msg);

                    ApiCollection err = HttpContext.GetApiCollection(500, msg);
                    return StatusCode(500, err);
                }

                // On success, the remote instance's body is read as an ApiCollection and passed
                // back unchanged with a 200.
                ApiCollection apiCollection = br.GetApiCollection();

                return Ok(apiCollection);
            }
            catch (Exception e)
            {
                var error = HttpContext.GetApiCollection(500, "Exports: ExportToExternalHost", e);

                _logger.LogError(
                    e,
                    "Uri: '{Port_ExportToExternalHost_RequestUri}', {Port_ExportToExternalHost_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    error.GetErrorMessageForLog());

                return StatusCode(500, error);
            }
        }
    }
}
