/*
 * Assembles the read-only repository views for integrations by fetching each referenced record
 * from the API. GetFullIntegrationViewModel walks an integration's contracts and then its
 * services. For each one it loads the full contract or service, its system, and its transport
 * endpoints and message types, skipping ids already held in the view model and clearing parts the
 * user's permissions hide. FullIntegrationInformation loads the integration, runs that builder
 * with a list that records every URL about to be called, and turns failures into error partial
 * views that carry that list. GetSystemForLandscape keeps a per-view-model set of systems, so each
 * system id is fetched at most once.
 */
using ICSharpCode.SharpZipLib.Zip;
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileSystemGlobbing;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Authorization.Services.ControlPlane;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Shared;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Error;
using Gallerel.WebClientCore.Models.IntegrationList;
using Gallerel.WebClientCore.Servies;
using Gallerel.WebClientCore.Services;
using Gallerel.WebClientCore.Services.ASB;
using Gallerel.WebClientCore.Services.ControlPlane;
using Gallerel.WebClientCore.Services.Enums;
using Gallerel.WebClientCore.Services.Search;
using Gallerel.WebClientCore.Services.Utilities;
using Gallerel.WebClientCore.Services.Watchdog;
using Gallerel.WebClientCore.Services.Watchdog.Clients.Enum;
using Gallerel.WebClientCore.Services.Watchdog.Shared;
using Gallerel.WebClientCore.ViewModels;
using Gallerel.WebClientCore.ViewModels.ApplicationInsights;
using Gallerel.WebClientCore.ViewModels.Messages;
using Gallerel.WebClientCore.ViewModels.ServiceBus;
using Gallerel.WebClientCore.ViewModels.Stats;
using Newtonsoft.Json;
using Syncfusion.EJ2.Grids;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Gallerel.WebClientCore.Controllers
{
    public partial class RepositoryController : Controller
    {
        /// <summary>
        /// Contracts are handled first and services second, and both share the Systems, EndPoints
        /// and MessageTypes lists of the view model. An id already loaded by a contract is
        /// therefore not fetched again for a service. Every URL is appended to apiCalls before it
        /// is awaited, so if a call throws, the last entry in the caller's list is the one that
        /// failed.
        /// </summary>
        public async Task<FullIntegrationViewModel> GetFullIntegrationViewModel(Integration integration, List<string> apiCalls)
        {
            var apiUrl = string.Empty;
            var viewModel = new FullIntegrationViewModel
            {
                Integration = integration
            };

            // Contracts are used only when the UseContracts flag in ViewBag is true and the
            // integration carries a contract list; services below are processed regardless of this
            // flag.
            if(ViewBag.UseContracts && integration.Contracts is not null)
            {
                if((bool)Libraries.Model.Config.Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.Contracts, null))
                {
                    foreach(var contract in integration.Contracts)
                    {
                        // Duplicate contract ids in the integration are fetched once: ids 5, 5, 7
                        // produce two calls, api/Contracts/5 and api/Contracts/7.
                        if(viewModel.Contracts.Any(c => c.ContractId.Value == contract.ContractId.Value))
                            continue;

                        apiUrl = $"api/Contracts/{contract.ContractId}";
                        apiCalls.Add(apiUrl);
                        var apiCollection = await _getDataService.GetDataInApiCollection(apiUrl, _jSettings);
                        var tContract = apiCollection.ToObject<Contract>();

                        viewModel.Contracts.Add(tContract);
                        // The system embedded in the contract response is replaced by the full
                        // system record only when that system is not yet in the view model;
                        // otherwise the contract keeps the system object from its own response.
                        if(tContract.System is not null)
                        {
                            if((bool)Libraries.Model.Config.Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.Systems, null))
                            {
                                if(!viewModel.Systems.Any(s => s.SystemId.Value == tContract.System.SystemId.Value))
                                {
                                    apiUrl = $"api/systems/{tContract.System.SystemId}";
                                    apiCalls.Add(apiUrl);
                                    var apiSystemCollection = await _getDataService.GetDataInApiCollection(apiUrl, _jSettings);
                                    var tSystem = apiSystemCollection.ToObject<Libraries.Model.Config.System>();

                                    tContract.System = tSystem;
                                    viewModel.Systems.Add(tSystem);
                                }
                            }
                            else
                            {
                                // Without the Systems permission, the contract's system is removed
                                // so the view never shows it.
                                tContract.System = null;
                            }
                        }

                        // Transport details need both the Endpoints and the MessageTypes
                        // permission; if either is missing, the whole TransportContract is cleared
                        // instead.
                        if((bool)Libraries.Model.Config.Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.Endpoints, null))
                        {
                            if((bool)Libraries.Model.Config.Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.MessageTypes, null))
                            {
                                // Skipping here loses nothing, because only transport-contract
                                // handling remains in this contract's iteration.
                                if(tContract.TransportContract is null)
                                    continue;

                                if((bool)Libraries.Model.Config.Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.Endpoints, null) && tContract.TransportContract.EndPoints is not null)
                                {
                                    foreach(var endpoint in tContract.TransportContract.EndPoints)
                                    {
                                        // Endpoints are collected once per id across all
                                        // contracts; the contract's own EndPoints list is left as
                                        // returned, and only viewModel.EndPoints receives the full
                                        // records.
                                        if(viewModel.EndPoints.Any(ep => ep.EndPointId.Value == endpoint.EndPointId.Value))
                                            continue;

                                        apiUrl = $"api/endpoints/{endpoint.EndPointId}";
                                        apiCalls.Add(apiUrl);
                                        var apiEndpointCollection = await _getDataService.GetDataInApiCollection(apiUrl, _jSettings);
                                        var newEndpoint = apiEndpointCollection.ToObject<Libraries.Model.Config.EndPoint>();
                                        viewModel.EndPoints.Add(newEndpoint);
                                    }

                                }

                                if((bool)Libraries.Model.Config.Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.MessageTypes, null) && tContract.TransportContract.MessageTypes is not null)
                                {
                                    foreach(var messageType in tContract.TransportContract.MessageTypes)
                                    {
                                        // Message types follow the same rule as endpoints: one
                                        // fetch per MessageTypeId across the whole view model.
                                        if(viewModel.MessageTypes.Any(mt => mt.MessageTypeId.Value == messageType.MessageTypeId.Value))
                                            continue;

                                        apiUrl = $"api/messagetypes/{messageType.MessageTypeId}";
                                        apiCalls.Add(apiUrl);
                                        var apiMessageTypeCollection = await _getDataService.GetDataInApiCollection(apiUrl, _jSettings);
                                        var newMessageType = apiMessageTypeCollection.ToObject<MessageType>();
                                        viewModel.MessageTypes.Add(newMessageType);
                                    }
                                }
                            }
                            else
                            {
                                tContract.TransportContract = null;
                            }
                        }
                        else
                        {
                            tContract.TransportContract = null;
                        }
                    }
                }
            }

            if(integration.Services is not null)
            {
                if((bool)Libraries.Model.Config.Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.Services, null))
                {
                    // Services are not deduplicated, so a service listed twice is fetched and
                    // added to viewModel.Services twice.
                    foreach(var service in integration.Services)
                    {
                        apiUrl = $"api/services/{service.ServiceId}";
                        apiCalls.Add(apiUrl);
                        var apiCollection = await _getDataService.GetDataInApiCollection(apiUrl, _jSettings);
                        var tService = apiCollection.ToObject<Service>();

                        if(tService.Resources is not null)
                        {
                            // Each resource of a fetched service gets its custom metadata from a
                            // separate call, which is one extra request per resource.
                            foreach(var resource in tService.Resources)
                            {
                                apiUrl = $"api/Resources/{resource.ResourceId}/CustomMetaDatas";
                                apiCalls.Add(apiUrl);
                                try
                                {
                                    // Only a 404 leaves this resource's CustomMetaDatas unchanged
                                    // and the loop continues with the next resource; any other
                                    // HTTP failure is rethrown and aborts the whole view.
                                    resource.CustomMetaDatas = (await _getDataService.GetDataInApiCollection(apiUrl, _jSettings)).ToObject<List<CustomMetaData>>();
                                }
                                catch(HttpRequestException hrex)
                                {
                                    if(hrex.StatusCode != HttpStatusCode.NotFound)
                                    {
                                        throw;
                                    }

                                    // Suppress a 404 HttpRequestException
                                }
                            }
                        }

                        viewModel.Services.Add(tService);

                        // The integration's own service entry gets the fetched system, contracts
                        // and transport contracts, so views that read viewModel.Integration see
                        // them. These assignments happen before the permission checks below. When
                        // tService.System or tService.TransportContracts is later replaced or set
                        // to null, service keeps the references taken here.
                        service.System = tService.System;
                        service.Contracts = tService.Contracts;
                        service.TransportContracts = tService.TransportContracts;

                        if(tService.System is not null)
                        {
                            if((bool)Libraries.Model.Config.Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.Systems, null))
                            {
                                // As with contracts, a system already collected keeps the object
                                // from the service response instead of being replaced by the full
                                // record.
                                if(!viewModel.Systems.Any(s => s.SystemId.Value == tService.System.SystemId.Value))
                                {
                                    apiUrl = $"api/systems/{tService.System.SystemId}";
                                    apiCalls.Add(apiUrl);
                                    var apiSystemCollection = await _getDataService.GetDataInApiCollection(apiUrl, _jSettings);
                                    var tSystem = apiSystemCollection.ToObject<Libraries.Model.Config.System>();

                                    tService.System = tSystem;
                                    viewModel.Systems.Add(tSystem);
                                }
                            }
                            else
                            {
                                tService.System = null;
                            }
                        }

                        if((bool)Libraries.Model.Config.Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.Endpoints, null))
                        {
                            if((bool)Libraries.Model.Config.Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.MessageTypes, null))
                            {
                                // Continuing to the next service skips nothing else, because the
                                // rest of this iteration only handles transport contracts.
                                if(tService.TransportContracts is null)
                                    continue;

                                foreach(var transportContract in tService.TransportContracts)
                                {
                                    // Unlike the contract path, empty endpoint lists are also
                                    // skipped here, along with null ones.
                                    if((bool)Libraries.Model.Config.Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.Endpoints, null) && transportContract.EndPoints is not null && transportContract.EndPoints.Count > 0)
                                    {
                                        foreach(var endpoint in transportContract.EndPoints)
                                        {
                                            if(viewModel.EndPoints.Any(ep => ep.EndPointId.Value == endpoint.EndPointId.Value))
                                                continue;

                                            apiUrl = $"api/endpoints/{endpoint.EndPointId}";
                                            apiCalls.Add(apiUrl);
                                            var apiEndpointCollection = await _getDataService.GetDataInApiCollection(apiUrl, _jSettings);
                                            var newEndpoint = apiEndpointCollection.ToObject<Libraries.Model.Config.EndPoint>();
                                            viewModel.EndPoints.Add(newEndpoint);
                                        }

                                    }

                                    if((bool)Libraries.Model.Config.Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.MessageTypes, null) && transportContract.MessageTypes is not null && transportContract.MessageTypes.Count > 0)
                                    {
                                        foreach(var messageType in transportContract.MessageTypes)
                                        {
                                            if(viewModel.MessageTypes.Any(mt => mt.MessageTypeId.Value == messageType.MessageTypeId.Value))
                                                continue;

                                            apiUrl = $"api/messagetypes/{messageType.MessageTypeId}";
                                            apiCalls.Add(apiUrl);
                                            var apiMessageTypeCollection = await _getDataService.GetDataInApiCollection(apiUrl, _jSettings);
                                            var newMessageType = apiMessageTypeCollection.ToObject<MessageType>();
                                            viewModel.MessageTypes.Add(newMessageType);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                tService.TransportContracts = null;
                            }
                        }
                        else
                        {
                            tService.TransportContracts = null;
                        }
                    }
                }
            }

            return viewModel;
        }

        /// <summary>
        /// Renders the full integration partial view. It catches HttpRequestException separately
        /// from other exceptions, so HTTP failures keep their status information while anything
        /// else becomes a generic 500 view.
        /// </summary>
        [GallerelActivePart(IntegrationManagerLight.ActivePartRepository)]
        [Authorize(Policy = "Repository_A:Repository_Integrations")]
        public async Task<PartialViewResult> FullIntegrationInformation(int integrationId)
        {
            // This list is shared with GetFullIntegrationViewModel and is read in both catch
            // blocks, which is why it is declared outside the try.
            var apiCalls = new List<string>();
            var apiUrl = string.Empty;

            try
            {
                // GetOrError returns either the integration or an error value. A null integration
                // from a null API collection also falls into the error branch below.
                var (Integration, Error) = await GetOrError(
                    async () =>
                    {
                        // The extractCustomValues=true query asks the integrations endpoint to
                        // include custom values with the integration.
                        var apiCollection = await _getDataService.GetDataInApiCollection($"api/integrations/{integrationId}/?extractCustomValues=true", _jSettings);
                        return apiCollection?.ToObject<Integration>();
                    });
                var integration = Integration;
                if(integration is null)
                    return PartialView(Error);

                var viewModel = await this.GetFullIntegrationViewModel(integration, apiCalls);
                return PartialView("Repository/Integrations/FullIntegrationPartial", viewModel);
            }
            catch(HttpRequestException hrex)
            {
                // Aggregate throws on an empty sequence, hence the count check;
                // ["api/contracts/1", "api/systems/2"] joins to "api/contracts/1, api/systems/2".
                var apiCallsStr = "";
                if(apiCalls.Count > 0)
                    apiCallsStr = apiCalls.Aggregate((current, next) => $"{current}, {next}");
                // The joined URL list is passed as the log message, with the exception as the
                // following argument.
                _logger.LogError(apiCallsStr, hrex);

                // HTTP failures, including any but a 404 while loading resource metadata,
                // produce an error view built from the exception and the list of calls made.
                var (message, errorViewModel) = hrex.CreatePartialViewErrorFromWebException(apiCalls: apiCalls);
                return PartialView(message, errorViewModel);
            }
            catch(Exception ex)
            {
                // Same joining as above, this time logged with the exception as the first
                // argument; the resulting view is the fixed Error/500 partial.
                var verb = "";
                if(apiCalls.Count > 0)
                    verb = apiCalls.Aggregate((current, next) => $"{current}, {next}");
                _logger.LogError(ex, verb);

                var error = ex.CreatePartialViewError500FromException(message: "Error in Generation of Integration", apiCalls: apiCalls);
                return PartialView("Error/500", error);
            }
        }

        /// <summary>
        /// Returns the systems administration page by absolute view path, so the view is found
        /// regardless of this controller's name.
        /// </summary>
        [GallerelActivePart(IntegrationManagerLight.ActivePartAdministration)]
        [Authorize(Policy = "Repository_A:Repository_Systems")]
        public ActionResult Systems()
        {
            return View("~/Views/Admin/Systems.cshtml");
        }

        /// <summary>
        /// Shows a single system read-only through the shared generic GetReadOnlyView helper, using
        /// the same policy as the systems list.
        /// </summary>
        [GallerelActivePart(IntegrationManagerLight.ActivePartAdministration)]
        [Authorize(Policy = "Repository_A:Repository_Systems")]
        public async Task<ViewResult> System(int id)
        {
            var view = await GetReadOnlyView<Libraries.Model.Config.System>(id);
            return view;
        }

        /// <summary>
        /// Looks up the system in viewModel.Systems first and fetches it from the API only on a
        /// miss, then caches it in that list. Because entries are added only after the lookup
        /// fails, each id appears once, and SingleOrDefault does not meet duplicates from this
        /// method.
        /// </summary>
        private async Task<Libraries.Model.Config.System> GetSystemForLandscape(List<string> apiCalls, IntegrationLandscapeViewModel viewModel, Libraries.Model.Config.System system)
        {
            var tSystem = viewModel.Systems.SingleOrDefault(s => s.SystemId.Value == system.SystemId.Value);
            if(tSystem is null)
            {
                // Any exception during the fetch or conversion is swallowed: the method then
                // returns null and adds nothing to viewModel.Systems, though the URL stays in
                // apiCalls. Callers must handle a null system.
                try
                {
                    var apiSystemUrl = $"api/systems/{system.SystemId.Value}";
                    apiCalls.Add(apiSystemUrl);
                    var apiCollectionSystem = await _getDataService.GetDataInApiCollection(apiSystemUrl, _jSettings);
                    tSystem = apiCollectionSystem.ToObject<Libraries.Model.Config.System>();

                    viewModel.Systems.Add(tSystem);
                }
                catch
                {
                    // Ignore if the system cannot be fetched.
                }
            }

            return tSystem;
        }
    }
}
