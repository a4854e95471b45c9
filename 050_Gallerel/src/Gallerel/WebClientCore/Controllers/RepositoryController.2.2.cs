/*
 * Builds the integration landscape page for one integration. It fetches the integration and its
 * saved layout, then fetches each non-deleted contract and service in turn to build diagram nodes,
 * edges between them, and the system groups that hold them. Contracts are handled before services
 * because the service step reads viewModel.Contracts and contractServiceConnections, which the
 * contract step fills. The maps of synthetic anchor ids (serviceIds, contractIds) are filled
 * before either step, and the map of unique systems is filled during both and read at the end.
 * Saved positions are matched by item type and id, and the finished nodes, edges and groups are
 * serialized to JSON on the view model.
 */
#region Intro

using System.Net.Http;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Error;
using Gallerel.WebClientCore.Models.Landscape;

#endregion

namespace Gallerel.WebClientCore.Controllers
{
  public partial class RepositoryController : Controller
  {
    /// <summary>
    /// Integration Landscape
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    [GallerelActivePart(ProductSecurity.IntegrationManager.IntegrationManagerLight)]
    [Authorize(Policy = "Repository_AC:Repository_Integrations,Repository_Services,Repository_Systems")]
    public async Task<ActionResult> IntegrationLandscape(int id)
    {
      // The view reads the requested integration id from ViewBag, so it is set even when a later
      // step fails and an error view is returned.
      ViewBag.Id = id;

      // Keep track of all APIs that we call for debugging purposes.
      List<string> apiCalls = new();
      // apiUrl is overwritten before each request; it is declared outside the try block so it
      // stays in scope for the whole method.
      string apiUrl = string.Empty;

      // Get Integration for ViewModel
      apiUrl = $"api/integrations/{id}/?extractCustomValues=true";

      // Any exception thrown from here to the final return becomes an error view.
      // HttpRequestException gets its own partial view, and every other exception, such as a
      // duplicate key in a dictionary or a null .Value, gets the 500 partial view.
      try
      {
        // Neither this integration request nor the layout request below is added to apiCalls. In
        // this method, only the per-contract and per-service URLs are recorded for the error log.
        ApiCollection integrationApi = await _getDataService.GetDataInApiCollection(
            apiUrl, _jSettings);

        Gallerel.Libraries.Model.Config.Integration integration = integrationApi.ToObject<Gallerel.Libraries.Model.Config.Integration>();

        apiUrl = $"api/integrations/{id}/IntegrationLandscape?displayMode=0";

        ApiCollection integrationLandscapeApi = await _getDataService.GetDataInApiCollection(
            apiUrl, _jSettings);

        // The layout request uses displayMode=0. Its stored positions decide where each contract,
        // service and system is drawn.
        IntegrationLandscape? landscape = integrationLandscapeApi.ToObject<IntegrationLandscape>();

        List<IntegrationLandscapePosition>? integrationLandscapePositions;
        // When there is no layout, or it has no positions, an empty list is used instead. Every
        // later FirstOrDefault lookup then returns null, and all nodes are sent without a saved
        // position.
        if (landscape is null || !landscape.TryGetPositions(out integrationLandscapePositions))
        {
          integrationLandscapePositions = new();
        }

        // The same integration object is kept on the view model. The services loop later copies
        // System, Contracts and TransportContracts onto the integration's own service entries.
        Gallerel.WebClientCore.Models.IntegrationLandscapeViewModel viewModel = new Gallerel.WebClientCore.Models.IntegrationLandscapeViewModel();

        // Maintain a dictionary of unique systems so that we reuse a single System object for all services and contracts
        Dictionary<int, Gallerel.Libraries.Model.Config.System> systems = [];

        // System to Service connections
        List<KeyValuePair<Gallerel.Libraries.Model.Config.System, Gallerel.Libraries.Model.Config.Service>> systemServiceConnections = [];

        // System to Contract connections
        List<KeyValuePair<Gallerel.Libraries.Model.Config.System, Gallerel.Libraries.Model.Config.Contract>> systemContractConnections = [];

        // Service to Service connections
        List<KeyValuePair<Gallerel.Libraries.Model.Config.Service, Gallerel.Libraries.Model.Config.Service>> serviceServiceConnections = [];

        // Contract to Service connections
        List<KeyValuePair<Gallerel.Libraries.Model.Config.Contract, Gallerel.Libraries.Model.Config.Service>> contractServiceConnections = [];
        viewModel.Integration = integration;

        // Synthetic anchor ids start at 1000 and step by 2 for each item. With two services and
        // one contract, the services get 1000 and 1002 and the contract gets 1004, because
        // services are numbered first.
        long uuid = 1000L; // Avoid conflicts with Service or Contract IDs

        // Create a unique id for each service by combining type and service id
        Dictionary<int, SourceTarget> serviceIds = [];
        if (integration.Services != null)
        {
          foreach (Gallerel.Libraries.Model.Config.Service service in integration.Services.Where(s => !s.IsDeleted))
          {
            // Dictionary.Add throws on a repeated ServiceId, so an integration listing the same
            // non-deleted service twice ends in the 500 error view. Deleted services get no entry,
            // so relations that point to them are ignored later.
            serviceIds.Add(service.ServiceId.Value, new SourceTarget(uuid)); uuid += 2;
          }
        }

        // Create a unique id for each contract by combining type and contract id
        Dictionary<int, SourceTarget> contractIds = [];
        if (integration.Contracts != null)
        {
          foreach (Gallerel.Libraries.Model.Config.Contract contract in integration.Contracts.Where(c => !c.IsDeleted))
          {
            // Contracts share the same counter after the services, which keeps contract and
            // service anchors apart. Only non-deleted contracts get an entry, and the endpoint
            // lookup below relies on this.
            contractIds.Add(contract.ContractId.Value, new SourceTarget(uuid)); uuid += 2;
          }
        }

        // repositoryItems collects every diagram node: contract nodes first, then service nodes.
        // The system groups later count their members from this list. edges holds anonymous
        // source/target/type objects for the client.
        List<JTKNode> repositoryItems = new();
        List<object> edges = new();

        // Add Contracts first
        if (ViewBag.UseContracts && integration.Contracts != null)
        {
          // No Contracts are allowed..?
          if (_settings.UserPermissions.IsPermitted(PermissionObjectTypes.SecurityContractsInIntegrations)
            is false)
          {
            // A non-null but empty Contracts list still reaches this permission check. Without the
            // contracts permission the whole page is replaced by the 403 view, not just the
            // contract nodes.
            string reason = ErrorAccessLevel(new() { PermissionObjectTypes.SecurityContractsInIntegrations }, true);

            // The request method and URI are HTML-encoded before being placed into the HTML
            // message, because the view renders Message as markup.
            var viewModelErrorAccess = new ErrorViewModel()
            {

              ErrorFromWebApi = false,
              ErrorFromUser = true,
              ErrorFromWebClient = false,

              Message = $"<i class=\"fas fa-fw fa-do-not-enter text-danger\"></i> You have no access to this page. Permit error: {reason}; please get in touch with an Administrator for further assistance. <div class=\"mt-4 alert alert-secondary\"><samp>{System.Net.WebUtility.HtmlEncode(HttpContext.Request.Method)} {System.Net.WebUtility.HtmlEncode(HttpContext.GetRequestUriString())}</samp><div class=\"text-alert-version\">{HtmlExtensions.AssemblyVersion()}</div></div>",
              Title = "Forbidden",
              StatusCode = 403,
              ApiUrls = new() { "abc" } // dont use getAssemblyInformationalText, this controller is already slow.
            };

            // Returning here skips the services and systems entirely, so nothing of the landscape
            // is shown.
            return View("Error/403", viewModelErrorAccess);
          }

          foreach (Gallerel.Libraries.Model.Config.Contract contract in integration.Contracts.Where(c => !c.IsDeleted))
          {
            // A ContractId already in viewModel.Contracts is skipped. A contract listed twice is
            // therefore fetched once and drawn as one node.
            if (!viewModel.Contracts.Any(c => c.ContractId.Value == contract.ContractId.Value))
            {
              apiUrl = $"api/Contracts/{contract.ContractId.Value}";

              // The URL recorded for the error log is built separately from the one passed to the
              // request on the next line.
              apiCalls.Add(apiUrl);

              ApiCollection contractApi = await _getDataService.GetDataInApiCollection(
                $"api/contracts/{contract.ContractId.Value}", _jSettings);

              // The freshly fetched contract, not the integration's entry, supplies the name, the
              // System, the Service and the TransportContract used below.
              Gallerel.Libraries.Model.Config.Contract tContract = contractApi.ToObject<Gallerel.Libraries.Model.Config.Contract>();

              viewModel.Contracts.Add(tContract);
              string contractId = $"contractId_{tContract.ContractId.Value}";

              int? systemId = null;

              // System
              if (tContract.System is not null)
              {
                // Are Systems allowed..?
                if (_settings.UserPermissions.IsPermitted(PermissionObjectTypes.SecuritySystemsInIntegrations)
                  is true)
                {
                  // We are permitted to see the System connected to the Contract
                  try
                  {
                    // A failure while loading the full system is ignored. The contract then keeps
                    // the System it came with, and its SystemId is still used for grouping.
                    tContract.System = await GetSystemForLandscape(apiCalls, viewModel, tContract.System);
                  }
                  catch
                  {
                    // Its okay if we encounter trouble
                  }
                }
                else
                {
                  // Can't see Systems, but we still need a System object
                  tContract.System = new Gallerel.Libraries.Model.Config.System()
                  {
                    SystemId = tContract.System.SystemId,
                    Name = $"{{SystemId:{tContract.System.SystemId}}}",
                    Description = "The name of the System is not shown. "
                  };

                  // Without the systems permission, a placeholder with the same SystemId and a
                  // name such as {SystemId:7} stands in. The group still forms, but the real name
                  // is hidden.
                  viewModel.Systems.Add(tContract.System);
                }

                // systemId being set is what later puts this contract inside a system group.
                systemId = tContract.System.SystemId.Value;
                systemContractConnections.Add(new KeyValuePair<Gallerel.Libraries.Model.Config.System, Gallerel.Libraries.Model.Config.Contract>(tContract.System, tContract));

                // The first System object stored for an id is the one used when groups are built.
                // A later contract or service with the same SystemId adds no second group.
                if (!systems.ContainsKey(tContract.System.SystemId.Value))
                {
                  systems.Add(tContract.System.SystemId.Value, tContract.System);
                }
              }

              // service stays null when the contract has no target service. In that case the node
              // is sent with a null filter.
              Gallerel.Libraries.Model.Config.Service? service = null;

              // Service
              List<object> targetServices = new();
              if (tContract.Service is not null)
              {
                // This Contract relies on a target Service
                service = tContract.Service;

                // A contract is linked only to a service that is a non-deleted member of this
                // integration. A target service outside the integration adds no anchor, no
                // connection and no edge.
                if (serviceIds.ContainsKey(tContract.Service.ServiceId!.Value))
                {
                  targetServices.Add(new
                  {
                    target = serviceIds[tContract.Service.ServiceId!.Value].TargetUUID // Connect to the Target (Where)
                  });

                  // Check if the Service existing in the Integration
                  contractServiceConnections.Add(new KeyValuePair<Gallerel.Libraries.Model.Config.Contract, Gallerel.Libraries.Model.Config.Service>(tContract, tContract.Service));

                  string serviceId = $"serviceId_{tContract.Service.ServiceId}";
                  // Edge ids use the same prefixed strings as the node ids, for example
                  // contractId_12 to serviceId_34, so the client can match edges to nodes.
                  edges.Add(new { source = contractId, target = serviceId, data = new { type = "contractServices" } });
                }
              }

              List<object> endpoints = new();
              // The contract's single endpoint is its SourceUUID, paired with the target anchors
              // of the services it feeds.
              endpoints.Add(new { id = contractIds[contract.ContractId!.Value].SourceUUID, targetServices = targetServices });

              List<object> edgeAnchors = endpoints;

              object? filter = null;
              if (service is not null)
              {
                // filter carries the target service's id and name with the contract node's data.
                filter = new { serviceId = service.ServiceId, name = service.Name };
              }

              // link the unique id to the service ids (mapping real config ids to synthetic/fake ids)
              if (systemId is not null)
              {
                // The grouped and ungrouped contract nodes differ only in Group. Group uses the
                // same systemId_ prefix as the JTKGroup ids built at the end, so the node is drawn
                // inside that system.
                GallerelContract gallerelContractGroupChild = new()
                {
                  Type = $"gallerelcontract", // Send type as string since it will be used in javascript, not C#
                  Id = contractId,
                  Name = tContract.Name,
                  Group = $"systemId_{systemId}",
                  Data = new
                  {
                    contractId = tContract.ContractId!.Value,
                    isDeleted = tContract.IsDeleted,
                    filter = filter,
                    hasTransportContract = tContract.TransportContract is not null ? 1 : 0,
                  }
                };

                // A saved position is matched by type Contract and by ContractId.
                IntegrationLandscapePosition? position = integrationLandscapePositions.FirstOrDefault(p => p.Type == RepositoryTypes.Contract && p.Id == tContract.ContractId.Value);

                if (position is not null)
                {
                  gallerelContractGroupChild.Left = position.Left;
                  gallerelContractGroupChild.Top = position.Top;

                  // A stored coordinate of 0 is sent as 1. A node saved at (0, 250) is therefore
                  // placed at (1, 250).
                  if (gallerelContractGroupChild.Left == 0) gallerelContractGroupChild.Left = 1;
                  if (gallerelContractGroupChild.Top == 0) gallerelContractGroupChild.Top = 1;

                  if (position.Properties is not null)
                  {
                    // DisplayType
                    if (position.Properties.TryGetValue("displayType", out string? displayTypeString))
                    {
                      // displayType is applied only when the stored string parses as an int. Any
                      // other value leaves the node's default DisplayType.
                      if (int.TryParse(displayTypeString, out int displayType))
                      {
                        gallerelContractGroupChild.DisplayType = displayType;
                      }
                    }
                  }
                }

                repositoryItems.Add(gallerelContractGroupChild);
              }
              else
              {
                // A contract without a System gets no Group and is drawn outside all system
                // groups.
                GallerelContract gallerelContractGroupChild = new()
                {
                  Type = $"gallerelcontract", // Send type as string since it will be used in javascript, not C#
                  Id = contractId,
                  Name = tContract.Name,

                  Data = new
                  {
                    contractId = tContract.ContractId!.Value,
                    isDeleted = tContract.IsDeleted,
                    filter = filter,
                    hasTransportContract = tContract.TransportContract is not null ? 1 : 0,
                  }
                };

                // The position, coordinate and displayType handling here repeats the grouped
                // branch above.
                IntegrationLandscapePosition? position = integrationLandscapePositions.FirstOrDefault(p => p.Type == RepositoryTypes.Contract && p.Id == tContract.ContractId.Value);

                if (position is not null)
                {
                  gallerelContractGroupChild.Left = position.Left;
                  gallerelContractGroupChild.Top = position.Top;

                  if (gallerelContractGroupChild.Left == 0) gallerelContractGroupChild.Left = 1;
                  if (gallerelContractGroupChild.Top == 0) gallerelContractGroupChild.Top = 1;

                  if (position.Properties is not null)
                  {
                    // DisplayType
                    if (position.Properties.TryGetValue("displayType", out string? displayTypeString))
                    {
                      if (int.TryParse(displayTypeString, out int displayType))
                      {
                        gallerelContractGroupChild.DisplayType = displayType;
                      }
                    }
                  }
                }

                repositoryItems.Add(gallerelContractGroupChild);
              }
            }
          }
        }

        // Add Services second
        if (integration.Services != null)
        {
          // Every non-deleted service is fetched one by one, so the page makes one service request
          // and one BPM request per service.
          foreach (Gallerel.Libraries.Model.Config.Service service in integration.Services.Where(s => !s.IsDeleted))
          {
            apiUrl = $"api/services/{service.ServiceId.Value}";

            apiCalls.Add(apiUrl);

            ApiCollection serviceApi = await _getDataService.GetDataInApiCollection(
                apiUrl, _jSettings);

            Gallerel.Libraries.Model.Config.Service tService = serviceApi.ToObject<Gallerel.Libraries.Model.Config.Service>();

            viewModel.Services.Add(tService);
            // The details fetched for the service are copied onto the integration's own entry, so
            // viewModel.Integration also carries each service's system, contracts and transport
            // contracts.
            service.System = tService.System;
            service.Contracts = tService.Contracts;
            service.TransportContracts = tService.TransportContracts;

            // Target Services
            List<object> targetServices = new();

            // Source Services
            List<object> sourceServices = new();

            // Inbound relations to services outside the integration, or to deleted services, are
            // skipped because they have no serviceIds entry.
            if (tService.ServiceRelationsInbound != null)
              foreach (Gallerel.Libraries.Model.Config.Service source in tService.ServiceRelationsInbound)
              {
                if (serviceIds.ContainsKey(source.ServiceId!.Value))
                {
                  sourceServices.Add(new
                  {
                    source = serviceIds[source.ServiceId!.Value].SourceUUID // Connect to the Source (from where)
                  });

                  // Both the inbound and the outbound pairs store the other service as the key and
                  // this service as the value.
                  serviceServiceConnections.Add(new KeyValuePair<Gallerel.Libraries.Model.Config.Service, Gallerel.Libraries.Model.Config.Service>(source, tService));
                }
              }

            if (tService.ServiceRelationsOutbound != null)
              foreach (Gallerel.Libraries.Model.Config.Service target in tService.ServiceRelationsOutbound)
              {
                if (serviceIds.ContainsKey(target.ServiceId!.Value))
                {
                  // Outbound edges are added only from this side. An edge between two services
                  // therefore comes from the service whose outbound list names the other, and its
                  // direction pair decides the edge type.
                  string singleServiceId = $"serviceId_{tService.ServiceId}";
                  string otherServiceId = $"serviceId_{target.ServiceId}";

                  // From this to other
                  if (tService.Direction is Direction.InboundToGallerel or Direction.BidirectionalToGallerel)
                  {
                    // Check if the same system
                    if (tService.IsOutboundWithinSystem!.Value) // Not null if tService.Direction is InboundToGallerel or BidirectionalToGallerel
                    {
                      // An internal edge needs this service inbound or bidirectional to Gallerel,
                      // outbound within the same system, and the other service inbound or
                      // bidirectional to its target.
                      if (target.Direction is Direction.InboundToTarget || target.Direction == Direction.BidirectionalToTarget)
                      {
                        // Internal Connection
                        edges.Add(new { source = singleServiceId, target = otherServiceId, data = new { type = "internal" } });
                      }
                    }
                  }
                  else if (tService.Direction is Direction.InboundToTarget)
                  {
                    // One way connection
                    if (target.Direction is Direction.InboundToGallerel)
                    {
                      // A one-way edge needs this service inbound to its target and the other
                      // inbound to Gallerel. A two-way edge needs both to be bidirectional in
                      // opposite directions. Any other pair gets anchors but no edge.
                      edges.Add(new { source = singleServiceId, target = otherServiceId, data = new { type = "external-one-way" } });
                    }
                  }
                  else if (tService.Direction == Direction.BidirectionalToTarget && target.Direction is Direction.BidirectionalToGallerel)
                  {
                    // TWO WAY connection
                    edges.Add(new { source = singleServiceId, target = otherServiceId, data = new { type = "external-two-way" } });
                  }

                  // A target anchor is added for every outbound relation inside the integration,
                  // even when no direction pair matched and no edge was created.
                  targetServices.Add(new
                  {
                    target = serviceIds[target.ServiceId!.Value].TargetUUID // Connect to the Target (Where)
                  });

                  serviceServiceConnections.Add(new KeyValuePair<Gallerel.Libraries.Model.Config.Service, Gallerel.Libraries.Model.Config.Service>(target, tService));
                }
              }

            // Check for Contracts
            if (ViewBag.UseContracts)
            {
              // Add Contracts as sources for Node
              if (tService.Contracts != null)
              {
                // A connection to a Contract
                foreach (Gallerel.Libraries.Model.Config.Contract usedContract in tService.Contracts)
                {
                  // Only contracts already processed in the contract step, and therefore present
                  // in viewModel.Contracts, can feed a service. This needs ViewBag.UseContracts to
                  // be true here as well.
                  Gallerel.Libraries.Model.Config.Contract? existingContract = viewModel.Contracts.FirstOrDefault(c => c.ContractId.Value == usedContract.ContractId.Value); // Must exists in the integration...

                  if (existingContract != null)
                  {
                    // A used contract gets a source anchor only if the contract step linked it to
                    // some target service in the integration. The break stops after the first
                    // match, so each contract adds at most one anchor.
                    foreach (KeyValuePair<Gallerel.Libraries.Model.Config.Contract, Gallerel.Libraries.Model.Config.Service> contractService in contractServiceConnections)
                    {
                      if (contractService.Key.ContractId == existingContract.ContractId)
                      {
                        sourceServices.Add(new
                        {
                          source = contractIds[existingContract.ContractId!.Value].SourceUUID, // Connect to the Source (from where)
                        });
                        break; // Until next contract
                      }
                    }
                  }
                }
              }
            }

            // Each service has two endpoints: its SourceUUID carries the inbound anchors and its
            // TargetUUID carries the outbound anchors.
            List<object> endpoints = new()
            {
                new { id = serviceIds[service.ServiceId!.Value].SourceUUID, sourceServices = sourceServices },
                new { id = serviceIds[service.ServiceId!.Value].TargetUUID, targetServices = targetServices },
            };

            List<object> edgeAnchors = endpoints;

            // link the unique id to the service ids (mapping real config ids to synthetic/fake ids)
            int? systemId = null;

            // System
            if (tService.System is not null)
            {
              // Are Systems allowed..?
              if (_settings.UserPermissions.IsPermitted(PermissionObjectTypes.SecuritySystemsInIntegrations)
                is true)
              {
                // We are permitted to see System connected to service
                try
                {
                  // As with contracts, a failure while loading the system is ignored. The service
                  // keeps its original System reference, and its SystemId is still used.
                  tService.System = await GetSystemForLandscape(apiCalls, viewModel, tService.System);
                }
                catch
                {
                  // Its okay if we encounter trouble
                }
              }
              else
              {
                // Can't see Systems, but we still need a System object
                tService.System = new Gallerel.Libraries.Model.Config.System()
                {
                  SystemId = tService.System.SystemId,
                  Name = $"{{SystemId:{tService.System.SystemId}}}",
                  Description = "The name of the System is not shown. "
                };

                // The placeholder is added to viewModel.Systems so the system list still shows an
                // entry for the hidden system.
                viewModel.Systems.Add(tService.System);
              }

              // Setting systemId here decides between the grouped and ungrouped service node
              // below.
              systemId = tService.System.SystemId.Value;
              systemServiceConnections.Add(new KeyValuePair<Gallerel.Libraries.Model.Config.System, Gallerel.Libraries.Model.Config.Service>(tService.System, tService));

              if (!systems.ContainsKey(tService.System.SystemId.Value))
              {
                systems.Add(tService.System.SystemId.Value, tService.System);
              }
            }

            // To be able to present a count on number of BPMs for a Service
            apiUrl = $"api/BPMs?includeDeleted=false&numberOfItems=0&page=0&serviceIds={service.ServiceId.Value}";
            // numberOfItems=0 and page=0 ask only for the pagination total, not for BPM items.
            // This request is sent without _jSettings, unlike the others.
            ApiCollection? bpmpApi = await _getDataService.GetDataInApiCollection(
              apiUrl);

            // A null response gives a null count, which is sent to the client as bpmsCount null.
            long? BPMCount = bpmpApi?.Collection.Pagination.TotalNumberOfItemsAvailable;

            if (systemId is not null)
            {
              // The node type embeds the numeric direction. A service with Direction value 2
              // becomes type gallerelservice2, so the client can pick a template per direction.
              JTKNode gallerelServiceOrBoardingPlatform = new GallerelService()
              {
                // Send type as string since it will be used in javascript, not C#
                Type = $"gallerelservice{(int)tService.Direction}",

                // Set group (A SYSTEM!)
                Id = $"serviceId_{tService.ServiceId.Value}",
                Name = tService.Name,
                Group = $"systemId_{systemId}",

                Data = new
                {
                  serviceId = tService.ServiceId.Value,
                  isDeleted = tService.IsDeleted,
                  direction = (int)tService.Direction,
                  transportContractsCount = tService.TransportContracts.Count,
                  bpmsCount = BPMCount
                }
              };

              // Give it a position
              IntegrationLandscapePosition? position = integrationLandscapePositions.FirstOrDefault(p => p.Type == RepositoryTypes.Service && p.Id == tService.ServiceId.Value);

              // A saved position is matched by type Service and by ServiceId, with the same rule
              // that turns a 0 coordinate into 1.
              if (position is not null)
              {
                gallerelServiceOrBoardingPlatform.Left = position.Left;
                gallerelServiceOrBoardingPlatform.Top = position.Top;

                if (gallerelServiceOrBoardingPlatform.Left == 0) gallerelServiceOrBoardingPlatform.Left = 1;
                if (gallerelServiceOrBoardingPlatform.Top == 0) gallerelServiceOrBoardingPlatform.Top = 1;

                if (position.Properties is not null)
                {
                  // DisplayType
                  if (position.Properties.TryGetValue("displayType", out string? displayTypeString))
                  {
                    // A non-numeric displayType leaves the default.
                    if (int.TryParse(displayTypeString, out int displayType))
                    {
                      gallerelServiceOrBoardingPlatform.DisplayType = displayType;
                    }
                  }
                }
              }

              repositoryItems.Add(gallerelServiceOrBoardingPlatform);
            }
            else
            {
              // A service without a System gets no Group and is drawn outside all system groups,
              // just like an ungrouped contract.
              JTKNode gallerelServiceOrBoardingPlatform = new GallerelService()
              {
                // Send type as string since it will be used in javascript, not C#
                Type = $"gallerelservice{(int)tService.Direction}",

                // Set service
                Id = $"serviceId_{tService.ServiceId.Value}",
                Name = tService.Name,

                Data = new
                {
                  serviceId = tService.ServiceId.Value,
                  isDeleted = tService.IsDeleted,
                  direction = (int)tService.Direction,
                  transportContractsCount = tService.TransportContracts.Count,
                  bpmsCount = BPMCount
                }
              };

              // Give it a position
              IntegrationLandscapePosition? position = integrationLandscapePositions.FirstOrDefault(p => p.Type == RepositoryTypes.Service && p.Id == tService.ServiceId.Value);

              // The position handling here is the same as in the grouped branch.
              if (position is not null)
              {
                gallerelServiceOrBoardingPlatform.Left = position.Left;
                gallerelServiceOrBoardingPlatform.Top = position.Top;

                if (gallerelServiceOrBoardingPlatform.Left == 0) gallerelServiceOrBoardingPlatform.Left = 1;
                if (gallerelServiceOrBoardingPlatform.Top == 0) gallerelServiceOrBoardingPlatform.Top = 1;

                if (position.Properties is not null)
                {
                  // DisplayType
                  if (position.Properties.TryGetValue("displayType", out string? displayTypeString))
                  {
                    if (int.TryParse(displayTypeString, out int displayType))
                    {
                      gallerelServiceOrBoardingPlatform.DisplayType = displayType;
                    }
                  }
                }
              }

              repositoryItems.Add(gallerelServiceOrBoardingPlatform);
            }
          }
        }

        // Add Groups (Systems) for JSTree
        List<object> systemGroups = new();

        // A group is created only for systems attached to a processed contract or service.
        // Enumeration order follows the dictionary, not registration order.
        foreach (KeyValuePair<int, Gallerel.Libraries.Model.Config.System> systemKVP in systems)
        {
          Gallerel.Libraries.Model.Config.System system = systemKVP.Value;

          // Count how many services / how many Contracts exists for the system
          string groupId = $"systemId_{system.SystemId}";

          // The counts compare exact runtime types, so only GallerelService and GallerelContract
          // instances whose Group equals this groupId are counted. IntegrationsCount is awaited
          // once per system, which adds one call per group.
          var systemGroup = new JTKGroup
          {
            Type = "gallerelsystem",
            Name = system.Name,
            Id = groupId,

            Data = new
            {
              systemId = system.SystemId.Value,
              isDeleted = system.IsDeleted
            },

            ServicesCount = repositoryItems.Count(a => a.GetType() == typeof(GallerelService) && a.Group == groupId),
            ContractsCount = repositoryItems.Count(a => a.GetType() == typeof(GallerelContract) && a.Group == groupId),
            IntegrationsCount = await CountIntegrationsForSystemInLandscape(apiCalls, viewModel, system),
            Collapsed = false
          };

          // Give it a position
          IntegrationLandscapePosition? position = integrationLandscapePositions.FirstOrDefault(p => p.Type == RepositoryTypes.System && p.Id == system.SystemId.Value);

          if (position is not null)
          {
            // Height and Width are applied only when stored. Otherwise the group keeps its default
            // size.
            if (position.Height.HasValue) systemGroup.Height = position.Height.Value;
            if (position.Width.HasValue) systemGroup.Width = position.Width.Value;

            systemGroup.Left = position.Left;
            systemGroup.Top = position.Top;

            // A system group's stored coordinate of 0 also becomes 1.
            if (systemGroup.Left == 0) systemGroup.Left = 1;
            if (systemGroup.Top == 0) systemGroup.Top = 1;

            // Check possible properties for System
            if (position.Properties is not null)
            {
              // collapsed
              if (position.Properties.TryGetValue("collapsed", out string? collapsedString))
              {
                // bool.TryParse accepts true or false in any letter case. An unparsable value
                // keeps Collapsed false.
                if (bool.TryParse(collapsedString, out bool collapsed))
                {
                  systemGroup.Collapsed = collapsed;
                }
              }
            }
          }

          systemGroups.Add(systemGroup);
        }

        // Groups and nodes are serialized on their own and again inside the combined diagram
        // object below.
        viewModel.systemGroups = Newtonsoft.Json.JsonConvert.SerializeObject(systemGroups);
        viewModel.repositoryItems = Newtonsoft.Json.JsonConvert.SerializeObject(repositoryItems);

        // The combined object sends nodes, edges and groups with an empty endpoints list. The
        // per-node endpoint lists built above are not part of it.
        var obj = new
        {
          nodes = repositoryItems,
          edges = edges,
          endpoints = new List<object>(),
          groups = systemGroups
        };

        viewModel.JsPlumbJson = Newtonsoft.Json.JsonConvert.SerializeObject(obj);

        // Services and Systems were appended in processing order, and Reverse flips that order for
        // display.
        viewModel.Services.Reverse(); // Present in Service registration order
        viewModel.Systems.Reverse(); // Present in System registration order

        return View(viewModel);
      }
      catch (HttpRequestException ex)
      {
        string apiUrlist = "";

        // Aggregate throws on an empty sequence, so the URL list is joined only when at least one
        // call was recorded. Two recorded calls become "api/Contracts/3, api/services/5".
        if (apiCalls.Count > 0)
        {
          apiUrlist = apiCalls.Aggregate((current, next) => current + ", " + next);
        }

        // The joined URL list is passed as the log message, so the log shows which detail requests
        // had been reached.
        _logger.LogError(ex, apiUrlist);

        (string viewName, ErrorViewModel viewModel) = ex.CreatePartialViewErrorFromWebException(true, apiCalls);

        // A partial view is returned instead of the full page.
        return PartialView(viewName, viewModel);
      }
      catch (Exception ex)
      {
        string apiUrlist = "";

        // The same guard against an empty list is needed as in the HttpRequestException branch.
        if (apiCalls.Count > 0)
        {
          apiUrlist = apiCalls.Aggregate((current, next) => current + ", " + next);
        }

        _logger.LogError(ex, apiUrlist);

        // Any non-HTTP failure is shown as a 500 partial view with a generation error title and
        // the recorded API calls.
        ErrorViewModel viewModel = ex.CreatePartialViewError500FromException(true, "Error in Generation of Integration", apiCalls);

        return PartialView("Error/500", viewModel);
      }
    }
  }
}
