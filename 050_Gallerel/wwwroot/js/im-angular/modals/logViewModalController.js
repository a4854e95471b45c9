// The Log View and Monitor View pickers (Modals/LogViewModal, MonitorViewModal; the second's controller in
// monitorViewModalController.js): each lists the views of its route (api/LogViews, api/MonitorViews; filtered, deleted
// ones on request) with those chosen so far checked. A page opens one by its modal id,
// viewsModals.open(modalId, chosen ids, confirm), and Confirm hands confirm the ids checked (and the views loaded, by
// id). A related-item card's Edit opens one through viewsModals.manager($scope, modalId, list, idName): on the views the
// scope expression `list` holds, and Confirm puts the chosen views there.
gallerelApp.factory('viewsModals', function () {
    var modals = {
        open: function (modalId, ids, confirm) { this[modalId](ids, confirm); },
        manager: function ($scope, modalId, list, idName) {
            return {
                open: function () {
                    var held = $scope.$eval(list) || [];
                    modals.open(modalId, held.map(function (view) { return view[idName]; }), function (ids, views) {
                        $scope.$eval(list + ' = items', { items: ids.map(function (id) { return views[id] || held.filter(function (view) { return view[idName] === id; })[0]; }) });
                    });
                }
            };
        }
    };
    return modals;
});

// viewsModalController(route, idName, extra): `extra` is sent with the list's own parameters.
function viewsModalController(route, idName, extra) {
    return ['$scope', 'webApiService', 'viewsModals', function ($scope, webApiService, viewsModals) {
        var modalId, confirmed, loaded = {};
        $scope.filters = { filter: '', includeDeleted: false };
        $scope.apiCalls = webApiService.connection();
        $scope.chosen = [];

        $scope.load = function () {
            var query = angular.extend({ numberOfItems: 1000, page: 1, filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted }, extra);
            return webApiService.get(route, query, $scope.apiCalls).then(function (result) {
                result.items.forEach(function (view) { view.checked = $scope.chosen.indexOf(view[idName]) >= 0; loaded[view[idName]] = view; });
                $scope.views = result.items;
            });
        };
        $scope.$watch('filters', function (value, old) { if (value !== old) $scope.load(); }, true);

        $scope.toggle = function (view) {
            $scope.chosen = $scope.chosen.filter(function (id) { return id !== view[idName]; });
            if (view.checked) $scope.chosen.push(view[idName]);
        };

        $scope.init = function (id) {
            modalId = id;
            viewsModals[id] = function (ids, confirm) {
                $scope.chosen = (ids || []).slice();
                confirmed = confirm;
                $scope.load();
                $('#' + modalId).modal('show');
            };
        };

        $scope.confirm = function () {
            confirmed($scope.chosen.slice(), loaded);
            $('#' + modalId).modal('hide');
        };
    }];
}

gallerelApp.controller('logViewModalController', viewsModalController('api/LogViews', 'LogViewId'));
