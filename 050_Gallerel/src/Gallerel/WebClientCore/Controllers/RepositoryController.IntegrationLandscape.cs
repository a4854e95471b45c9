/*
 * Builds the data for an integration's landscape diagram and hands it to a view. It first checks
 * landscape permission when contracts are enabled, then reads the integration and its saved
 * landscape layout. A first pass over contracts and a second pass over services turn each item
 * into a diagram node, add edges between them, and collect the systems they belong to. The systems
 * become groups, and saved positions, sizes, display types and collapse states are applied to
 * nodes and groups. Every data call runs inside one try block, so any failure returns an error
 * page with the logged list of recorded API calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Gallerel.Libraries;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.ProductKeysCore;

using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Landscape;
using Gallerel.WebClientCore.Models.Error;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Filters;

using Gallerel.Libraries.Models.Generic.ProductSecurity;
using Gallerel.Libraries.Models.Generic.Api;

namespace Gallerel.WebClientCore.Controllers
{
    [ViewBagActionFilter(Order = int.MinValue)]
    public partial class RepositoryController : Controller
    {
        /// <summary>
        /// Returns the landscape view for integration id, or a 403 view on missing permission. A
        /// failed HTTP call returns a partial error view, and so does any other exception.
        /// </summary>
        [GallerelActivePart(Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager.IntegrationManagerLight.Repository)]
        [Authorize(Policy = "Repository_AC:Repository_Integrations,Repository_Services,Repository_Systems")]
        public async Task<ActionResult> IntegrationLandscape(int id)
        {
            // The landscape permission is checked only when ViewBag.UseContracts is true. When
            // contracts are off, this check is skipped and the policy on the attribute above is
            // the only gate.
            if (ViewBag.UseContracts && !_settings.UserPermissions.IsPermitted(PermissionObjectTypes.View_IntegrationLandscape))
            {
                // Passing the missing permission produces the text shown after "Permit error" in
                // the message below.
                var permitErrorString = ErrorAccessLevel(new List<PermissionObjectTypes> { PermissionObjectTypes.View_IntegrationLandscape }, true);
                // The request method and URI are HTML-encoded before they are placed into
                // MessageHtml, so characters from the URL appear as text and do not become markup.
                var viewModelError = new ErrorViewModel
                {
                    ErrorFromWebApi = false,
                    ErrorFromUser = true,
                    ErrorFromWebClient = false,
                    MessageHtml = $"<i class=\"fas fa-fw fa-do-not-enter text-danger\"></i> You have no access to this page. Permit error: {permitErrorString}; please get in touch with an Administrator for further assistance. <div class=\"mt-4 alert alert-secondary\"><samp ng-non-bindable>{HttpUtility.HtmlEncode(this.HttpContext.Request.Method)} {HttpUtility.HtmlEncode(this.HttpContext.GetRequestUriString())}</samp><div class=\"text-alert-version\">{HtmlExtensions.AssemblyVersion()}</div></div>",
                    Title = "Forbidden",
                    StatusCode = (int)global::System.Net.HttpStatusCode.Forbidden,
                    ApiUrls = new List<string> { "abc" },
                };
                // This returns a full view, while the catch blocks below return partial views.
                return View("Error/403", viewModelError);
            }

            ViewBag.Id = id;

            // Collects the contract, service and system URIs requested so far. It is also passed
            // to the helper methods, and both catch blocks log it to show which calls ran before
            // the failure.
            List<string> apiCalls = new List<string>();

            // Declared outside the try so each loop can reuse it when recording a call before
            // making it.
            var uri = "";
            try
            {

                // The integration's own data is read with custom values included. Its Services and
                // Contracts lists drive both passes below.
                ApiCollection apiCollection = await _getDataService.GetDataInApiCollection($"api/integrations/{id}/?extractCustomValues=true", _jSettings);

                Integration integration = apiCollection.ToObject<Integration>();

                // Get IntegrationLandscape
                var apiCollectionIntegrationLandscape = await _getDataService.GetDataInApiCollection($"api/integrations/{id}/IntegrationLandscape?displayMode=0", _jSettings);

                // The saved layout of the diagram is read from its own endpoint and is only used
                // to look up positions.
                var integrationLandscape = apiCollectionIntegrationLandscape.ToObject<IntegrationLandscape>();

                // When there is no saved layout or it holds no positions, an empty list is used.
                // Every position lookup below then returns null, and nodes and groups keep their
                // default placement.
                if (integrationLandscape == null || !integrationLandscape.TryGetPositions(out List<IntegrationLandscapePosition> integrationLandscapePositions))
                {
                    integrationLandscapePositions = new List<IntegrationLandscapePosition>();
                }

                var viewModel = new IntegrationLandscapeViewModel();

                // Get all Systems in Integration
                Dictionary<int, Gallerel.Libraries.Model.Config.System> systems = new Dictionary<int, Gallerel.Libraries.Model.Config.System>();

                // Systems and Services in Landscape do NOT have same values in Descriptions and ToolTips
                List<KeyValuePair<Gallerel.Libraries.Model.Config.System, Service>> systemServiceConnections = new List<KeyValuePair<Gallerel.Libraries.Model.Config.System, Service>>();

                // Systems and Contracts in Landscape do NOT have same values in Descriptions and ToolTips
                List<KeyValuePair<Gallerel.Libraries.Model.Config.System, Contract>> systemContractConnections = new List<KeyValuePair<Gallerel.Libraries.Model.Config.System, Contract>>();

                // Services and (external) Services in Landscape do NOT have same values in Descriptions and ToolTips
                List<KeyValuePair<Service, Service>> serviceServiceConnections = new List<KeyValuePair<Service, Service>>();

                // Contracts and Services in Landscape do NOT have same values in Descriptions and ToolTips
                List<KeyValuePair<Contract, Service>> contractServiceConnections = new List<KeyValuePair<Contract, Service>>();

                // viewModel.Integration refers to the same object whose services are updated in
                // the service pass, so the view sees the System, Contracts and TransportContracts
                // copied onto them.
                viewModel.Integration = integration;

                // Running counter that gives each non-deleted service, and then each contract, its
                // own SourceTarget starting value.
                long tUUID = 1000;

                // Maps each non-deleted ServiceId of the integration to its SourceTarget.
                // Membership in this map also decides whether a related service counts as part of
                // the integration.
                Dictionary<int, SourceTarget> serviceIds = new Dictionary<int, SourceTarget>();

                // Preprocess serviceIds
                if (integration.Services != null)
                {
                    foreach (Service cc in integration.Services.Where(s => !s.IsDeleted))
                    {
                        // Numbers go up by 2 per service. Two services get 1000 and 1002, and the
                        // counter then stands at 1004 for the first contract. A ServiceId listed
                        // twice makes Dictionary.Add throw, which ends in the generic 500 error
                        // page.
                        serviceIds.Add(cc.ServiceId.Value, new SourceTarget(tUUID));
                        tUUID += 2;
                    }
                }

                Dictionary<int, SourceTarget> contractIds = new Dictionary<int, SourceTarget>();

                // Preprocess contractIds
                if (integration.Contracts != null)
                {
                    foreach (Contract ct in integration.Contracts.Where(c => !c.IsDeleted))
                    {
                        // Contracts continue the numbering where services stopped, so contract and
                        // service values never collide. As with services, a duplicate ContractId
                        // throws here.
                        contractIds.Add(ct.ContractId.Value, new SourceTarget(tUUID));
                        tUUID += 2;
                    }
                }

                // Nodes of both kinds, contracts and services, go into this list. It is later
                // counted per group and serialized as the diagram's nodes.
                List<JTKNode> repositoryItems = new List<JTKNode>();
                // Edges are anonymous objects whose source and target are node Ids such as
                // "contractId_5" or "serviceId_9". They must match the Id strings built for the
                // nodes, or the diagram cannot connect them.
                List<object> edges = new List<object>();

                // Process all contracts and local service that are connected with contract
                if (ViewBag.UseContracts && integration.Contracts != null)
                {
                    // First pass: each non-deleted contract is fetched in full and becomes a
                    // contract node. This pass must run before the service pass, because the
                    // service pass looks contracts up in viewModel.Contracts.
                    foreach (Contract contract in integration.Contracts.Where(c => !c.IsDeleted))
                    {
                        // A contract already fetched into viewModel.Contracts is not fetched or
                        // drawn again.
                        if (!viewModel.Contracts.Any(c => c.ContractId.Value == contract.ContractId.Value))
                        {
                            // The URI is recorded before the request, so it appears in the error
                            // log even when this very request fails.
                            uri = $"api/Contracts/{contract.ContractId.Value}";
                            apiCalls.Add(uri);

                            var apiContractCollection = await _getDataService.GetDataInApiCollection($"api/contracts/{contract.ContractId.Value}", _jSettings);

                            var tContract = apiContractCollection.ToObject<Contract>();

                            viewModel.Contracts.Add(tContract);

                            // Node Id used both by the contract node and as the source of its edge
                            // to a service.
                            string contractId = $"contractId_{tContract.ContractId.Value}";

                            int? contractSystemId = null;

                            // A contract without a System gets no group and is drawn outside any
                            // system.
                            if (tContract.System != null)
                            {
                                // With permission, the full system is loaded through the helper.
                                // If that helper throws, the exception is swallowed and the System
                                // already on the contract is kept.
                                if (_settings.UserPermissions.IsPermitted(PermissionObjectTypes.View_SystemList_Option))
                                {
                                    try
                                    {
                                        tContract.System = await GetSystemForLandscape(apiCalls, viewModel, tContract.System);
                                    }
                                    catch
                                    {
                                    }
                                }
                                else
                                {
                                    // Without permission, a placeholder hides the name. For
                                    // SystemId 7 the doubled braces produce the literal Name
                                    // "{SystemId:7}". The placeholder is added to
                                    // viewModel.Systems so the view still lists the system.
                                    Gallerel.Libraries.Model.Config.System nullSystem = new Gallerel.Libraries.Model.Config.System
                                    {
                                        SystemId = tContract.System.SystemId,
                                        Name = $"{{SystemId:{tContract.System.SystemId}}}",
                                        Description = $"The name of the System is not shown. ",
                                    };

                                    viewModel.Systems.Add(nullSystem);

                                    tContract.System = nullSystem;
                                }

                                // Sets contractSystemId, which decides below whether the node gets
                                // a Group.
                                contractSystemId = tContract.System.SystemId.Value;

                                systemContractConnections.Add(new KeyValuePair<Gallerel.Libraries.Model.Config.System, Contract>(tContract.System, tContract));

                                // Keyed by SystemId, only the first System object seen for an id
                                // becomes the group. A later contract or service in the same
                                // system reuses that entry.
                                if (!systems.ContainsKey(tContract.System.SystemId.Value))
                                {
                                    systems.Add(tContract.System.SystemId.Value, tContract.System);
                                }
                            }

                            // Remembers the contract's service even when that service is not part
                            // of the integration, so the node can still show it.
                            Service svc = null;

                            List<object> processedServiceIds = new List<object>();

                            // An edge is drawn only to a service that exists in serviceIds. A
                            // contract pointing at a service outside the integration gets no edge,
                            // but it still carries that service in its node data.
                            if (tContract.Service != null)
                            {
                                svc = tContract.Service;

                                // Only add service if it is part of the integration 
                                if (serviceIds.ContainsKey(tContract.Service.ServiceId.Value))
                                {
                                    processedServiceIds.Add(new { uuid = serviceIds[tContract.Service.ServiceId.Value].TargetUUID });

                                    // We have a relations between a Contract and a Service
                                    contractServiceConnections.Add(new KeyValuePair<Contract, Service>(tContract, tContract.Service));

                                    // Interpolating the nullable ServiceId gives the same text as
                                    // the service node Id built in the service pass, for example
                                    // "serviceId_12". That match is what links this edge to the
                                    // node.
                                    var servicePointId = $"serviceId_{tContract.Service.ServiceId}";

                                    //Skapa en connection mellan tContract och service (i endpoints). 
                                    edges.Add(new
                                    {
                                        source = contractId,
                                        target = servicePointId,
                                        data = new
                                        {
                                            type = "contractServices",
                                        }
                                    });
                                }
                            }

                            var endpoints = new List<object>();
                            endpoints.Add(new { uuid = contractIds[contract.ContractId.Value].SourceUUID, connections = processedServiceIds });

                            // Remains null when the contract has no service, so the node's data
                            // carries service as null.
                            object assignedService = null;
                            if (svc != null)
                            {
                                assignedService = new { serviceId = svc.ServiceId, name = svc.Name };
                            }

                            JTKNode jTKNode;

                            // Both branches build the same node, except that only this one sets
                            // Group. Group must equal the "systemId_N" Id of a group for the node
                            // to sit inside that system and to be counted by it.
                            if (contractSystemId.HasValue)
                            {
                                jTKNode = new GallerelContract
                                {
                                    Type = "gallerelcontract",
                                    Id = contractId,
                                    Name = tContract.Name,
                                    Group = $"systemId_{contractSystemId}",
                                    Data = new
                                    {
                                        contractId = tContract.ContractId.Value,
                                        isDeleted = tContract.IsDeleted,
                                        service = assignedService,
                                        transportContractsCount = tContract.TransportContract != null ? 1 : 0
                                    }
                                };
                            }
                            else
                            {
                                jTKNode = new GallerelContract
                                {
                                    Type = "gallerelcontract",
                                    Id = contractId,
                                    Name = tContract.Name,
                                    Data = new
                                    {
                                        contractId = tContract.ContractId.Value,
                                        isDeleted = tContract.IsDeleted,
                                        service = assignedService,
                                        transportContractsCount = tContract.TransportContract != null ? 1 : 0
                                    }
                                };
                            }

                            // Set coordinates for contract
                            var integrationLandscapePosition = integrationLandscapePositions
                                .FirstOrDefault(p => p.Type == RepositoryTypes.Contract && p.Id == tContract.ContractId.Value);

                            // A saved position is matched by type and id, so a contract and a
                            // service with the same numeric id do not share a position.
                            if (integrationLandscapePosition != null)
                            {
                                // A saved coordinate of 0 is raised to 1 by the next two lines.
                                // Left 0 and Top 250 become 1 and 250. Other values, negative ones
                                // included, are used as saved.
                                jTKNode.Left = integrationLandscapePosition.Left;
                                jTKNode.Top = integrationLandscapePosition.Top;

                                // Correct values if needed
                                if (jTKNode.Left == 0) jTKNode.Left = 1; //should be at least 1
                                if (jTKNode.Top == 0) jTKNode.Top = 1; //should be at least 1

                                // displayType is read from the saved properties as a string. A
                                // missing or non-numeric value leaves the node's DisplayType
                                // unchanged.
                                if (integrationLandscapePosition.Properties != null &&
                                    integrationLandscapePosition.Properties.TryGetValue("displayType", out string wantedString) &&
                                    int.TryParse(wantedString, out int wantedValue))
                                {
                                    jTKNode.DisplayType = wantedValue;
                                }
                            }

                            repositoryItems.Add(jTKNode);
                        }
                    }

                }


                // Process all services that are separate from the contracts
                if (integration.Services != null)
                {
                    // Second pass: each non-deleted service is fetched in full and becomes a
                    // service node. The outbound relations of each service become edges.
                    foreach (Service service in integration.Services.Where(s => !s.IsDeleted))
                    {
                        // Get Details for Service from WebAPI
                        uri = $"api/services/{service.ServiceId.Value}";
                        apiCalls.Add(uri);

                        // Unlike the contract request above, the call uses exactly the URI that
                        // was recorded.
                        var apiServiceCollection = await _getDataService.GetDataInApiCollection(uri, _jSettings);

                        var tService = apiServiceCollection.ToObject<Service>();

                        viewModel.Services.Add(tService);

                        // These fields are copied onto the integration's own service object, which
                        // viewModel.Integration shows, so it carries the fetched details.
                        service.System = tService.System;
                        service.Contracts = tService.Contracts;
                        service.TransportContracts = tService.TransportContracts;

                        List<object> outboundServices = new List<object>();
                        List<object> inboundServices = new List<object>();

                        // Metadata - Process Outbound and Inbound relations
                        if (tService.ServiceRelationsInbound != null)
                        {
                            // Only related services that are part of this integration, that is
                            // present in serviceIds, are taken into account.
                            foreach (Service inboundService in tService.ServiceRelationsInbound)
                            {
                                if (serviceIds.ContainsKey(inboundService.ServiceId.Value))
                                {
                                    inboundServices.Add(new { uuid = serviceIds[inboundService.ServiceId.Value].SourceUUID });

                                    // We have a relations between a Service and an Inbound Service
                                    serviceServiceConnections.Add(new KeyValuePair<Service, Service>(inboundService, tService));
                                }
                            }
                        }

                        // Edges are drawn from outbound relations only. An inbound relation is the
                        // other end of some service's outbound relation.
                        if (tService.ServiceRelationsOutbound != null)
                        {
                            foreach (Service outboundService in tService.ServiceRelationsOutbound)
                            {
                                // A relation to a service outside the integration produces no
                                // edge, because no node exists for it.
                                if (serviceIds.ContainsKey(outboundService.ServiceId.Value))
                                {
                                    var serviceId = $"serviceId_{tService.ServiceId}";
                                    var outboundServiceId = $"serviceId_{outboundService.ServiceId}";

                                    // The edge type depends on both directions. An Inbound or
                                    // InboundOutbound service with IsOutboundWithinSystem true,
                                    // pointing to an Outbound or OutboundInbound service, gives
                                    // "internal".
                                    if (tService.Direction == Direction.Receive || tService.Direction == Direction.TwoWayReceive)
                                    {
                                        //Detta är interna services som kollar på varandra inom en system om tService?.IsOutboundWithinSystem är true
                                        if (tService.IsOutboundWithinSystem.Value && (outboundService.Direction == Direction.Send || outboundService.Direction == Direction.TwoWaySend))
                                        {
                                            //Skapa en connection mellan service-parent och service-child (i endpoints)
                                            edges.Add(new
                                            {
                                                source = serviceId,
                                                target = outboundServiceId,
                                                data = new
                                                {
                                                    type = "internal",
                                                }
                                            });
                                        }
                                    }
                                    else if (tService.Direction == Direction.Send)
                                    {
                                        // An Outbound service pointing to an Inbound service gives
                                        // "external-one-way". Any other target direction gives no
                                        // edge.
                                        if (outboundService.Direction == Direction.Receive)
                                        {

                                            //Skapa en connection mellan service-parent och service-child (i endpoints)
                                            edges.Add(new
                                            {
                                                source = serviceId,
                                                target = outboundServiceId,
                                                data = new
                                                {
                                                    type = "external-one-way",
                                                }
                                            });
                                        }
                                    }
                                    else if (tService.Direction == Direction.TwoWaySend)
                                    {
                                        // An OutboundInbound service pointing to an
                                        // InboundOutbound service gives "external-two-way". Every
                                        // pairing not listed in these three branches draws no edge
                                        // at all.
                                        if (outboundService.Direction == Direction.TwoWayReceive)
                                        {

                                            //Skapa en connection mellan service-parent och service-child (i endpoints)
                                            edges.Add(new
                                            {
                                                source = serviceId,
                                                target = outboundServiceId,
                                                data = new
                                                {
                                                    type = "external-two-way",
                                                }
                                            });
                                        }
                                    }

                                    outboundServices.Add(new { uuid = serviceIds[outboundService.ServiceId.Value].TargetUUID });

                                    // We have a relations between a Service and an Outbound Service
                                    serviceServiceConnections.Add(new KeyValuePair<Service, Service>(outboundService, tService));
                                }
                            }
                        }

                        // Add only contracts that are used in local services
                        if (ViewBag.UseContracts && tService.Contracts != null)
                        {
                            foreach (Contract contract in tService.Contracts)
                            {
                                // Looks up the contract loaded in the first pass. A contract of
                                // this service that the first pass did not load is skipped.
                                Contract tContract = viewModel.Contracts.FirstOrDefault(c => c.ContractId.Value == contract.ContractId.Value);

                                if (tContract != null)
                                {

                                    foreach (KeyValuePair<Contract, Service> contractService in contractServiceConnections)
                                    {
                                        if (contractService.Key.ContractId.Value == tContract.ContractId)
                                        {
                                            inboundServices.Add(new { uuid = contractIds[contract.ContractId.Value].SourceUUID });
                                            break;
                                        }
                                    }
                                }
                            }
                        }


                        int? systemId = null;

                        var sourceEndpoints = new List<object>();
                        sourceEndpoints.Add(new { uuid = serviceIds[service.ServiceId.Value].SourceUUID, connections = outboundServices });

                        var targetEndpoints = new List<object>();
                        targetEndpoints.Add(new { uuid = serviceIds[service.ServiceId.Value].TargetUUID, connections = inboundServices });

                        // Process System
                        if (tService.System != null)
                        {
                            // This follows the same rule as for contracts. The full system is
                            // loaded with permission, a helper failure is ignored, and otherwise a
                            // "{SystemId:N}" placeholder hides the name.
                            if (_settings.UserPermissions.IsPermitted(PermissionObjectTypes.View_SystemList_Option))
                            {
                                try
                                {
                                    tService.System = await GetSystemForLandscape(apiCalls, viewModel, tService.System);
                                }
                                catch
                                {
                                }
                            }
                            else
                            {

                                Gallerel.Libraries.Model.Config.System nullSystem = new Gallerel.Libraries.Model.Config.System
                                {
                                    SystemId = tService.System.SystemId,
                                    Name = $"{{SystemId:{tService.System.SystemId}}}",
                                    Description = $"The name of the System is not shown. ",
                                };

                                viewModel.Systems.Add(nullSystem);

                                tService.System = nullSystem;
                            }

                            // Sets systemId, which decides below whether the service node gets a
                            // Group.
                            systemId = tService.System.SystemId.Value;

                            systemServiceConnections.Add(new KeyValuePair<Gallerel.Libraries.Model.Config.System, Service>(tService.System, tService));

                            // A system already added by a contract or an earlier service is not
                            // replaced.
                            if (!systems.ContainsKey(tService.System.SystemId.Value))
                            {
                                systems.Add(tService.System.SystemId.Value, tService.System);
                            }
                        }


                        // Asks for zero items only to read the total count of related BPMs for
                        // this service. This request is not recorded in apiCalls, so it is missing
                        // from the error log if it fails.
                        var apiCollBPMs = await _getDataService.GetDataInApiCollection($"api/BPMs?includeDeleted=false&numberOfItems=0&page=0&serviceIds={service.ServiceId}");
                        var collBPMs = apiCollBPMs;
                        // Only collBPMs is null-checked. If it is null, bpmsCount is null in the
                        // node data instead of a number.
                        var totalNumberOfItemsAvailable = collBPMs?.Collection.Pagination.TotalNumberOfItemsAvailable;

                        // Create Service in Landscape
                        JTKNode jTKNode;

                        // Both branches build the same node, except that only this one sets Group
                        // to the service's "systemId_N".
                        if (systemId.HasValue)
                        {
                            jTKNode = new GallerelService
                            {
                                Type = $"gallerelservice{(int)tService.Direction}",
                                Id = $"serviceId_{tService.ServiceId}",
                                Name = tService.Name,
                                Group = $"systemId_{systemId}",
                                Data = new
                                {
                                    serviceId = tService.ServiceId.Value,
                                    isDeleted = tService.IsDeleted,
                                    direction = (int)tService.Direction,
                                    transportContractsCount = tService.TransportContracts.Count,
                                    bpmsCount = totalNumberOfItemsAvailable,
                                }
                            };
                        }
                        else
                        {
                            jTKNode = new GallerelService
                            {
                                Type = $"gallerelservice{(int)tService.Direction}",
                                Id = $"serviceId_{tService.ServiceId}",
                                Name = tService.Name,
                                Data = new
                                {
                                    serviceId = tService.ServiceId.Value,
                                    isDeleted = tService.IsDeleted,
                                    direction = (int)tService.Direction,
                                    transportContractsCount = tService.TransportContracts.Count,
                                    bpmsCount = totalNumberOfItemsAvailable,
                                }
                            };
                        }

                        // Set coordinates for service
                        var integrationLandscapePosition = integrationLandscapePositions
                            .FirstOrDefault(p => p.Type == RepositoryTypes.Service && p.Id == tService.ServiceId.Value);

                        // The position rules match those for contracts. Type Service is matched,
                        // coordinates of 0 become 1, and a numeric displayType is applied.
                        if (integrationLandscapePosition != null)
                        {
                            jTKNode.Left = integrationLandscapePosition.Left;
                            jTKNode.Top = integrationLandscapePosition.Top;

                            // Correct values if needed
                            if (jTKNode.Left == 0) jTKNode.Left = 1; //should be at least 1
                            if (jTKNode.Top == 0) jTKNode.Top = 1; //should be at least 1

                            if (integrationLandscapePosition.Properties != null &&
                                integrationLandscapePosition.Properties.TryGetValue("displayType", out string wantedString) &&
                                int.TryParse(wantedString, out int wantedValue))
                            {
                                jTKNode.DisplayType = wantedValue;
                            }
                        }


                        repositoryItems.Add(jTKNode);

                    }

                }

                // Create Groups in Landscape
                List<object> systemGroups = new List<object>();

                // Each system collected by either pass becomes a group. Its id matches the Group
                // values of the nodes inside it.
                foreach (KeyValuePair<int, Gallerel.Libraries.Model.Config.System> item in systems)
                {
                    Gallerel.Libraries.Model.Config.System system = item.Value;

                    var groupId = $"systemId_{system.SystemId.Value}";

                    // The counts compare exact runtime types and the group id. A node without
                    // Group, or of another node type, is not counted. IntegrationsCount comes from
                    // the helper, which may add to apiCalls.
                    var group = new JTKGroup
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

                    // Systems use type System in the saved layout. Besides the position, a group
                    // can also restore its size and collapse state.
                    var integrationLandscapePosition = integrationLandscapePositions
                            .FirstOrDefault(p => p.Type == RepositoryTypes.System && p.Id == system.SystemId.Value);

                    if (integrationLandscapePosition != null)
                    {
                        // Height and Width are set only when saved, so a group without a saved
                        // size keeps its default.
                        if (integrationLandscapePosition.Height.HasValue) group.Height = integrationLandscapePosition.Height.Value;
                        if (integrationLandscapePosition.Width.HasValue) group.Width = integrationLandscapePosition.Width.Value;

                        // Left and Top are copied from the saved layout, and a value of 0 is
                        // raised to 1 as for nodes.
                        group.Left = integrationLandscapePosition.Left;
                        group.Top = integrationLandscapePosition.Top;

                        // Correct values if needed
                        if (group.Left == 0) group.Left = 1; //should be at least 1
                        if (group.Top == 0) group.Top = 1; //should be at least 1

                        // bool.TryParse accepts "true" or "false" in any case. Any other text
                        // leaves Collapsed at false.
                        if (integrationLandscapePosition.Properties != null &&
                            integrationLandscapePosition.Properties.TryGetValue("collapsed", out string wantedString) &&
                            bool.TryParse(wantedString, out bool wantedValue))
                        {
                            group.Collapsed = wantedValue;
                        }

                    }
                    systemGroups.Add(group);
                }

                // Groups and nodes are also serialized on their own, besides their place in the
                // combined JsPlumbJson below.
                viewModel.systemGroups = JsonConvert.SerializeObject(systemGroups);
                viewModel.repositoryItems = JsonConvert.SerializeObject(repositoryItems);

                // Combined diagram data. The ports list is always empty, and edges connect the
                // nodes by their Ids.
                var jsPlumb = new
                {
                    nodes = repositoryItems,
                    edges,
                    ports = new List<object>(),
                    groups = systemGroups
                };

                viewModel.JsPlumbJson = JsonConvert.SerializeObject(jsPlumb);

                // Both lists are reversed in place, so the view shows the last fetched service and
                // the last added system first.
                viewModel.Services.Reverse();
                viewModel.Systems.Reverse();

                return View(viewModel);
            }
            catch (HttpRequestException httpError)
            {
                // Enumerable.Aggregate without a seed throws on an empty list, so the join runs
                // only when at least one call was recorded. For example, two calls give
                // "api/Contracts/3, api/services/8".
                var apiCallsString = "";
                if (apiCalls.Count > 0)
                {
                    apiCallsString = apiCalls.Aggregate((current, next) => current + ", " + next);
                }

                _logger.LogError(httpError, apiCallsString);

                (string file, ErrorViewModel viewModelHTTPError) = httpError.CreatePartialViewErrorFromWebException(true, apiCalls);

                // The file name and view model come from the extension method, which uses the HTTP
                // error and the recorded calls.
                return PartialView(file, viewModelHTTPError);
            }
            catch (Exception exception)
            {
                // Any other exception, including a duplicate id in the dictionaries above, ends
                // here. The recorded calls are joined in the same way.
                var apiCallsString = "";
                if (apiCalls.Count > 0)
                {
                    apiCallsString = apiCalls.Aggregate((current, next) => current + ", " + next);
                }
                _logger.LogError(exception, apiCallsString);

                // Builds a 500 error model with a fixed title and the recorded calls, shown
                // through the Error/500 partial view.
                var viewModel = exception.CreatePartialViewError500FromException(true, "Error in Generation of Integration", apiCalls);
                return PartialView("Error/500", viewModel);

            }
        }
    }
}
