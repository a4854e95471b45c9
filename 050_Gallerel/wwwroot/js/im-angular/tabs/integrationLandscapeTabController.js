// An integration's landscape (/Repository/IntegrationLandscape/N and its tab Repository/Integrations/Tabs/IntegrationLandscapeTab):
// the page's preinit holds the server's JTK groups (systems), nodes (services, contracts) and edges (relations), which
// the jsPlumb Toolkit's stand-in (landscapeToolkit, js/jsPlumb/jsplumbtoolkit.min.js) lays out and the landscape
// templates (Repository/IntegrationLandscapeTemplate?type=system|service|contract) draw; dragged into place, Save puts
// the positions (api/Integrations/N/IntegrationLandscape: a system's x, y, w, h; an item's x, y within its system and
// its Display). The search finds a system or item; with the monitor right an item's status (its services' from
// api/Resources/StatusByServiceIds) opens the status modal on its resources (api/Services/N, api/Contracts/N).
// The templates' menus: Remove takes a service or contract (a system: its items) out of the integration (PUT
// api/Integrations/N) and off the landscape; Add System and a system's add menu put a new system, service or contract on
// it, whose picker (api/Systems, api/Services, api/Contracts of the system and direction) chooses one or creates it
// (POST), an item joining the integration with its relations drawn; a relation's Delete relation, offered when no other
// integration holds it (api/Services|Contracts/RelatedInOtherIntegrations), takes the outbound relation off its service
// (PUT api/Services/N), or the service off its contract (PUT api/Contracts/N). Quick Edit of the integration, a system, a
// service or a contract: the edit modals (editRepositoryItemModalController), the node redrawn with what was saved. Add
// C4 Diagrams: a set picked or created (c4DiagramSetSelectorService) and the flags POSTed to
// api/C4DiagramSets/N/generate-from-landscape, then a link to the set.
gallerelApp.controller('integrationLandscapeTabController', ['$scope', '$element', '$http', '$q', 'webApiService', 'landscapeToolkit', 'EntityViewModalService', 'c4DiagramSetSelectorService', 'c4DiagramHelpers',
    function ($scope, $element, $http, $q, webApiService, toolkit, EntityViewModalService, c4DiagramSetSelectorService, c4DiagramHelpers) {
        var template = function (type) { return webClientBaseUrl + 'Repository/IntegrationLandscapeTemplate?type=' + type; };
        $scope.templates = { system: template('system'), service: template('service'), contract: template('contract'), relation: template('relation') };
        $scope.systemGroups = [];
        $scope.repositoryItems = [];
        $scope.relations = [];
        $scope.$search = { model: null, values: [] };
        $scope.apiCalls = webApiService.connection();
        $scope.saveCall = webApiService.connection();
        $scope.resourceStatusModalManager = new ModalManager();
        $scope.path = toolkit.path;
        $scope.size = function () { return toolkit.size($scope.systemGroups, $scope.repositoryItems); };

        // ng-init sets preinit after the controller starts.
        var off = $scope.$watch('preinit', function (preinit) {
            if (!preinit) return;
            off();
            angular.extend($scope, toolkit.layout(preinit.inData.jsPlumbJson || {}));
            $scope.empty = !$scope.repositoryItems.length;
            $scope.relations.forEach(askRemovable);
            checkSystems();
            // $target: the search's filter and ui-select's comparisons pass over $ names (a system and its items refer to each other).
            $scope.$search.values = $scope.systemGroups.map(function (g) { return { id: g.systemId, name: g.name, $target: g }; })
                .concat($scope.repositoryItems.map(function (i) { return { id: i.serviceId || i.contractId, name: i.name, $target: i }; }));
            var services = $scope.repositoryItems.filter(function (i) { return i.serviceId; });
            if (preinit.monitorPermission && services.length) {
                webApiService.get('api/Resources/StatusByServiceIds', { ids: services.map(function (i) { return i.serviceId; }).join(',') }, $scope.apiCalls).then(function (result) {
                    var status = result.items[0] || {};
                    services.forEach(function (i) { i.status = status[i.serviceId]; });
                });
            }
        });

        $scope.$watch('$search.model', function (found) {
            $scope.$search.values.forEach(function (v) { v.$target.found = v === found; });
            if (!found) return;
            var canvas = $element.find('.landscape-canvas')[0];
            if (canvas) { canvas.scrollLeft = Math.max(0, found.$target.x - 40); canvas.scrollTop = Math.max(0, found.$target.y - 40); }
        });

        $scope.changeRepositoryItemDisplay = function (item, displayType) { item.displayType = displayType; };

        $scope.statusClass = function (item) {
            return item.status == null || item.status < 0 ? 'text-muted' : item.status === 0 ? 'text-success' : item.status === 1 ? 'text-warning' : 'text-danger';
        };

        $scope.openStatus = function (item) {
            var url = item.kind === 'service' ? 'api/Services/' + item.serviceId : 'api/Contracts/' + item.contractId;
            webApiService.get(url, null, $scope.apiCalls).then(function (result) {
                $scope.resourceStatusModalManager.open(item.name, item.kind === 'service' ? 'Service' : 'Contract', (result.items[0] || {}).Resources || []);
            });
        };

        $scope.showFullIntegration = function (id) { EntityViewModalService.open(MapTypeEnum.Integration, id); };

        // IntegrationLandscapePosition: a system (RepositoryTypes 16) with its size, a service (2) or contract (32) within its system.
        $scope.save = function () {
            var round = Math.round, positions = $scope.systemGroups.map(function (g) {
                return { id: g.systemId, type: 16, x: round(g.x), y: round(g.y), w: round(g.w), h: round(g.h), properties: { collapsed: String(g.collapsed) } };
            }).concat($scope.repositoryItems.map(function (i) {
                var g = i.group || { x: 0, y: 0 };
                return { id: i.serviceId || i.contractId, type: i.kind === 'service' ? 2 : 32, x: round(i.x - g.x), y: round(i.y - g.y), properties: { displayType: String(i.displayType) } };
            }));
            $scope.saved = false;
            webApiService.put('api/Integrations/' + $scope.preinit.inData.integrationId + '/IntegrationLandscape', { DisplayMode: 0, Positions: JSON.stringify(positions) }, $scope.saveCall)
                .then(function () { $scope.saved = true; });
        };

        // Save waits for every system on the landscape to be chosen.
        function checkSystems() { $scope.disableSaveBtn = $scope.systemGroups.some(function (g) { return !(g.systemId > 0); }); }
        function without(list, element) { var at = list.indexOf(element); if (at >= 0) list.splice(at, 1); }
        function drop(item) {
            without($scope.repositoryItems, item);
            if (item.group) without(item.group.items, item);
            $scope.relations = $scope.relations.filter(function (r) { return r.source !== item && r.target !== item; });
        }

        // Delete relation is offered only for a relation no other integration holds (api/Services or
        // api/Contracts/RelatedInOtherIntegrations answers true or false).
        function askRemovable(relation) {
            var contract = relation.source.kind === 'contract', params = { integrationId: $scope.preinit.inData.integrationId };
            if (contract) angular.extend(params, { contractId: relation.source.contractId, serviceId: relation.target.serviceId });
            else angular.extend(params, { serviceIdA: relation.source.serviceId, serviceIdB: relation.target.serviceId });
            webApiService.get((contract ? 'api/Contracts' : 'api/Services') + '/RelatedInOtherIntegrations', params, $scope.apiCalls)
                .then(function (result) { relation.isRemovable = !result.items[0]; });
        }

        // The integration as 069 holds it, changed and put back.
        function changeIntegration(change) {
            var url = 'api/Integrations/' + $scope.preinit.inData.integrationId;
            return webApiService.get(url, null, $scope.saveCall).then(function (result) {
                var integration = result.items[0];
                change(integration);
                return webApiService.put(url, integration, $scope.saveCall);
            });
        }
        function withoutItems(items) {
            return function (integration) {
                var ids = function (kind) { return items.map(function (i) { return i[kind + 'Id']; }).filter(Boolean); };
                var services = ids('service'), contracts = ids('contract');
                integration.Services = (integration.Services || []).filter(function (s) { return services.indexOf(s.ServiceId) < 0; });
                integration.Contracts = (integration.Contracts || []).filter(function (c) { return contracts.indexOf(c.ContractId) < 0; });
            };
        }

        $scope.removeRepositoryItem = drop;
        $scope.removeRepositoryItemFromIntegration = function (item) {
            changeIntegration(withoutItems([item])).then(function () { drop(item); });
        };
        $scope.removeSystem = function (group, fromIntegration) {
            (fromIntegration ? changeIntegration(withoutItems(group.items)) : $q.when()).then(function () {
                group.items.slice().forEach(drop);
                without($scope.systemGroups, group);
                checkSystems();
            });
        };

        // A new system (its picker) right of the drawing; a new service of a direction, or contract, at the foot of its system.
        var added = 0;
        $scope.addSystem = function () {
            $scope.systemGroups.push({ id: 'new_' + ++added, systemId: -1, x: $scope.size().width, y: 20, w: 250, h: 55, items: [] });
            checkSystems();
        };
        $scope.addRepositoryItem = function (group, kind, direction) {
            var item = { id: 'new_' + ++added, kind: kind, direction: direction, displayType: 0, group: group, x: group.x + 15, y: group.y + group.h };
            item[kind + 'Id'] = -1;
            group.items.push(item);
            $scope.repositoryItems.push(item);
            toolkit.fit(group, item);
        };

        // A picker's choices: the route's items whose name holds what was typed (and the filters of the item it is for), a
        // page at a time; isNewNameAvailable when none has that name, so Add creates one.
        function SelectDirector(route, filters) {
            var director = this, search = '';
            director.values = [];
            function get(page) {
                return webApiService.get(route, angular.extend({ filter: search, numberOfItems: 25, page: page }, filters()), $scope.apiCalls).then(function (result) {
                    director.page = page;
                    director.values = page === 1 ? result.items : director.values.concat(result.items);
                    $scope.isNewNameAvailable = !!search && !director.values.some(function (v) { return v.Name.toLowerCase() === search.toLowerCase(); });
                });
            }
            director.load = function ($select) { search = $select.search || ''; return get(1); };
            director.loadMore = function () { return get(director.page + 1); };
        }
        var systemOf = function (item) { return item.group ? { SystemId: item.group.systemId, Name: item.group.name } : null; };
        var idOf = function (filters) { return filters.system ? filters.system.SystemId : null; };
        $scope.selectDirectorSystems = new SelectDirector('api/Systems', function () { return {}; });
        $scope.selectDirectorServices = new SelectDirector('api/Services', function () { return { systemId: idOf($scope.serviceFilters), direction: $scope.serviceFilters.direction }; });
        $scope.selectDirectorContracts = new SelectDirector('api/Contracts', function () { return { systemId: idOf($scope.contractFilters) }; });
        $scope.loadServices = function ($select, item) {
            $scope.serviceFilters = { direction: item.direction, system: systemOf(item) };
            return $scope.selectDirectorServices.load($select);
        };
        $scope.loadContracts = function ($select, item) {
            $scope.contractFilters = { system: systemOf(item) };
            return $scope.selectDirectorContracts.load($select);
        };
        var used = function (kind, id) { return $scope.repositoryItems.some(function (i) { return i[kind + 'Id'] === id; }); };
        $scope.isServiceUsed = function (service) { return used('service', service.ServiceId); };
        $scope.isContractUsed = function (contract) { return used('contract', contract.ContractId); };
        $scope.isContractInOtherIntegrations = function (contract) {
            return (contract.Integrations || []).some(function (i) { return i.IntegrationId !== $scope.preinit.inData.integrationId; });
        };
        $scope.isSystemUsed = function (system) { return $scope.systemGroups.some(function (g) { return g.systemId === system.SystemId; }); };

        // A chosen system names its group; a chosen service or contract joins the integration and takes the node, and its
        // relations with the items on the landscape are drawn (a service's outbound and inbound ones, a contract's service).
        $scope.saveSystem = function (group) {
            angular.extend(group, { systemId: group.system.SystemId, name: group.system.Name, id: 'systemId_' + group.system.SystemId });
            checkSystems();
        };
        function saveItem(item, chosen, Kind) {
            return changeIntegration(function (integration) {
                var list = integration[Kind + 's'] = integration[Kind + 's'] || [], held = {};
                held[Kind + 'Id'] = chosen[Kind + 'Id'];
                list.push(held);
            }).then(function () {
                item[item.kind + 'Id'] = chosen[Kind + 'Id'];
                angular.extend(item, { id: item.kind + 'Id_' + chosen[Kind + 'Id'], name: chosen.Name, direction: chosen.Direction });
                var on = function (kind, id) { return $scope.repositoryItems.filter(function (i) { return i !== item && i[kind + 'Id'] === id; })[0]; };
                var relate = function (source, target) {
                    if (!source || !target) return;
                    var relation = { source: source, target: target, type: source.kind === 'contract' ? 'contractServices' : [0, 10].indexOf(source.direction) >= 0 ? 'internal' : source.direction === 1 ? 'external-one-way' : 'external-two-way' };
                    $scope.relations.push(relation);
                    askRemovable(relation);
                };
                if (chosen.Service) relate(item, on('service', chosen.Service.ServiceId));
                (chosen.ServiceRelationsOutbound || []).forEach(function (s) { relate(item, on('service', s.ServiceId)); });
                (chosen.ServiceRelationsInbound || []).forEach(function (s) { relate(on('service', s.ServiceId), item); });
            });
        }
        $scope.saveService = function (item) { return saveItem(item, item.service, 'Service'); };
        $scope.saveContract = function (item) { return saveItem(item, item.contract, 'Contract'); };

        // Add: a new one of the name typed (a service with the item's direction, in its system), then chosen.
        function create(route, item) { return webApiService.post(route, item, $scope.apiCalls).then(function (result) { return result.items[0]; }); }
        function named(select) { return (select.search || '').trim(); }
        $scope.selectDirectorSystems.add = function (args) {
            if (!named(args.select)) return;
            create('api/Systems', { Name: named(args.select) }).then(function (system) { args.systemGroup.system = system; $scope.saveSystem(args.systemGroup); });
        };
        $scope.selectDirectorServices.add = function (args) {
            if (!named(args.select)) return;
            create('api/Services', { Name: named(args.select), Direction: $scope.serviceFilters.direction, System: $scope.serviceFilters.system })
                .then(function (service) { args.repositoryItem.service = service; return $scope.saveService(args.repositoryItem); });
        };
        $scope.selectDirectorContracts.add = function (args) {
            if (!named(args.select)) return;
            create('api/Contracts', { Name: named(args.select), System: $scope.contractFilters.system })
                .then(function (contract) { args.repositoryItem.contract = contract; return $scope.saveContract(args.repositoryItem); });
        };
        // Enter in a picker's search adds the name typed, when no item has it.
        function addOnEnter(director) {
            return function (args) {
                args.select.searchInput.off('keydown.add').on('keydown.add', function (e) {
                    if (e.which === 13 && $scope.isNewNameAvailable) $scope.$apply(function () { director.add(args); });
                });
            };
        }
        $scope.addSystemOnEnter = addOnEnter($scope.selectDirectorSystems);
        $scope.addServiceOnEnter = addOnEnter($scope.selectDirectorServices);
        $scope.addContractOnEnter = addOnEnter($scope.selectDirectorContracts);

        // Delete relation: a contract's service, or a service's outbound relation, taken off and put back.
        $scope.middle = function (relation) {
            return { left: (relation.source.x + relation.target.x + 220) / 2 - 10, top: (relation.source.y + relation.target.y + 40) / 2 - 10 };
        };
        $scope.onRemoveConnection = function (relation) {
            var contract = relation.source.kind === 'contract', url = contract ? 'api/Contracts/' + relation.source.contractId : 'api/Services/' + relation.source.serviceId;
            webApiService.get(url, null, $scope.saveCall).then(function (result) {
                var item = result.items[0];
                if (contract) item.Service = null;
                else item.ServiceRelationsOutbound = (item.ServiceRelationsOutbound || []).filter(function (s) { return s.ServiceId !== relation.target.serviceId; });
                return webApiService.put(url, item, $scope.saveCall);
            }).then(function () { without($scope.relations, relation); });
        };

        // Quick Edit: the item's edit modal on it; what was saved redraws its node (a service's relations with services it
        // no longer holds taken off).
        function editManager(redraw) { var manager = new ModalManager(); manager.saved = redraw; return manager; }
        $scope.editIntegrationManager = editManager(function (integration) { $scope.preinit.inData.name = integration.Name; });
        $scope.editIntegrationManager.editIntegration = function (integration) { $scope.editIntegrationManager.open(integration.IntegrationId); };
        $scope.editSystemManager = editManager(function (system) {
            $scope.systemGroups.forEach(function (g) { if (g.systemId === system.SystemId) g.name = system.Name; });
        });
        var redrawItem = function (kind, Kind) {
            return function (saved) {
                $scope.repositoryItems.forEach(function (i) {
                    if (i[kind + 'Id'] !== saved[Kind + 'Id']) return;
                    i.name = saved.Name;
                    if (kind !== 'service') return;
                    i.direction = saved.Direction;
                    // Moved to another System: into its box (made as Add System makes one, where the landscape has none), at its foot.
                    var systemId = (saved.System || {}).SystemId, group = $scope.systemGroups.filter(function (g) { return g.systemId === systemId; })[0];
                    if (systemId && (i.group || {}).systemId !== systemId) {
                        if (!group) $scope.systemGroups.push(group = { id: 'systemId_' + systemId, systemId: systemId, name: saved.System.Name, x: $scope.size().width, y: 20, w: 250, h: 55, items: [] });
                        if (i.group) without(i.group.items, i);
                        angular.extend(i, { group: group, x: group.x + 15, y: group.y + group.h });
                        group.items.push(i);
                        toolkit.fit(group, i);
                    }
                    var held = (saved.ServiceRelationsInbound || []).concat(saved.ServiceRelationsOutbound || []).map(function (s) { return s.ServiceId; });
                    $scope.relations = $scope.relations.filter(function (r) {
                        var other = r.source === i ? r.target : r.target === i ? r.source : null;
                        return !other || other.kind !== 'service' || held.indexOf(other.serviceId) >= 0;
                    });
                });
            };
        };
        $scope.editServiceManager = editManager(redrawItem('service', 'Service'));
        $scope.editContractManager = editManager(redrawItem('contract', 'Contract'));
        $scope.editSystem = function (group) { $scope.editSystemManager.open(group.systemId); };
        $scope.editService = function (item) { $scope.editServiceManager.open(item.serviceId); };
        $scope.editContract = function (item) { $scope.editContractManager.open(item.contractId); };

        // Add C4 Diagrams: the set picked, or a new one POSTed first; then the integration and the flags (the request's
        // defaults ticked) POSTed to the set's generate-from-landscape, whose result links to the set.
        c4DiagramSetSelectorService.attach($scope);
        $scope.c4Calls = webApiService.connection();
        $scope.openCreateFromLandscape = function () {
            $scope.fromLandscape = { GenerateSystemLandscape: true, GenerateContext: false, GenerateContainer: true, GenerateComponent: false, GenerateDynamic: true, IncludeContracts: false };
            $scope.generated = null;
            $scope.app.c4Picker.load();
            $('#CreateFromLandscapeModal').modal('show');
        };
        $scope.generateFromLandscape = function () {
            if (!$scope.app.c4Picker.setName()) return;
            var newSet = $scope.app.c4Picker.newSet;
            var set = $scope.createNewSetMode ? create('api/C4DiagramSets', { Name: newSet.Name.trim(), Description: newSet.Description, DiagramMode: 0 }) : $q.when($scope.createSelectedSet);
            set.then(function (chosen) {
                $scope.createSelectedSet = chosen;
                $scope.createNewSetMode = false;
                var request = angular.extend({ IntegrationId: $scope.preinit.inData.integrationId }, $scope.fromLandscape);
                return $http.post(webClientBaseUrl + 'api/C4DiagramSets/' + chosen.C4DiagramSetId + '/generate-from-landscape', request);
            }).then(function (response) {
                $scope.generated = angular.extend({ url: c4DiagramHelpers.routes.diagramSet($scope.createSelectedSet.C4DiagramSetId) }, response.data);
            }, function (response) {
                if (response && response.status) $scope.c4Calls.message = 'The call failed (' + response.status + ')';
            });
        };
    }]);
