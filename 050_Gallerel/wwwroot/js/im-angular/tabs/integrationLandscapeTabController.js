// An integration's landscape (/Repository/IntegrationLandscape/N and its tab Repository/Integrations/Tabs/IntegrationLandscapeTab):
// the page's preinit holds the server's JTK groups (systems), nodes (services, contracts) and edges (relations), which
// the jsPlumb Toolkit's stand-in (landscapeToolkit, js/jsPlumb/jsplumbtoolkit.min.js) lays out and the landscape
// templates (Repository/IntegrationLandscapeTemplate?type=system|service|contract) draw; dragged into place, Save puts
// the positions (api/Integrations/N/IntegrationLandscape: a system's x, y, w, h; an item's x, y within its system and
// its Display). The search finds a system or item; with the monitor right an item's status (its services' from
// api/Resources/StatusByServiceIds) opens the status modal on its resources (api/Services/N, api/Contracts/N).
gallerelApp.controller('integrationLandscapeTabController', ['$scope', '$element', 'webApiService', 'landscapeToolkit', 'EntityViewModalService',
    function ($scope, $element, webApiService, toolkit, EntityViewModalService) {
        var template = function (type) { return webClientBaseUrl + 'Repository/IntegrationLandscapeTemplate?type=' + type; };
        $scope.templates = { system: template('system'), service: template('service'), contract: template('contract') };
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
            $scope.disableSaveBtn = $scope.systemGroups.some(function (g) { return !(g.systemId > 0); });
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
    }]);
