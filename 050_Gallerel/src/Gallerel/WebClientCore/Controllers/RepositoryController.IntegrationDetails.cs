/*
 * Builds the data for a full integration view by calling the API once for each contract, service,
 * system, endpoint and message type that the integration refers to. Every URL is appended to the
 * caller's apiCalls list before it is requested, so that list shows both what was fetched and,
 * after a failure, which call failed last. Each kind of object is requested only once per id, by
 * checking the lists the view model has already gathered. Objects the user may not see are removed
 * by setting them to null on the fetched records. FullIntegrationInformation loads the
 * integration, builds the model and shows it in a partial view, or shows an error partial that
 * lists the calls made; the other actions show system pages.
 */
#nullable disable
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Error;
using System.IO.Compression;
using API = Gallerel.Libraries.Model.Api.v5;

namespace Gallerel.WebClientCore.Controllers
{
  #region Filters
  using Gallerel.Libraries.Model.Config;
  using Gallerel.Libraries.Model.Config.Permissions;
  using Gallerel.WebClientCore.Filters;
  #endregion

  public partial class RepositoryController : Controller
  {
    /// <summary>
    /// Fills the view model in two passes, contracts first and services second, and both passes add
    /// to the same Systems, EndPoints and MessageTypes lists, so an object reached by either path
    /// is requested only once; apiCalls is changed in place and is never cleared here.
    /// </summary>
    public async Task<FullIntegrationViewModel> GetFullIntegrationViewModel(Gallerel.Libraries.Model.Config.Integration integration, List<string> apiCalls)
    {
      var _apiGetCall = String.Empty;
      var viewModel = new FullIntegrationViewModel { Integration = integration, EnvironmentName = _settings?.Environment, EnvironmentColor = _settings?.EnvironmentColor, CustomerName = _settings?.CustomerName };

      // The contract pass runs only when the view enables contracts and the integration lists
      // some; the service pass below runs either way.
      if (ViewBag.UseContracts && integration.Contracts != null)
      {
        if (this._settings.UserPermissions.IsPermitted(PermissionObjectTypes.Contracts, null))
        {
          foreach (var contract in integration.Contracts)
          {
            // A contract whose id is already in the model is skipped, so if an integration lists
            // contract 7 twice, only one api/Contracts/7 call is made.
            if (!viewModel.Contracts.Any(c => c.ContractId.Value == contract.ContractId.Value))
            {
              _apiGetCall = $"api/Contracts/{contract.ContractId}";
              // The URL is recorded before the request, so if the request throws, the last entry
              // in apiCalls is the call that failed.
              apiCalls.Add(_apiGetCall);
              var contractCollection = await _getDataService.GetDataInApiCollection(_apiGetCall, this._jSettings);
              var tContract = contractCollection.ToObject<Contract>();
              viewModel.Contracts.Add(tContract);

              if (tContract.System != null)
              {
                if (this._settings.UserPermissions.IsPermitted(PermissionObjectTypes.Systems, null))
                {
                  // When this system was already fetched, tContract.System keeps the short record
                  // embedded in the contract and is not replaced by the full one.
                  if (!viewModel.Systems.Any(s => s.SystemId.Value == tContract.System.SystemId.Value))
                  {
                    // Need to save extra API-Call
                    _apiGetCall = $"api/systems/{tContract.System.SystemId}";
                    apiCalls.Add(_apiGetCall);
                    var systemCollection = await _getDataService.GetDataInApiCollection(_apiGetCall, this._jSettings);
                    var system = systemCollection.ToObject<Gallerel.Libraries.Model.Config.System>();
                    // Replaces the embedded system with the full record from the API, which is the
                    // same object that is added to the model.
                    tContract.System = system;
                    viewModel.Systems.Add(system);
                  }
                }
                else
                {
                  // Permission Missing Systems or None
                  tContract.System = null;
                }
              }

              // Endpoint and message-type details are shown only when the user has both
              // permissions; otherwise the else branch clears the whole transport contract from
              // the contract.
              if (this._settings.UserPermissions.IsPermitted(PermissionObjectTypes.EndPoints, null) && 
                  this._settings.UserPermissions.IsPermitted(PermissionObjectTypes.Transports, null))
              {
                if (tContract.TransportContract == null)
                {
                  // Moves on to the next contract; nothing below applies when the contract has no
                  // transport contract.
                  continue;
                }

                if (this._settings.UserPermissions.IsPermitted(PermissionObjectTypes.EndPoints, null) &&
                    tContract.TransportContract.EndPoints != null)
                {
                  foreach (var endpoint in tContract.TransportContract.EndPoints)
                  {
                    if (!viewModel.EndPoints.Any(ep => ep.EndPointId.Value == endpoint.EndPointId.Value))
                    {
                      _apiGetCall = $"api/endpoints/{endpoint.EndPointId}";
                      apiCalls.Add(_apiGetCall);
                      var endpointCollection = await _getDataService.GetDataInApiCollection(_apiGetCall, this._jSettings);
                      var anEndpoint = endpointCollection.ToObject<EndPoint>();
                      viewModel.EndPoints.Add(anEndpoint);
                    }
                  }
                }

                if (this._settings.UserPermissions.IsPermitted(PermissionObjectTypes.Transports, null) &&
                    tContract.TransportContract.MessageTypes != null)
                {
                  foreach (var messageType in tContract.TransportContract.MessageTypes)
                  {
                    if (!viewModel.MessageTypes.Any(mt => mt.MessageTypeId.Value == messageType.MessageTypeId.Value))
                    {
                      _apiGetCall = $"api/messagetypes/{messageType.MessageTypeId}";
                      apiCalls.Add(_apiGetCall);
                      var messageTypeCollection = await _getDataService.GetDataInApiCollection(_apiGetCall, this._jSettings);
                      var aMessageType = messageTypeCollection.ToObject<MessageType>();
                      viewModel.MessageTypes.Add(aMessageType);
                    }
                  }
                }
              }
              else
              {
                // Permission Missing Endpoints and/or Transports
                tContract.TransportContract = null;
              }
            }
          }
        }
      }

      // Services are not checked against ids already fetched, so a service listed twice is
      // requested and added twice.
      if (integration.Services != null)
      {
        if (this._settings.UserPermissions.IsPermitted(PermissionObjectTypes.Services, null))
        {
          // Collect all Services in this integration
          foreach (var service in integration.Services)
          {
            _apiGetCall = $"api/services/{service.ServiceId}";
            apiCalls.Add(_apiGetCall);
            var serviceCollection = await _getDataService.GetDataInApiCollection(_apiGetCall, this._jSettings);
            var tService = serviceCollection.ToObject<Service>();
            
            // Collect all Resources
            if (tService.Resources != null)
            {
              foreach (var resource in tService.Resources)
              {
                // Custom metadata is requested separately for each resource and written onto the
                // resource object inside tService, so the view reaches it through the service.
                _apiGetCall = $"api/Resources/{resource.ResourceId}/CustomMetaDatas";
                apiCalls.Add(_apiGetCall);
                try
                {
                  resource.CustomMetaDatas = (await _getDataService.GetDataInApiCollection(_apiGetCall, this._jSettings)).ToObject<List<CustomMetaData>>();
                }
                catch (HttpRequestException e)
                {
                  if (e.StatusCode != global::System.Net.HttpStatusCode.NotFound)
                  {
                    throw;
                  }
                }
              }
            }
            viewModel.Services.Add(tService);
            // Copies the fetched links onto the integration's own service entry; this runs before
            // the system lookup below, so service.System keeps the record embedded in the service
            // even when tService.System is later replaced.
            service.System = tService.System;
            service.Contracts = tService.Contracts;
            service.TransportContracts = tService.TransportContracts;

            if (tService.System != null)
            {
              if (this._settings.UserPermissions.IsPermitted(PermissionObjectTypes.Systems, null))
              {
                // Systems already gathered in the contract pass are reused here, so a system
                // shared by a contract and a service costs one call.
                if (!viewModel.Systems.Any(s => s.SystemId.Value == tService.System.SystemId.Value))
                {
                  // Need to save extra API-Call
                  _apiGetCall = $"api/systems/{tService.System.SystemId}";
                  apiCalls.Add(_apiGetCall);
                  var systemCollection = await _getDataService.GetDataInApiCollection(_apiGetCall, this._jSettings);
                  var system = systemCollection.ToObject<Gallerel.Libraries.Model.Config.System>();
                  tService.System = system;
                  viewModel.Systems.Add(system);
                }
              }
              else
              {
                // Permission Missing Systems or None
                tService.System = null;
              }
            }

            // Uses the same rule as the contract pass: without both permissions,
            // tService.TransportContracts is cleared in the else branch.
            if (this._settings.UserPermissions.IsPermitted(PermissionObjectTypes.EndPoints, null) &&
                this._settings.UserPermissions.IsPermitted(PermissionObjectTypes.Transports, null))
            {
              if (tService.TransportContracts == null)
              {
                // Moves on to the next service; the service has already been added to the model
                // above, so it still appears, only without endpoints or message types.
                continue;
              }

              // Get Endpoint and Message Types for this Transport Contracts
              foreach (var transportContract in tService.TransportContracts)
              {
                // Empty endpoint lists are skipped here, as well as null ones.
                if (this._settings.UserPermissions.IsPermitted(PermissionObjectTypes.EndPoints, null) &&
                      transportContract.EndPoints != null && transportContract.EndPoints.Count > 0)
                {
                  foreach (var endpoint in transportContract.EndPoints)
                  {
                    if (!viewModel.EndPoints.Any(ep => ep.EndPointId.Value == endpoint.EndPointId.Value))
                    {
                      _apiGetCall = $"api/endpoints/{endpoint.EndPointId}";
                      apiCalls.Add(_apiGetCall);
                      var endpointCollection = await _getDataService.GetDataInApiCollection(_apiGetCall, this._jSettings);
                      var anEndpoint = endpointCollection.ToObject<EndPoint>();
                      viewModel.EndPoints.Add(anEndpoint);
                    }
                  }
                }

                if (this._settings.UserPermissions.IsPermitted(PermissionObjectTypes.Transports, null) &&
                      transportContract.MessageTypes != null && transportContract.MessageTypes.Count > 0)
                {
                  foreach (var messageType in transportContract.MessageTypes)
                  {
                    if (!viewModel.MessageTypes.Any(mt => mt.MessageTypeId.Value == messageType.MessageTypeId.Value))
                    {
                      _apiGetCall = $"api/messagetypes/{messageType.MessageTypeId}";
                      apiCalls.Add(_apiGetCall);
                      var messageTypeCollection = await _getDataService.GetDataInApiCollection(_apiGetCall, this._jSettings);
                      var aMessageType = messageTypeCollection.ToObject<MessageType>();
                      viewModel.MessageTypes.Add(aMessageType);
                    }
                  }
                }
              }
            }
            else
            {
              // Permission Missing Endpoints and/or Transports
              tService.TransportContracts = null;
            }
          }
        }
      }

      return viewModel;
    }

    /// <summary>
    /// Partial-view action that shows one integration; API failures become an error partial instead
    /// of an exception.
    /// </summary>
    [GallerelActivePart(Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager.IntegrationManagerLight.Repository)]
    [Authorize(Policy = "Repository_A:Repository_Integrations")]
    public async Task<PartialViewResult> FullIntegrationInformation(int integrationId)
    {
      // Created outside the try block so that both catch blocks can report the calls made before
      // the failure.
      var apiCalls = new List<string>();

      try
      {
        // GetOrError gives either the integration or a view result that describes the failed
        // request.
        var (integration, viewResult) = await this.GetOrError(async () =>
        {
          // Preparing DataStructure for View(integration, mTrail)
          var integrationCollection = await _getDataService.GetDataInApiCollection($"api/integrations/{integrationId}/?extractCustomValues=true", this._jSettings);
          return integrationCollection.ToObject<Gallerel.Libraries.Model.Config.Integration>();
        });

        // A null integration means the first request did not succeed, so its error view is
        // returned and no further calls are made.
        if (integration == null) return PartialView(viewResult); // Return error mTrail OK/401/404.

        var viewModel = await GetFullIntegrationViewModel(integration, apiCalls);

        return PartialView("Repository/Integrations/FullIntegrationPartial", viewModel);
      }
      catch (HttpRequestException error)
      {
        var args = "";

        if (apiCalls.Count > 0)
        {
          // Joins the calls with commas, for example ["api/Contracts/3", "api/systems/9"] becomes
          // "api/Contracts/3, api/systems/9"; the Count check is needed because Aggregate without
          // a seed throws on an empty list.
          args = apiCalls.Aggregate((current, next) => current + ", " + next);
        }

        _logger.LogError(error, "{ApiCalls}", args);
        // The extension picks the error view and model from the HTTP failure and passes the
        // recorded calls on to it.
        var (viewName, errorViewModel) = error.CreatePartialViewErrorFromWebException(false, apiCalls);

        return PartialView(viewName, errorViewModel);
      }
      catch (Exception error)
      {
        var args = "";

        if (apiCalls.Count > 0)
        {
          args = apiCalls.Aggregate((current, next) => current + ", " + next);
        }

        _logger.LogError(error, args);
        var errorViewModel = error.CreatePartialViewError500FromException(false, "Error in Generation of Integration", apiCalls);

        return PartialView("Error/500", errorViewModel);
      }
    }

    [GallerelActivePart(Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager.IntegrationManagerLight.Systems)]
    [Authorize(Policy = "Repository_A:Repository_Systems")]
    public ActionResult Systems()
    {
      return View("~/Views/Admin/Systems.cshtml");
    }

    /// <summary>
    /// Shows one system by id as a read-only page through the shared GetReadOnlyView helper.
    /// </summary>
    [GallerelActivePart(Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager.IntegrationManagerLight.Systems)]
    [Authorize(Policy = "Repository_A:Repository_Systems")]
    public async Task<ViewResult> System(int id)
    {
      var viewResult = await this.GetReadOnlyView<Gallerel.Libraries.Model.Config.System>(id);
      return viewResult;
    }

    /// <summary>
    /// Returns the full record for a system that is referenced in a landscape, requesting it at
    /// most once per id by caching it in viewModel.Systems.
    /// </summary>
    private async Task<Gallerel.Libraries.Model.Config.System> GetSystemForLandscape(List<string> apiCalls, IntegrationLandscapeViewModel viewModel, Gallerel.Libraries.Model.Config.System system)
    {
      // SingleOrDefault throws if the cache already holds two systems with the same id, so the
      // cache must stay free of duplicates.
      var tSystem = viewModel.Systems.SingleOrDefault(s => s.SystemId.Value == system.SystemId.Value);

      if (tSystem == null)
      {
        try
        {
          var _systemApiCall = $"api/systems/{system.SystemId.Value}";
          // The call is recorded even when the request fails, so apiCalls also lists systems that
          // could not be loaded.
          apiCalls.Add(_systemApiCall);
          var systemCollection = await _getDataService.GetDataInApiCollection(_systemApiCall, this._jSettings);
          tSystem = systemCollection.ToObject<Gallerel.Libraries.Model.Config.System>();
          viewModel.Systems.Add(tSystem);
        }
        catch
        {
          // Ignore, this mean the User does not have access to this object.
        }
      }
      // Returns the cached or newly fetched system, or null if the request failed.
      return tSystem;
    }
  }
}
