/*
 * Compares the log agents in a parcel with the stored ones, maps parcel types to icon class names,
 * and pushes parcels to another instance. The export action finds the target instance by id and
 * checks, through the remote settings, that the remote user holds a system role there. It then
 * confirms the remote API answers, complements the parcels with item data and wraps them in a
 * Pallet stamped with this instance's version, customer, environment, time and user. The Pallet is
 * posted to the remote Port/Upload route. Each failed check returns its own status code with an
 * ApiCollection error body, and any exception becomes a logged 500.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Parcels;
using Gallerel.Libraries.Model.Parcels.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Extensions;
using Gallerel.WebApiCore.Helper;
using System;
using System.Linq;

namespace Gallerel.WebApiCore.ApiControllers;

public partial class PortController : ControllerBase
{
    /// <summary>
    /// Deserializes the parcel into log agents and looks up the stored agent with the same
    /// LogAgentValueId for each one. Each new or changed agent adds one entry, in parcel order, and
    /// an unchanged parcel yields an empty list. For example, three agents where one is unknown,
    /// one differs and one is equal give two entries: TYPE_ADD, then TYPE_EDIT.
    /// </summary>
    private List<AffectedParcel> GetLogAgentChanges(Parcel parcel)
    {
        var logAgents = parcel.ToObject<List<LogAgent>>();

        var logAgentComparer = new LogAgent_Value_Comparer();
        var comparer = new LogAgent_Data_Comparer();

        var parcels = new List<AffectedParcel>();

        foreach (var logAgent in logAgents)
        {
            var current = _logAgentManager.GetByLogAgentValueId(logAgent.LogAgentValueId);

            // With no stored agent the entry is an add, and OldData is an empty object so the old
            // side still carries a value. Otherwise LogAgent_Data_Comparer decides, and only a
            // stored agent that differs produces an edit entry with the stored agent as OldData.
            if (current == null)
                parcels.Add(
                    new AffectedParcel
                    {
                        Type = TYPE_ADD,
                        Icon = GetIcon(ParcelType.LogAgent),
                        DisplayName = $"[{logAgent.LogAgentValueId}] {logAgent.Name}",
                        NewData = logAgent,
                        OldData = new { },
                        ParcelTypeId = ParcelType.LogAgent
                    });
            else if (!comparer.Equals(current, logAgent))
                parcels.Add(
                    new AffectedParcel
                    {
                        Type = TYPE_EDIT,
                        Icon = GetIcon(ParcelType.LogAgent),
                        DisplayName = $"[{logAgent.LogAgentValueId}] {logAgent.Name}",
                        NewData = logAgent,
                        OldData = current,
                        ParcelTypeId = ParcelType.LogAgent
                    });
        }

        return parcels;
    }

    /// <summary>
    /// Looks up the icon CSS classes for a parcel type in a table rebuilt on every call. A
    /// ParcelType missing from the table makes the indexer throw KeyNotFoundException.
    /// </summary>
    private string GetIcon(ParcelType parcelType)
    {
        var icons = new Dictionary<ParcelType, string>
        {
            {ParcelType.Assembly, "far fa-puzzle-piece"},
            {ParcelType.Header, "far fa-gear"},
            {ParcelType.Configuration, "far fa-file"},
            {ParcelType.Endpoint, "far fa-sign-in-alt"},
            {ParcelType.Module, "far fa-cube"},
            {ParcelType.Layout, "far fa-paint-roller"},
            {ParcelType.Integration, "far fa-handshake"},
            {ParcelType.Table, "far fa-tags"},
            {ParcelType.View, "far fa-newspaper"},
            {ParcelType.Parameter, "far fa-hashtag"},
            {ParcelType.User, "far fa-user"},
            {ParcelType.Role, "far fa-users-class"},
            {ParcelType.Community, "fab fa-windows"},
            {ParcelType.Setting, "far fa-flag"},
            {ParcelType.LogAgent, "far fa-archive"}
        };

        return icons[parcelType];
    }

    internal static string RoutePrefix = "Port";

    /// <summary>
    ///     Exports Parcels, complemented with their Item data, to an external instance.
    /// </summary>
    [HttpPost]
    [Route("ExportToExternalInstance/{externalInstanceId:int}")]
    public async Task<ActionResult<ApiCollection>> ExportToExternalInstance(int externalInstanceId,
        [FromServices] IHttpClientFactory httpClientFactory, [FromServices] ExportHelper exportHelper,
        [FromBody] List<Parcel> parcels)
    {
        try
        {
            // An unknown id ends the export with 404 before any remote call is made.
            var externalInstance = _externalInstanceManager.GetById(externalInstanceId);

            if (externalInstance == null)
            {
                var notFoundError = ApiCollectionHelper.GetApiCollection(404,
                    $"Not Found, The provided external instance id '{externalInstanceId}' does not match with any of the existing external instances");

                return NotFound(notFoundError);
            }

            var exportCoreManager = new ExternalInstanceApiHandler(externalInstance.URI, httpClientFactory);

            // The remote settings describe the user as the remote instance sees them and are used
            // only for the role check below.
            var settings = await exportCoreManager.GetSettings();

            // When the remote returns no settings, the role check is skipped and the export goes
            // on to the alive check.
            if (settings != null)
            {
                // The user counts as an administrator when any of their remote roles has
                // IsSystemProperty set to true. Otherwise the call returns 401, and the message
                // names the local current user.
                var roleAdministrators = settings.CurrentUser.Roles.Any(r => r.IsSystemProperty == true);

                if (!roleAdministrators)
                {
                    var unauthorizedError = ApiCollectionHelper.GetApiCollection(401,
                        $"Unauthorized, You are not authorized on the external instance user '{_userService.GetCurrentUser().Name}' must be in the Role Administrators on the instance");

                    return Unauthorized(unauthorizedError);
                }
            }

            // This second client targets the remote's /api path with default credentials and
            // serves both the alive check and the upload.
            var api = new ApiConnectionManagerCore(httpClientFactory, $"{externalInstance.URI}/api", "")
            {
                UseDefaultCredentials = true
            };

            var isAlive = await api.IsAlive();

            if (isAlive)
            {
                // Item data is gathered through exportHelper only after the remote has answered,
                // so nothing is complemented for an unreachable instance.
                var completeParcel = ComplemetDataToItems(exportHelper, parcels);

                var pallet = new Pallet
                {
                    Data = completeParcel,
                    SourceVersion = Gallerel.Libraries.AspNetCore.Helpers.Version.GetExecutingAssemblyVersion(),
                    SourceCustomer = _systemParameterManager.GetByKey(SystemParameterKeys.CustomerName).Value,
                    SourceEnvironment = _systemParameterManager.GetByKey(SystemParameterKeys.EnvironmentName).Value,
                    Created = DateTime.UtcNow,
                    CreatedBy = _userService.GetCurrentUser().Name
                };

                // The Port returned by the remote upload is wrapped in an OK ApiCollection for the
                // caller.
                var port = await api.PostObject<Port>("Port/Upload", pallet);

                var okApiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, port);

                return Ok(okApiCollection);
            }

            // Reached only when IsAlive is false, and reported as 400 rather than as a server
            // error.
            var errorCode1 = ApiCollectionHelper.GetApiCollection(400,
                $"Remote instance is not Alive, The provided external instance '{externalInstance.Name}' is is not reachable");

            return BadRequest(errorCode1);
        }
        catch (Exception ex)
        {
            // Exceptions from the lookup, the remote calls or the data gathering all land here.
            // The error collection is logged with the request URI and returned with status 500.
            var notfounderror = ApiCollectionHelper.GetApiCollection(500, "ExportToExternalInstance", ex);

            _logger.LogError(ex, "Uri: '{Port_ExportToExternalInstance_RequestUri}', {Port_ExportToExternalInstance_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                notfounderror.GetErrorMessageForLog());

            return StatusCode(500, notfounderror);
        }
    }
}
